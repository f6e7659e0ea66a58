using Xunit;

namespace TelteRo.Tests
{
    public class CmdHelperTests
    {
        /// <summary>
        /// The hand-off between the app and the watcher: the app's own arguments with its pid put in
        /// and the watcher's pid taken out, as one command line the other side reads again.
        /// </summary>
        [Fact]
        public void WatcherHandOffKeepsArgumentsAndReplacesValues()
        {
            var args = new[] { "/dev", "/appWatcherPid=77", "/mainAppPid=1", "C:\\Program Files\\x" };

            args = CmdHelper.ReplaceOrAddValue(args, "/mainAppPid", "123");
            args = CmdHelper.RemoveValue(args, "/appWatcherPid");

            Assert.Equal("/dev \"C:\\Program Files\\x\" /mainAppPid=123", CmdHelper.ToString(args));
            Assert.Equal("123", CmdHelper.GetValue(args, "/MAINAPPPID"));
            Assert.Null(CmdHelper.GetValue(args, "/appWatcherPid"));
            Assert.True(CmdHelper.HasFlag(args, "/dev"));
            Assert.False(CmdHelper.HasFlag(args, "/mainAppPid"));
        }
    }
}
