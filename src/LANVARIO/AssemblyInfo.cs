using System.Reflection;
using LANVARIO.CatalogBrowser;

[assembly: AssemblyVersion(AssemblyVersionInfo.MajorVersion + "." + AssemblyVersionInfo.MinorVersion + "." + AssemblyVersionInfo.BuildNumber + "." + AssemblyVersionInfo.Revision)]
