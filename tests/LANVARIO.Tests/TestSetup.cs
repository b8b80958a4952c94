using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

// The MapInfo connection, the registry and the data folder are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANVARIO.Tests
{
    /// <summary>
    /// The host's part, done once on first use: COM activation switched on, the MapInfo stand-in
    /// registered, and TAB datasets made from towns.geojson with ogr2ogr.
    /// </summary>
    internal static class TestSetup
    {
        public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "lanvario-tests");
        public static readonly string Towns, West, Plain, SpacedTowns;

        static TestSetup()
        {
            WindowsStubs.ComActivation.Enable();
            RegisterMapInfo();
            if (Directory.Exists(DataDir))
                Directory.Delete(DataDir, true);
            Directory.CreateDirectory(Path.Combine(DataDir, "with space"));
            Towns = MakeTab("towns.tab", "");
            West = MakeTab("west.tab", "-where \"id <= 2\"");
            Plain = MakeTab("plain.tab", "-dialect sqlite -sql \"SELECT id, name FROM towns\"");
            SpacedTowns = MakeTab(Path.Combine("with space", "towns.tab"), "");
        }

        public static void RegisterMapInfo()
        {
            // Loaded by path: the file name MAPINFOW.EXE is not one that the assembly probing tries.
            Assembly mapInfo = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MAPINFOW.EXE"));
            Assert.Equal(0, mapInfo.GetType("MapInfo.Program").GetMethod("Main").Invoke(null, new object[] { new[] { "/RegServer" } }));
        }

        public static void Run(string strTool, string strArgs)
        {
            using (Process objProcess = Process.Start(new ProcessStartInfo(strTool, strArgs) { UseShellExecute = false }))
            {
                objProcess.WaitForExit();
                Assert.Equal(0, objProcess.ExitCode);
            }
        }

        private static string MakeTab(string strName, string strOptions)
        {
            string strTab = Path.Combine(DataDir, strName);
            string strGeoJson = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "towns.geojson");
            Run("ogr2ogr", "-f \"MapInfo File\" \"" + strTab + "\" \"" + strGeoJson + "\" " + strOptions);
            return strTab;
        }
    }
}
