// PLACEHOLDER (issue 6)
namespace TelteRo.Watcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
