/*
 * Checks that log4net events written through CustomLogAppender appear in
 * CustomLoggerViewModel.Messages, formatted by the appender's layout, with the newest first.
 */
using System.Linq;
using log4net;
using log4net.Config;
using log4net.Layout;
using TelteRo.Logging;
using Xunit;

namespace TelteRo.Tests
{
    public class CustomLoggerTests
    {
        [Fact]
        public void LogsWindowViewModelReceivesEventsNewestFirst()
        {
            // A repository named after the test keeps this configuration apart from other
            // repositories.
            var repository = LogManager.CreateRepository(nameof(LogsWindowViewModelReceivesEventsNewestFirst));
            // With this layout, log.Warn("second") becomes the message "WARN second".
            var appender = new CustomLogAppender { Layout = new PatternLayout("%level %message") };
            BasicConfigurator.Configure(repository, appender);
            var log = LogManager.GetLogger(repository.Name, "test");
            var viewModel = new CustomLoggerViewModel();

            log.Info("first");
            log.Warn("second");

            // Other tests may log through the same window at the same time: only the order counts.
            var messages = viewModel.Messages.Select(m => m.Message).ToList();
            Assert.Contains("WARN second", messages);
            // If "INFO first" were missing, IndexOf would give -1 and this assert would fail too.
            Assert.True(messages.IndexOf("WARN second") < messages.IndexOf("INFO first"));
        }
    }
}
