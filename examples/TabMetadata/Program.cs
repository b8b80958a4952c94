/*
 * Takes one TAB file path, switches on COM activation, then calls MDOperations in a fixed order
 * and prints each answer. The table name from OpenTable feeds MapFromTable, GetTableExtents and
 * CloseTable, and the window number from WindowID(1) feeds the layer queries.
 * MDOperations.LastErrMsg is shared static state that Print shows and then clears, so each message
 * belongs to the call printed just above it.
 */
using System;
using System.Runtime.CompilerServices;
using LANVARIO.Ogc.Csw.Client.Metadata;

namespace TabMetadata
{
    /// <summary>
    /// Reads a TAB dataset's metadata as a catalogue browser does, and prints each answer.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A wrong argument count exits with 2 before any COM work is done.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: mono TabMetadata.exe <file.tab>");
                return 2;
            }
            // The host's part: COM activation by ProgID, before anything asks for MapInfo.
            WindowsStubs.ComActivation.Enable();
            // The exit code is 0 once Run returns, so calls that failed show up only in the
            // printed LastErrMsg lines.
            Run(args[0]);
            return 0;
        }

        /// <summary>
        /// Kept out of line so that the MDOperations calls run in a method other than Main, which
        /// is the method that switched activation on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Run(string strTabPath)
        {
            MDOperations mdOperations = new MDOperations();
            Print("IsTabDataSetComplete", mdOperations.IsTabDataSetComplete(strTabPath));
            string strTable = mdOperations.OpenTable(strTabPath);
            Print("OpenTable", strTable);
            Print("TableInfoCoordSysName", mdOperations.TableInfoCoordSysName(0));
            Print("TableInfoCoordSysClause", mdOperations.TableInfoCoordSysClause(0));
            Print("TableInfoPath", mdOperations.TableInfoPath(0));
            Print("TableInfoRowsCount", mdOperations.TableInfoRowsCount(0));
            Print("TableInfoColumnsCount", mdOperations.TableInfoColumnsCount(0));
            Print("IsTableMappable", mdOperations.IsTableMappable(0));
            // With false as the second argument, a new map window is opened, as the tests show by
            // counting windows.
            Print("MapFromTable", mdOperations.MapFromTable(strTable, false, true));
            Print("NumWindows", mdOperations.NumWindows());
            Print("FrontWindow", mdOperations.FrontWindow());
            int nWindowId = mdOperations.WindowID(1);
            Print("WindowID(1)", nWindowId);
            // Layer 0 is the window's cosmetic layer and layer 1 is the mapped table, so the loop
            // lists both.
            for (int nLayer = 0; nLayer <= 1; nLayer++)
            {
                Print("Layer " + nLayer, mdOperations.LayerInfoName(nWindowId, nLayer) + ", " + mdOperations.LayerInfoType(nWindowId, nLayer));
            }
            PrintExtent("GetTableExtents", mdOperations.GetTableExtents(strTable));
            PrintExtent("GetWindowExtents", mdOperations.GetWindowExtents());
            Print("GetFileCreationDate", mdOperations.GetFileCreationDate(strTabPath));
            Print("GetFileLastModifiedDate", mdOperations.GetFileLastModifiedDate(strTabPath));
            Print("GetAuthorName", mdOperations.GetAuthorName(strTabPath));
            // Cleared first, as the tests do, so the printed TruncatedPath comes only from this
            // GetUNCPath call.
            MDOperations.TruncatedPath = "";
            Print("GetUNCPath", MDOperations.GetUNCPath(strTabPath) + " (TruncatedPath " + MDOperations.TruncatedPath + ")");
            mdOperations.CloseTable(strTable);
            Print("CloseTable", strTable);
            // Per the tests, this throws when the MapInfo program directory is not registered,
            // which ends the program instead of printing.
            Print("StartMapInfo", MDOperations.StartMapInfo(strTabPath));
        }

        private static void PrintExtent(string strCall, Extent extent)
        {
            Print(strCall, extent == null ? null : string.Format("min ({0}, {1}) max ({2}, {3})", extent.MinX, extent.MinY, extent.MaxX, extent.MaxY));
        }

        /// <summary>
        /// Prints one answer; a call that failed shows the message the library left in LastErrMsg.
        /// </summary>
        private static void Print(string strCall, object oAnswer)
        {
            Console.WriteLine("{0}: {1}", strCall, oAnswer);
            if (!string.IsNullOrEmpty(MDOperations.LastErrMsg))
                Console.WriteLine("  LastErrMsg: {0}", MDOperations.LastErrMsg);
            // Cleared so that a message never shows again under a later call that succeeded.
            MDOperations.LastErrMsg = null;
        }
    }
}
