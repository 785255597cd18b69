using System.Reflection;
using System.Windows;

[assembly: AssemblyTitle("Belrovel Project Analyzer")]
[assembly: AssemblyProduct("Belrovel Project Analyzer")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
