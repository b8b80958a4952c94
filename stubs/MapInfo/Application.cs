// Stand-in for MapInfo Professional (MAPINFOW.EXE) and its automation class MapInfo.Application.
// It answers only the MapBasic that MDOperations sends, and reads TAB files through GDAL's
// command-line tools (ogrinfo, gdalsrsinfo). Register it with "MAPINFOW.EXE /RegServer".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace MapInfo
{
    /// <summary>
    /// The automation class: keeps the open tables in opening order and the map windows.
    /// </summary>
    [ComVisible(true)]
    [ProgId("MapInfo.Application")]
    [Guid("5B0C7F3E-2A61-4D8E-9C47-31F6A0D2B8E4")]
    public class Application
    {
        #region --Class Members--
        private readonly List<Table> m_lstTables = new List<Table>();
        private readonly List<MapWindow> m_lstWindows = new List<MapWindow>();
        private int m_nLastWindowId;
        #endregion

        /// <summary>
        /// Performs a MapBasic statement.
        /// </summary>
        public void Do(string command)
        {
            Match match;
            if ((match = Regex.Match(command, "^Open Table \"(.*)\"$", RegexOptions.IgnoreCase)).Success)
            {
                m_lstTables.Add(new Table(match.Groups[1].Value));
            }
            else if ((match = Regex.Match(command, @"^Close Table (\S+)$", RegexOptions.IgnoreCase)).Success)
            {
                Table table = FindTable(match.Groups[1].Value);
                m_lstTables.Remove(table);
                m_lstWindows.ForEach(w => w.Layers.Remove(table));
                m_lstWindows.RemoveAll(w => w.Layers.Count == 0);
            }
            else if (Regex.IsMatch(command, "^Close All$", RegexOptions.IgnoreCase))
            {
                m_lstTables.Clear();
                m_lstWindows.Clear();
            }
            else if ((match = Regex.Match(command, @"^Map From (\S+)$", RegexOptions.IgnoreCase)).Success)
            {
                MapWindow window = new MapWindow(++m_nLastWindowId);
                window.Layers.Add(FindMappableTable(match.Groups[1].Value));
                m_lstWindows.Add(window);
            }
            else if ((match = Regex.Match(command, @"^Add Map Window (.+) Auto Layer (\S+)$", RegexOptions.IgnoreCase)).Success)
            {
                FindWindow(Evaluate(match.Groups[1].Value)).Layers.Insert(0, FindMappableTable(match.Groups[2].Value));
            }
            else
            {
                // Anything other than these five statement forms throws here, unlike MapInfo
                // Professional, which runs the whole MapBasic statement language.
                throw new ArgumentException("Unknown statement: " + command);
            }
        }

        /// <summary>
        /// Evaluates a MapBasic expression; numbers come back with a period as decimal separator,
        /// whatever the culture.
        /// </summary>
        public string Eval(string expression)
        {
            return Convert.ToString(Evaluate(expression), CultureInfo.InvariantCulture);
        }

        #region << helping functions>>
        private object Evaluate(string strExpr)
        {
            strExpr = strExpr.Trim();
            int nValue;
            if (int.TryParse(strExpr, out nValue))
                return nValue;
            if (strExpr.Length > 1 && strExpr[0] == '"' && strExpr[strExpr.Length - 1] == '"')
                return strExpr.Substring(1, strExpr.Length - 2);
            Match match = Regex.Match(strExpr, @"^(\w+)\s*\((.*)\)$");
            if (!match.Success)
                return strExpr;
            // Arguments are evaluated before the function name is checked, so a nested call such
            // as TableInfo(FrontWindow(), 1) gets its inner value first.
            object[] aoArgs = SplitArguments(match.Groups[2].Value).Select(Evaluate).ToArray();
            switch (match.Groups[1].Value.ToLowerInvariant())
            {
                case "frontwindow":
                    return m_lstWindows.Count == 0 ? 0 : m_lstWindows[m_lstWindows.Count - 1].Id;
                case "numwindows":
                    return m_lstWindows.Count;
                case "windowinfo":
                    int nWindow = Convert.ToInt32(aoArgs[0]);
                    // This stub answers WindowInfo only for attribute 13 and throws on any other
                    // attribute, whereas MapInfo's WindowInfo accepts many attributes.
                    if (nWindow < 1 || nWindow > m_lstWindows.Count || Convert.ToInt32(aoArgs[1]) != 13)
                        throw new ArgumentException("WindowInfo: no window " + nWindow + " or attribute " + aoArgs[1]);
                    return m_lstWindows[nWindow - 1].Id;
                case "tableinfo":
                    return FindTable(aoArgs[0]).Info(Convert.ToInt32(aoArgs[1]));
                case "mapperinfo":
                    return FindWindow(aoArgs[0]).Info(Convert.ToInt32(aoArgs[1]));
                case "layerinfo":
                    return FindWindow(aoArgs[0]).LayerInfo(Convert.ToInt32(aoArgs[1]), Convert.ToInt32(aoArgs[2]));
            }
            // Only these six functions are known here, and every other name throws, unlike
            // MapInfo, which evaluates the full MapBasic function set.
            throw new ArgumentException("Unknown function: " + match.Groups[1].Value);
        }

        private static IEnumerable<string> SplitArguments(string strArgs)
        {
            int nDepth = 0, nStart = 0;
            bool bInQuotes = false;
            for (int i = 0; i < strArgs.Length; i++)
            {
                char c = strArgs[i];
                if (c == '"') bInQuotes = !bInQuotes;
                else if (!bInQuotes && c == '(') nDepth++;
                else if (!bInQuotes && c == ')') nDepth--;
                else if (!bInQuotes && nDepth == 0 && c == ',')
                {
                    yield return strArgs.Substring(nStart, i - nStart);
                    nStart = i + 1;
                }
            }
            if (strArgs.Trim().Length > 0)
                yield return strArgs.Substring(nStart);
        }

        /// <summary>
        /// A table by number (0 is the last opened, then 1, 2... in opening order) or by name.
        /// </summary>
        private Table FindTable(object oTable)
        {
            Table table;
            if (oTable is int)
            {
                int nTable = (int)oTable;
                table = nTable == 0 ? m_lstTables.LastOrDefault() : m_lstTables.ElementAtOrDefault(nTable - 1);
            }
            else
            {
                table = m_lstTables.FirstOrDefault(t => string.Equals(t.Name, (string)oTable, StringComparison.OrdinalIgnoreCase));
            }
            if (table == null)
                throw new ArgumentException("Table " + oTable + " is not open");
            return table;
        }

        private Table FindMappableTable(string strName)
        {
            Table table = FindTable(strName);
            if (!table.Mappable)
                throw new InvalidOperationException("Table " + table.Name + " is not mappable");
            return table;
        }

        private MapWindow FindWindow(object oWindow)
        {
            MapWindow window = m_lstWindows.FirstOrDefault(w => w.Id.Equals(oWindow));
            if (window == null)
                throw new ArgumentException("No such window: " + oWindow);
            return window;
        }
        #endregion

        /// <summary>
        /// An open table, with the facts GDAL's tools read from its TAB file.
        /// </summary>
        private class Table
        {
            public readonly string Name, Path, Clause = "", CoordSysName = "";
            public readonly int Rows, Columns;
            public readonly bool Mappable;
            public readonly double[] Bounds;

            public Table(string strPath)
            {
                // MapInfo takes either separator; GDAL on this system takes '/'.
                string strFile = strPath.Replace('\\', '/');
                if (!File.Exists(strFile))
                    throw new FileNotFoundException("File not found: " + strPath);
                Name = System.IO.Path.GetFileNameWithoutExtension(strFile);
                Path = strPath;
                Columns = int.Parse(Regex.Match(File.ReadAllText(strFile), @"^\s*Fields\s+(\d+)", RegexOptions.Multiline).Groups[1].Value);
                string strInfo = RunTool("ogrinfo", "-ro -so -al \"" + strFile + "\"");
                Rows = int.Parse(Regex.Match(strInfo, @"Feature Count: (\d+)").Groups[1].Value);
                Mappable = !strInfo.Contains("Geometry: None");
                if (!Mappable)
                    return;
                Match extent = Regex.Match(strInfo, @"Extent: \((\S+), (\S+)\) - \((\S+), (\S+)\)");
                Bounds = Enumerable.Range(1, 4).Select(i => double.Parse(extent.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
                Clause = "CoordSys " + RunTool("gdalsrsinfo", "-o mapinfo \"" + strFile + "\"").Trim().Trim('\'');
                string strPrj = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Table).Assembly.Location.Replace('\\', '/')), "MAPINFOW.PRJ");
                foreach (Match entry in File.ReadAllLines(strPrj).Select(s => Regex.Match(s, "^\"([^\"]*)\",\\s*(.*)$")))
                {
                    if (entry.Success && Clause == "CoordSys Earth Projection " + entry.Groups[2].Value.Trim())
                        CoordSysName = entry.Groups[1].Value;
                }
            }

            /// <summary>
            /// TableInfo attributes: 1 name, 4 columns, 5 mappable, 8 rows, 19 path, 20 to 23
            /// min x, min y, max x, max y, 29 CoordSys clause, 30 its name.
            /// </summary>
            public object Info(int nAttribute)
            {
                switch (nAttribute)
                {
                    case 1: return Name;
                    case 4: return Columns;
                    case 5: return Mappable ? "T" : "F";
                    case 8: return Rows;
                    case 19: return Path;
                    case 29: return Clause;
                    case 30: return CoordSysName;
                }
                // Attributes outside the listed ones throw in this stub, while MapInfo's TableInfo
                // answers many more.
                if (nAttribute < 20 || nAttribute > 23)
                    throw new ArgumentException("TableInfo: unknown attribute " + nAttribute);
                if (!Mappable)
                    throw new InvalidOperationException("Table " + Name + " is not mappable");
                return Bounds[nAttribute - 20];
            }

            private static string RunTool(string strTool, string strArgs)
            {
                ProcessStartInfo objStartInfo = new ProcessStartInfo(strTool, strArgs);
                objStartInfo.UseShellExecute = false;
                objStartInfo.RedirectStandardOutput = true;
                using (Process objProcess = Process.Start(objStartInfo))
                {
                    string strOutput = objProcess.StandardOutput.ReadToEnd();
                    objProcess.WaitForExit();
                    if (objProcess.ExitCode != 0)
                        throw new IOException(strTool + " could not read " + strArgs);
                    return strOutput;
                }
            }
        }

        /// <summary>
        /// A map window: layer 0 is its cosmetic layer, the table layers count from 1, top first.
        /// </summary>
        private class MapWindow
        {
            public readonly int Id;
            public readonly List<Table> Layers = new List<Table>();

            public MapWindow(int nId)
            {
                Id = nId;
            }

            /// <summary>
            /// MapperInfo attributes: 5 to 8 min x, min y, max x, max y of all layers, 9 layers.
            /// </summary>
            public object Info(int nAttribute)
            {
                if (nAttribute == 9)
                    return Layers.Count;
                if (nAttribute < 5 || nAttribute > 8)
                    throw new ArgumentException("MapperInfo: unknown attribute " + nAttribute);
                // Here the window's bounds are the union of its table layers' bounds, while
                // MapInfo's MapperInfo gives the bounds of the window's current view, which
                // zooming or panning changes.
                IEnumerable<double> values = Layers.Select(t => t.Bounds[nAttribute - 5]);
                return nAttribute < 7 ? values.Min() : values.Max();
            }

            /// <summary>
            /// LayerInfo attributes: 1 name, 24 type (1 cosmetic, 0 normal).
            /// </summary>
            public object LayerInfo(int nLayer, int nAttribute)
            {
                if (nLayer < 0 || nLayer > Layers.Count || (nAttribute != 1 && nAttribute != 24))
                    throw new ArgumentException("LayerInfo: no layer " + nLayer + " or attribute " + nAttribute);
                if (nAttribute == 24)
                    return nLayer == 0 ? 1 : 0;
                return nLayer == 0 ? "Cosmetic" + Id : Layers[nLayer - 1].Name;
            }
        }
    }

    /// <summary>
    /// The desktop program's command line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// "/RegServer" registers the stand-in as MapInfo's installer would; "-noexec table" opens
        /// the table and prints its name and row count, or the error.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 1 && args[0].Equals("/RegServer", StringComparison.OrdinalIgnoreCase))
            {
                string strExe = typeof(Application).Assembly.Location;
                string strClsid = typeof(Application).GUID.ToString("B").ToUpperInvariant();
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MapInfo\MapInfo\Professional", "ProgramDirectory", Path.GetDirectoryName(strExe));
                Registry.SetValue(@"HKEY_CLASSES_ROOT\MapInfo.Application\CLSID", "", strClsid);
                Registry.SetValue(@"HKEY_CLASSES_ROOT\CLSID\" + strClsid + @"\LocalServer32", "", strExe);
                Console.WriteLine("Registered MapInfo.Application " + strClsid + ": " + strExe);
                return 0;
            }
            if (args.Length > 0 && args[0].Equals("-noexec", StringComparison.OrdinalIgnoreCase))
            {
                Application application = new Application();
                try
                {
                    application.Do("Open Table \"" + (args.Length > 1 ? args[1] : "") + "\"");
                    Console.WriteLine("Opened " + application.Eval("TableInfo(0, 1)") + ": " + application.Eval("TableInfo(0, 8)") + " rows");
                    return 0;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return 1;
                }
            }
            Console.WriteLine("Usage: MAPINFOW.EXE /RegServer | -noexec <table>");
            return 2;
        }
    }
}
