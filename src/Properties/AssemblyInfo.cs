using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("TelteRo")]
[assembly: AssemblyProduct("TelteRo")]
[assembly: ComVisible(false)]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: AssemblyVersion(AssemblyVersionConstants.FullVersion)]
[assembly: AssemblyFileVersion(AssemblyVersionConstants.FullVersion)]
