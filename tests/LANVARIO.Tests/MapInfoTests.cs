/*
 * Checks the MapInfo jobs of MDOperations against the TestSetup tables towns, west and plain. The
 * constructor runs before each test: it closes all tables and clears LastErrMsg. The tests cover
 * table numbering, windows and layers, extents under another culture, closing, reconnecting after
 * MIProSingleton.CloseRunningInstance, StartMapInfo's registry need, and the defaults that failed
 * calls return. Tests that delete registry keys restore them with TestSetup.RegisterMapInfo in a
 * finally block, so later tests still find MapInfo registered.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using LANVARIO.Ogc.Csw.Client.Metadata;
using MapInfoSingleton;
using Microsoft.Win32;
using Xunit;

namespace LANVARIO.Tests
{
    /// <summary>
    /// The MapInfo jobs of MDOperations, through the MapInfo Professional stand-in.
    /// </summary>
    public class MapInfoTests
    {
        private readonly MDOperations m_mdOperations;

        public MapInfoTests()
        {
            Assert.True(Directory.Exists(TestSetup.DataDir));
            m_mdOperations = new MDOperations();
            m_mdOperations.CloseAllTable();
            MDOperations.LastErrMsg = null;
        }

        [Fact]
        public void OpenTable_ReportsTheTableFacts()
        {
            Assert.Equal("towns", m_mdOperations.OpenTable(TestSetup.Towns));
            Assert.Equal("west", m_mdOperations.OpenTable(TestSetup.West));
            // Table 0 is the table opened last, here west, and towns, opened first, is table 1.
            Assert.Equal(TestSetup.West, m_mdOperations.TableInfoPath(0));
            Assert.Equal(TestSetup.Towns, m_mdOperations.TableInfoPath(1));
            Assert.Equal(4, m_mdOperations.TableInfoRowsCount(1));
            Assert.Equal(2, m_mdOperations.TableInfoRowsCount(0));
            Assert.Equal(2, m_mdOperations.TableInfoColumnsCount(1));
            Assert.True(m_mdOperations.IsTableMappable(1));
            Assert.Equal("CoordSys Earth Projection 1, 104", m_mdOperations.TableInfoCoordSysClause(1));
            Assert.Equal("Longitude / Latitude (WGS 84)", m_mdOperations.TableInfoCoordSysName(1));
            // The towns extent is 10.5, 44.75 to 13.5, 47, and the window checks below reuse these
            // numbers.
            AssertExtent(m_mdOperations.GetTableExtents("towns"), 10.5, 44.75, 13.5, 47);
            Assert.Null(MDOperations.LastErrMsg);
        }

        [Fact]
        public void MapFromTable_MakesWindowsAndLayersWithTheirExtents()
        {
            string strTowns = m_mdOperations.OpenTable(TestSetup.Towns);
            string strWest = m_mdOperations.OpenTable(TestSetup.West);
            Assert.True(m_mdOperations.MapFromTable(strTowns, false, true));
            // True as the second argument adds west to the existing window, so only one window
            // exists. West becomes layer 1, on top, and towns moves to layer 2.
            Assert.True(m_mdOperations.MapFromTable(strWest, true, true));
            Assert.Equal(1, m_mdOperations.NumWindows());
            int nWindowId = m_mdOperations.WindowID(1);
            Assert.Equal(nWindowId, m_mdOperations.FrontWindow());
            Assert.Equal("LAYER_INFO_TYPE_COSMETIC", m_mdOperations.LayerInfoType(nWindowId, 0));
            Assert.Equal(strWest, m_mdOperations.LayerInfoName(nWindowId, 1));
            Assert.Equal("LAYER_INFO_TYPE_NORMAL", m_mdOperations.LayerInfoType(nWindowId, 1));
            Assert.Equal(strTowns, m_mdOperations.LayerInfoName(nWindowId, 2));
            AssertExtent(m_mdOperations.GetTableExtents(strWest), 10.5, 45.25, 11.75, 46.5);
            // The window extent is the union: min x is min(10.5, 10.5), min y is min(44.75,
            // 45.25), and the maxima are 13.5 and 47. This equals towns because west lies inside
            // it.
            AssertExtent(m_mdOperations.GetWindowExtents(), 10.5, 44.75, 13.5, 47);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German uses a comma as the decimal separator, so this checks that the extents are
            // still read back as the same numbers.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                AssertExtent(m_mdOperations.GetWindowExtents(), 10.5, 44.75, 13.5, 47);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // False opens a second window, which becomes the front window and is WindowID(2).
            m_mdOperations.MapFromTable(strTowns, false, true);
            Assert.Equal(2, m_mdOperations.NumWindows());
            Assert.Equal(m_mdOperations.WindowID(2), m_mdOperations.FrontWindow());
            Assert.Null(MDOperations.LastErrMsg);
        }

        [Fact]
        public void CloseTable_ThenCloseAllTable()
        {
            string strTowns = m_mdOperations.OpenTable(TestSetup.Towns);
            m_mdOperations.OpenTable(TestSetup.West);
            m_mdOperations.CloseTable(strTowns);
            Assert.Null(MDOperations.LastErrMsg);
            // After towns is closed, west moves up from table 2 to table 1.
            Assert.Equal(TestSetup.West, m_mdOperations.TableInfoPath(1));
            m_mdOperations.CloseAllTable();
            // With no table open, the call returns null and records an error rather than throwing.
            Assert.Null(m_mdOperations.TableInfoPath(0));
            Assert.NotNull(MDOperations.LastErrMsg);
        }

        [Fact]
        public void CloseRunningInstance_ThenANewConnectionWorks()
        {
            m_mdOperations.OpenTable(TestSetup.Towns);
            Assert.True(MIProSingleton.CloseRunningInstance());
            // A second close finds no connection and returns false. MapInfoCom.Eval then connects
            // again, which is why the next close returns true.
            Assert.False(MIProSingleton.CloseRunningInstance());
            Assert.Equal("0", MapInfoCom.Eval("NumWindows()"));
            Assert.True(MIProSingleton.CloseRunningInstance());
            Assert.True(MapInfoCom.Do("Close All"));
            MDOperations mdOperations = new MDOperations();
            Assert.Equal(0, mdOperations.NumWindows());
            Assert.Equal("west", mdOperations.OpenTable(TestSetup.West));
            Assert.Equal(TestSetup.West, mdOperations.TableInfoPath(1));
        }

        [Fact]
        public void StartMapInfo_NeedsTheRegisteredProgramDirectory()
        {
            Assert.True(MDOperations.StartMapInfo(TestSetup.SpacedTowns));
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MapInfo\MapInfo\Professional");
            try
            {
                // Without the ProgramDirectory value, StartMapInfo throws NullReferenceException
                // rather than returning false.
                Assert.Throws<NullReferenceException>(() => MDOperations.StartMapInfo(TestSetup.Towns));
            }
            finally
            {
                TestSetup.RegisterMapInfo();
            }
        }

        [Fact]
        public void FailedCalls_ReturnDefaultsAndRecordTheError()
        {
            // A missing file gives a null table name and a message that names the file.
            Assert.Null(m_mdOperations.OpenTable(Path.Combine(TestSetup.DataDir, "missing.tab")));
            Assert.Contains("missing.tab", MDOperations.LastErrMsg);
            MDOperations.LastErrMsg = null;
            // No window is open yet, so GetWindowExtents returns null and records an error.
            Assert.Null(m_mdOperations.GetWindowExtents());
            Assert.NotNull(MDOperations.LastErrMsg);
            m_mdOperations.MapFromTable(m_mdOperations.OpenTable(TestSetup.Towns), false, true);
            string strPlain = m_mdOperations.OpenTable(TestSetup.Plain);
            Assert.False(m_mdOperations.IsTableMappable(0));
            MDOperations.LastErrMsg = null;
            // The plain table has no geometry, so its extents are null and the message says it is
            // not mappable.
            Assert.Null(m_mdOperations.GetTableExtents(strPlain));
            Assert.Contains("not mappable", MDOperations.LastErrMsg);
            Assert.True(MIProSingleton.CloseRunningInstance());
            MDOperations.LastErrMsg = null;
            // With the running instance closed and the ProgID key gone, a new MDOperations cannot
            // connect, so IsTableMappable falls back to false with an error.
            Registry.ClassesRoot.DeleteSubKeyTree("MapInfo.Application");
            try
            {
                Assert.False(new MDOperations().IsTableMappable(1));
                Assert.NotNull(MDOperations.LastErrMsg);
            }
            finally
            {
                TestSetup.RegisterMapInfo();
            }
        }

        private static void AssertExtent(Extent extent, double dMinX, double dMinY, double dMaxX, double dMaxY)
        {
            // The four values are compared as one array with exact double equality, so the order
            // is min x, min y, max x, max y.
            Assert.Equal(new[] { dMinX, dMinY, dMaxX, dMaxY }, new[] { extent.MinX, extent.MinY, extent.MaxX, extent.MaxY });
        }
    }
}
