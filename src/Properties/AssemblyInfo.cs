using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("IxroTor")]
[assembly: AssemblyDescription("Модуль кадастрового инженера для ГИС")]
[assembly: AssemblyProduct("АС-КИ")]
[assembly: AssemblyCopyright("Copyright © АС-КИ")]
[assembly: ComVisible(false)]
// MainDll carries the same version (MainDll/MainDll.csproj): ExpTask loads it only with this one.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
