using System.IO;
using System.Linq;

namespace TelteRo.IO
{
    public static class IOHelper
    {
        /// <summary>
        /// A folder under the temp path, made of the parts given; created when missing.
        /// </summary>
        public static string GetTempPath(params string[] parts)
        {
            var path = Path.Combine(new[] { Path.GetTempPath() }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
