/*
 * Tests that logged errors leave the app as one-line posts sent through ErrorReporter.Instance,
 * while info only reaches the logs window. The constructor sets the AppVersion property,
 * configures a fresh repository from the log4net section of TelteRo.exe.config, and starts an
 * HttpListener on a free loopback port whose OnRequest stores each request body. Each test points
 * a reporter at that listener, logs, then polls with WaitFor because posts can arrive after the
 * log call returns. Dispose clears the static reporter, closes the listener and shuts the
 * repository down.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using Calmezo;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using TelteRo.Logging;
using TelteRo.Modularity.Reporters.LogEntries;
using Xunit;

namespace TelteRo.Tests
{
    /// <summary>
    /// One class, so that the tests that set ErrorReporter.Instance never run at the same time.
    /// Each logs through a repository configured from the app's config file, as App does.
    /// </summary>
    public class ErrorReportTests : IDisposable
    {
        private readonly ILoggerRepository repository;
        private readonly ILog log;
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Concurrent, since OnRequest adds on listener threads while the test reads.
        /// </summary>
        private readonly ConcurrentQueue<string> posts = new ConcurrentQueue<string>();
        private readonly string endpoint;

        public ErrorReportTests()
        {
            // Set before configuring; it shows up in posts as version="1.2.3".
            GlobalContext.Properties["AppVersion"] = "1.2.3";
            this.repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            var config = new XmlDocument();
            config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelteRo.exe.config"));
            XmlConfigurator.Configure(this.repository, (XmlElement)config.SelectSingleNode("/configuration/log4net"));
            this.log = LogManager.GetLogger(this.repository.Name, "test");

            // HttpListener prefixes must end in "/".
            this.endpoint = Loopback.FreeAddress() + "/";
            this.listener.Prefixes.Add(this.endpoint);
            this.listener.Start();
            // Starts the first accept; OnRequest starts each next one.
            this.listener.BeginGetContext(this.OnRequest, null);
        }

        public void Dispose()
        {
            // Cleared so nothing reports to this listener after it closes.
            ErrorReporter.Instance = null;
            this.listener.Close();
            this.repository.Shutdown();
        }

        [Fact]
        public void KeyedErrorIsPostedAsOneLineAndInfoOnlyReachesLogsWindow()
        {
            // The listener prefix also matches sub-paths such as logs/token.
            var reporter = new CountingReporter(this.endpoint + "logs/token", "connector-1");
            ErrorReporter.Instance = reporter;
            var window = new ConcurrentQueue<CustomLoggerMessage>();
            // Held in a variable so the same delegate can be removed.
            EventHandler<ValueEventArgs<CustomLoggerMessage>> onLogged = (s, e) => window.Enqueue(e.Value);
            CustomLogger.Instance.MessageLogged += onLogged;
            try
            {
                this.log.Info("info for the window only");
            }
            finally
            {
                // In finally, so the static CustomLogger.Instance never keeps this handler after
                // the test.
                CustomLogger.Instance.MessageLogged -= onLogged;
            }

            Assert.Contains(window, m => m.Level == Level.Info && m.Message.Contains("INFO  info for the window only"));
            // Info never reached the reporter at all.
            Assert.Equal(0, reporter.Reports);

            this.log.Error(new LogMessage("{KEY-1}", "keyed error"));

            var post = WaitFor(() => this.posts.FirstOrDefault(p => p.Contains("keyed error")));
            // Exact format: quoted key="value" pairs, with exception empty when none was logged.
            Assert.Equal(
                "level=\"ERROR\" token=\"connector-1\" version=\"1.2.3\" key=\"{KEY-1}\" message=\"keyed error\" exception=\"\"",
                post);
            // One post only, since the info line produced none.
            Assert.Single(this.posts);
        }

        [Fact]
        public void LoggedExceptionIsPostedAtItsLevelWithItsFingerprint()
        {
            ErrorReporter.Instance = new LogEntriesReporter(this.endpoint, "connector-2");

            // Warning() makes this post at WARN; the newline in the message must arrive escaped as
            // \n.
            this.log.Exception(new ApplicationException("first\nwarned").Fingerprint("{FP-1}").Warning());
            // Without Warning() the exception is posted at ERROR.
            this.log.Exception(new InvalidOperationException("failed").Fingerprint("{FP-2}"));

            // Each post is found by its content, so arrival order does not matter.
            var warned = WaitFor(() => this.posts.FirstOrDefault(p => p.Contains("warned")));
            Assert.StartsWith("level=\"WARN\" token=\"connector-2\"", warned);
            Assert.Contains("key=\"{FP-1}\" message=\"first\\nwarned\" exception=\"System.ApplicationException: first\\nwarned\"", warned);
            Assert.DoesNotContain("\n", warned);
            var failed = WaitFor(() => this.posts.FirstOrDefault(p => p.Contains("failed")));
            Assert.StartsWith("level=\"ERROR\"", failed);
            Assert.Contains("key=\"{FP-2}\"", failed);
        }

        [Fact]
        public void RefusedPostIsLoggedLocallyButNotReported()
        {
            // Nothing listens on this port. The extra appender runs after the configured ones, so
            // once it holds the failure, ErrorReporterAppender has already seen it.
            var reporter = new CountingReporter(Loopback.FreeAddress() + "/", "connector-3");
            ErrorReporter.Instance = reporter;
            var local = new MemoryAppender();
            ((Hierarchy)this.repository).Root.AddAppender(local);

            this.log.Error("lost error");

            // The failure is logged under ErrorReporter's type name.
            var failure = WaitFor(() => local.GetEvents().FirstOrDefault(e => e.LoggerName == typeof(ErrorReporter).FullName));
            Assert.Equal(Level.Warn, failure.Level);
            Assert.NotNull(failure.ExceptionObject);
            // One report only: the failed post's own warning is not reported again.
            Assert.Equal(1, reporter.Reports);
        }


        /// <summary>
        /// Polls every 20 ms for up to 5 s; class-constrained so null means not found yet, and the
        /// test fails if nothing turns up.
        /// </summary>
        private static T WaitFor<T>(Func<T> find) where T : class
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            T found;
            // find runs before the deadline check, so there is always one last try.
            while ((found = find()) == null && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
            }

            Assert.NotNull(found);
            return found;
        }

        /// <summary>
        /// Handles each request on a listener thread; once the listener has stopped, the exception
        /// from EndGetContext is swallowed, and any other exception is rethrown.
        /// </summary>
        private void OnRequest(IAsyncResult result)
        {
            try
            {
                var context = this.listener.EndGetContext(result);
                // Rearmed before the body is read, so a following post can be accepted meanwhile.
                this.listener.BeginGetContext(this.OnRequest, null);
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    this.posts.Enqueue(reader.ReadToEnd());
                }

                // Closing the response lets the sender's post complete.
                context.Response.Close();
            }
            catch (Exception) when (!this.listener.IsListening)
            {
            }
        }

        /// <summary>
        /// Counts the events handed to the reporter; Interlocked because Report may run on several
        /// threads.
        /// </summary>
        private class CountingReporter : LogEntriesReporter
        {
            private int reports;

            public CountingReporter(string endpoint, string connectorToken) : base(endpoint, connectorToken)
            {
            }

            public int Reports => this.reports;

            public override void Report(LoggingEvent loggingEvent)
            {
                Interlocked.Increment(ref this.reports);
                base.Report(loggingEvent);
            }
        }
    }
}
