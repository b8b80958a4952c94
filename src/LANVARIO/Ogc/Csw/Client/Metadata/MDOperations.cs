/*
 * Drives a MapInfo Professional instance through COM. Each wrapper builds a MapBasic statement or
 * expression string and passes it to MapInfoCom.Do or MapInfoCom.Eval. It then turns the returned
 * text into a table alias, a number, a flag, a layer-type name or an Extent. MIProSingleton
 * creates the COM object on first use, and the constructor triggers that. Most failures are caught
 * and stored in the static LastErrMsg, so callers learn of them from results such as null, -1, 0
 * or false and then read the message. File helpers read dates, a Shell detail column and whether a
 * table's companion files exist; GetUNCPath maps a local path to a share by querying WMI and
 * walking up parent folders, collecting the stripped tail in the static TruncatedPath.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using MapInfoSingleton;
using Shell32;
using System.Management;
using System.Windows.Forms;
using System.Diagnostics;

namespace LANVARIO.Ogc.Csw.Client.Metadata
{
    public class MDOperations
    {
        #region <<MI Functions & Keywords Values>>
        /// <summary>
        /// Attribute codes placed into the MapBasic TableInfo, LayerInfo, MapperInfo and WindowInfo
        /// expressions; a code only has meaning for its own function, so TAB_INFO_NAME and
        /// LAYER_INFO_NAME can both be 1.
        /// </summary>
        const short TAB_INFO_NAME           = 1,
                    LAYER_INFO_NAME         = 1,
                    TAB_INFO_MAPPABLE       = 5,
                    MAPPER_INFO_LAYERS      = 9,
                    WIN_INFO_WINDOWID       = 13,
                    TAB_INFO_TABFILE        = 19,
                    LAYER_INFO_TYPE         = 24,
                    TAB_INFO_COORDSYS_CLAUSE = 29,
                    TAB_INFO_COORDSYS_NAME   = 30;
        const short TAB_INFO_TYPE           = 3,
                    TAB_INFO_NCOLS          = 4,
                    TAB_INFO_NROWS          = 8;

        /// <summary>
        /// LayerInfoType maps these raw layer-type codes back to their constant names.
        /// </summary>
        const short LAYER_INFO_TYPE_NORMAL  = 0,
                    LAYER_INFO_TYPE_COSMETIC= 1,
                    LAYER_INFO_TYPE_IMAGE   = 2,
                    LAYER_INFO_TYPE_THEMATIC= 3,
                    LAYER_INFO_TYPE_GRID    = 4,
                    LAYER_INFO_TYPE_WMS     = 5;

        /// <summary>
        /// Read from the front window by GetWindowExtents and passed to Extent in max-then-min
        /// order.
        /// </summary>
        const short MAPPER_INFO_MINX        = 5,
                    MAPPER_INFO_MINY        = 6,
                    MAPPER_INFO_MAXX        = 7,
                    MAPPER_INFO_MAXY        = 8;

        /// <summary>
        /// Used by GetTableExtents, which passes a quoted table name instead of a table number.
        /// </summary>
        const short TAB_INFO_MINX           = 20,
                    TAB_INFO_MINY           = 21,
                    TAB_INFO_MAXX           = 22,
                    TAB_INFO_MAXY           = 23;

        enum TableType
        {
            Unknown, Base, Result, View, Image, Linked
            //Map files (0=Unknown, 1=Base, 2=Result, 3=View, 4=Image, 5=Linked)
        }

        /// <summary>
        /// Name starts at 1, so Name through Editable take the values 1 to 7; ColumnInfo pairs each
        /// value with a display label.
        /// </summary>
        enum ColInfo { Name = 1, Num, Type, Width, DecimalPlaces, Indexed, Editable }
        /// <summary>
        /// CharType through GraphicType take 1 to 8; TimeType is set to 37 explicitly and
        /// DateTimeType follows as 38.
        /// </summary>
        enum ColTypes { CharType = 1, DecimalType, FloatType, IntegerType, SmallIntType, DateType, LogicalType, GraphicType, TimeType = 37, DateTimeType };


        /// <summary>
        /// A fixed list of (ColInfo code, label) pairs that acts as its own enumerator:
        /// GetEnumerator returns this, so two loops over one instance share a single cursor.
        /// </summary>
        class ColumnInfo : IEnumerator, IEnumerable
        {
            private List<KeyValuePair<short, string>> _lstColInfo;
            private short _nCurIndex;

            public ColumnInfo()
            {
                _nCurIndex = -1;
                _lstColInfo = new System.Collections.Generic.List<KeyValuePair<short, string>>();
                _lstColInfo.Add(new KeyValuePair<short, string>((short)ColInfo.Name, "Name"));
                _lstColInfo.Add(new KeyValuePair<short, string>((short)ColInfo.Num, "Index"));
                _lstColInfo.Add(new KeyValuePair<short, string>((short)ColInfo.Type, "Type"));
                _lstColInfo.Add(new KeyValuePair<short, string>((short)ColInfo.Width, "Width"));
                _lstColInfo.Add(new KeyValuePair<short, string>((short)ColInfo.DecimalPlaces, "Decimal Place"));
                _lstColInfo.Add(new KeyValuePair<short, string>((short)ColInfo.Indexed, "Is Indexed"));
                _lstColInfo.Add(new KeyValuePair<short, string>((short)ColInfo.Editable, "Is Editable"));
            }
            ~ColumnInfo()
            {
                _lstColInfo.Clear();
            }

            #region <<IEnumerator & IEnumerable interface/implementation/>>
            public IEnumerator GetEnumerator()
            {
                return this;
            }


            public object Current
            {
                get
                {
                    // Valid only after a MoveNext that returned true; at index -1 the list indexer
                    // throws ArgumentOutOfRangeException.
                    return _lstColInfo[_nCurIndex];
                }
            }

            public bool MoveNext()
            {
                // Moving past the last pair resets the cursor to -1 and returns false, so a
                // finished foreach leaves the object ready to be enumerated again without calling
                // Reset.
                if (_nCurIndex < _lstColInfo.Count - 1)
                {
                    _nCurIndex++;
                    return true;
                }
                else
                {
                    _nCurIndex = -1;
                    return false;
                }
            }

            public void Reset()
            {
                _nCurIndex = -1;
            }
            #endregion
        }


        /// <summary>
        /// Pairs each ColTypes value with a label. Enumeration follows list order, not enum order,
        /// so FloatType comes after GraphicType. The cursor behaves as in ColumnInfo, including the
        /// reset to -1 at the end.
        /// </summary>
        class ColumnTypes : IEnumerator, IEnumerable
        {
            private List<KeyValuePair<ColTypes, string>> _lstColTypes;
            private short _nCurColTypeIndex;

            public ColumnTypes()
            {
                _nCurColTypeIndex = -1;
                _lstColTypes = new System.Collections.Generic.List<KeyValuePair<ColTypes, string>>();
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.CharType, "Char"));
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.DecimalType, "Decimal"));
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.IntegerType, "Integer"));
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.SmallIntType, "SmallInt"));
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.DateType, "Date"));
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.LogicalType, "Bool"));
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.GraphicType, "Graphic"));
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.FloatType, "Float"));
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.TimeType, "Time"));
                _lstColTypes.Add(new KeyValuePair<ColTypes, string>(ColTypes.DateTimeType, "DateTime"));

            }

            #region IEnumerator Members

            public object Current
            {
                get
                {
                    return _lstColTypes[_nCurColTypeIndex];
                }

            }

            public bool MoveNext()
            {
                if (_nCurColTypeIndex < _lstColTypes.Count - 1)
                {
                    _nCurColTypeIndex++;
                    return true;
                }
                else
                {
                    _nCurColTypeIndex = -1;
                    return false;
                }
            }

            public void Reset()
            {
                _nCurColTypeIndex = -1;
            }

            #endregion


            #region IEnumerable Members

            public IEnumerator GetEnumerator()
            {
                return this;
            }

            #endregion
        }

        #endregion

        #region <<MApInfo Handle variables & properties>>
        /// <summary>
        /// Holds the folder tail that GetParentFolderPath has stripped, e.g. "\data\maps". It is
        /// static and only this setter resets it, so it must be cleared before a new GetUNCPath
        /// call, or tails from an earlier call stay at its end.
        /// </summary>
        public static string TruncatedPath
        {
            get { return _truncatedPath; }
            set { _truncatedPath = value; }
        }

        private static string _truncatedPath = "";

        /// <summary>
        /// Static, so all instances share one message. Most wrappers set it on failure without
        /// clearing it first, so a value may be left over from an earlier call; OpenTable and
        /// CloseTable reset it to null before running.
        /// </summary>
        public static string LastErrMsg
        {
            get { return _mstrLastErr; }
            set { _mstrLastErr = value; }
        }


        private static String _mstrLastErr;
        #endregion

        #region << MapInfo Function members>>
        /// <summary>
        /// Reading RunningMapInfoInstance creates the MapInfo COM object if none exists yet, so
        /// constructing an MDOperations starts MapInfo; the value itself is discarded.
        /// </summary>
        public MDOperations()
        {
            try
            {
                object miInstance = MIProSingleton.RunningMapInfoInstance;
            }
            catch (Exception ex)
            {
                // A COM error comes wrapped, so its InnerException holds the message; any other
                // exception gives its own.
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
        }

        /// <summary>
        /// Launches MapInfo as a separate process, apart from the COM instance the other methods
        /// use. Returns true as soon as the process has started, without waiting for it.
        /// </summary>
        public static bool StartMapInfo(string tabFilePath)
        {
            bool bRetVal = false;
            // The registry read sits outside the try, so failing to open the key or read the value
            // reaches the caller as an exception, not as false.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MapInfo\\MapInfo\\Professional");
            object regVal = regKey.GetValue("ProgramDirectory");
            regKey.Close();
            try
            {
                // An empty ProgramDirectory value gives false and leaves LastErrMsg unchanged.
                if (!string.IsNullOrEmpty(regVal.ToString()))
                {
                    System.Diagnostics.Process objProcess = new System.Diagnostics.Process();
                    objProcess.StartInfo.FileName = regVal.ToString() + "\\MAPINFOW.EXE";
                    // The path is quoted, as in OpenTable, so a path containing spaces arrives as
                    // one argument.
                    objProcess.StartInfo.Arguments = "-noexec \"" + tabFilePath + "\"";
                    objProcess.StartInfo.UseShellExecute = true;
                    objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    objProcess.Start();
                    bRetVal = true;
                }
            }
            catch (Exception ex)
            {
                // A start failure is reported as false, with its message in LastErrMsg.
                LastErrMsg = ex.Message;
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns the alias MapInfo gave the opened table, or null when the open failed or no
        /// instance was available.
        /// </summary>
        public string OpenTable(string strTableFullName)
        {
            string savedTable = null;
            try
            {
                char cDblQuote = '\"';
                string strCmd;
                bool bSuccessFlag;
                strCmd = "Open Table " + cDblQuote + strTableFullName + cDblQuote;
                // Cleared first: Do returns false when no MapInfo instance or type is available,
                // so a null result with a null LastErrMsg means there was no instance, not an
                // error.
                LastErrMsg = null;
                bSuccessFlag = MapInfoCom.Do(strCmd);
                // In TableInfo, table number 0 refers to the most recently opened table, which is
                // the one just opened.
                if (bSuccessFlag) savedTable = MapInfoCom.Eval("TableInfo(0, " + TAB_INFO_NAME + ")");
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return savedTable;
        }

        /// <summary>
        /// Null or empty names are ignored. The name goes into the statement unquoted, so it has to
        /// be an alias that MapBasic accepts as written.
        /// </summary>
        public void CloseTable(string strTableFullName)
        {
            try
            {
                LastErrMsg = null;
                if (!string.IsNullOrEmpty(strTableFullName))
                    MapInfoCom.Do("Close Table " + strTableFullName);
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }

        }

        public void CloseAllTable()
        {
            try
            {
                MapInfoCom.Do("Close All"); 
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only these three COM error codes record a message; any other COMException is
                // swallowed and leaves LastErrMsg unchanged.
                if (ex.ErrorCode == -2147023179 || ex.ErrorCode == -2147023174 || ex.ErrorCode == -2147023170)
                {
                    LastErrMsg = (ex.InnerException ?? ex).Message;
                }
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
        }

        /// <summary>
        /// Returns null on failure, unlike TableInfoCoordSysClause, which returns an empty string.
        /// </summary>
        public string TableInfoCoordSysName(int tableId)
        {
            string strTabCoordSysName = null;
            try
            {
                strTabCoordSysName = MapInfoCom.Eval("TableInfo(" + tableId.ToString() + "," + TAB_INFO_COORDSYS_NAME + ")");
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return strTabCoordSysName;
        }

        public string TableInfoCoordSysClause(int table)
        {
            // Stays empty on failure, because the assignment inside the try never completed.
            string strTabCoordSysClause = string.Empty;
            try
            {
                strTabCoordSysClause = MapInfoCom.Eval("TableInfo(" + table.ToString() + "," + TAB_INFO_COORDSYS_CLAUSE + ")");
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return strTabCoordSysClause;
        }

        public string TableInfoPath(int table)
        {
            string strTablePath = string.Empty;
            try
            {
                strTablePath = MapInfoCom.Eval("TableInfo(" + table.ToString() + "," + TAB_INFO_TABFILE + ")");
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
                // A failed path lookup returns null, not the empty starting value.
                strTablePath = null;
            }
            return strTablePath;
        }

        /// <summary>
        /// Returns MapInfo's front window number. It returns -1 when Eval gives null (no instance)
        /// and also when Eval or Convert.ToInt32 throws, for example on non-numeric text.
        /// </summary>
        public int FrontWindow()
        {
            int nFrontWindow = -1;
            try
            {
                string strWinId = MapInfoCom.Eval("FrontWindow()");
                if (strWinId != null)
                    nFrontWindow = Convert.ToInt32(strWinId);
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return nFrontWindow;
        }

        /// <summary>
        /// Uses the same -1 convention as FrontWindow, so -1 means unknown and 0 means MapInfo
        /// reported no windows.
        /// </summary>
        public int NumWindows()
        {
            int nNumWindows = -1;
            try
            {
                string strNumWindows = MapInfoCom.Eval("NumWindows()");
                if (strNumWindows != null)
                    nNumWindows = Convert.ToInt32(strNumWindows);
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return nNumWindows;
        }

        /// <summary>
        /// Turns a window number into its window ID through WindowInfo, with -1 on a null result or
        /// failure.
        /// </summary>
        public int WindowID(int window)
        {
            int nWinId = -1;
            try
            {
                string strWinId = MapInfoCom.Eval("WindowInfo(" + window + "," + WIN_INFO_WINDOWID + ")");
                if (strWinId != null)
                    nWinId = Convert.ToInt32(strWinId);
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return nWinId;
        }

        /// <summary>
        /// Returns an empty string on failure, with LastErrMsg set.
        /// </summary>
        public string LayerInfoName(int windowID, int layerNumber)
        {
            string strLayerInfoName = string.Empty;
            try
            {
                strLayerInfoName = MapInfoCom.Eval("LayerInfo(" + windowID + "," + layerNumber + "," + LAYER_INFO_NAME + ")");
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return strLayerInfoName;
        }

        public string LayerInfoType(int windowID, int layerNumber)
        {
            string strLayerInfoType = string.Empty;
            try
            {
                strLayerInfoType = MapInfoCom.Eval("LayerInfo(" + windowID + "," + layerNumber + "," + LAYER_INFO_TYPE + ")");
                // Codes 0 to 5 return the constant's name, e.g. "2" gives "LAYER_INFO_TYPE_IMAGE".
                // Any other number falls out of the switch and the raw code string is returned. A
                // non-numeric result throws in Convert, is caught, and is also returned raw. A
                // null result converts to 0 and gives "LAYER_INFO_TYPE_NORMAL".
                switch (Convert.ToInt32(strLayerInfoType))
                {
                    case LAYER_INFO_TYPE_NORMAL: return "LAYER_INFO_TYPE_NORMAL";
                    case LAYER_INFO_TYPE_COSMETIC: return "LAYER_INFO_TYPE_COSMETIC";
                    case LAYER_INFO_TYPE_IMAGE: return "LAYER_INFO_TYPE_IMAGE";
                    case LAYER_INFO_TYPE_THEMATIC: return "LAYER_INFO_TYPE_THEMATIC";
                    case LAYER_INFO_TYPE_GRID: return "LAYER_INFO_TYPE_GRID";
                    case LAYER_INFO_TYPE_WMS: return "LAYER_INFO_TYPE_WMS";
                }
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return strLayerInfoType;
        }

        public bool IsTableMappable(int table)
        {
            string strTableMappable = string.Empty;
            try
            {
                // Only "T", in either case, counts as mappable. A null Eval result makes ToUpper
                // throw, which is caught and gives false.
                strTableMappable = MapInfoCom.Eval("TableInfo(" + table.ToString() + "," + TAB_INFO_MAPPABLE + ")").ToUpper();
                if (strTableMappable == "T")
                    return true;
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return false; // default return 
        }

        /// <summary>
        /// With hasMapper, the table is added as a layer to the front window; otherwise MapInfo
        /// opens a new map window for it.
        /// </summary>
        public bool MapFromTable(string tableName, bool hasMapper, bool zoomExtents)
        {
            try
            {
                if (hasMapper)
                {
                    MapInfoCom.Do("Add Map Window FrontWindow() Auto Layer " + tableName);
                }
                else
                {
                    MapInfoCom.Do("Map From " + tableName);
                }
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
                return false;
            }
            // False when the statement failed; LastErrMsg then holds the error.
            return true;
        }

        /// <summary>
        /// Works on whichever window is in front. Returns null when the layer count is 0 or any
        /// step fails.
        /// </summary>
        public Extent GetWindowExtents()
        {
            Extent extents = null;
            string numLayers = string.Empty;
            try
            {
                numLayers = MapInfoCom.Eval("MapperInfo(FrontWindow()," + MAPPER_INFO_LAYERS + ")");
                // Convert.ToInt32 of a null string gives 0, so with no MapInfo instance this
                // branch is skipped and null is returned.
                if (Convert.ToInt32(numLayers) > 0)
                {
                    string maxX = MapInfoCom.Eval("MapperInfo(FrontWindow(), " + MAPPER_INFO_MAXX + ")");
                    string maxY = MapInfoCom.Eval("MapperInfo(FrontWindow(), " + MAPPER_INFO_MAXY + ")");
                    string minX = MapInfoCom.Eval("MapperInfo(FrontWindow(), " + MAPPER_INFO_MINX + ")");
                    string minY = MapInfoCom.Eval("MapperInfo(FrontWindow(), " + MAPPER_INFO_MINY + ")");
                    // Extent parses the four strings with the invariant culture; the argument
                    // order must match its max-then-min constructor.
                    extents = new Extent(maxX, maxY, minX, minY);
                }
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return extents;
        }

        /// <summary>
        /// Quotes the table name inside each TableInfo call and returns null on any failure, with
        /// LastErrMsg set.
        /// </summary>
        public Extent GetTableExtents(string openTable)
        {
            char cDblQuote = '\"';
            Extent extents = null;
            try
            {
                // The extents are the table's own, so no map window is needed; a table that is
                // not mappable makes MapInfo raise an error.
                string maxX = MapInfoCom.Eval("TableInfo(" + cDblQuote + openTable + cDblQuote + "," + TAB_INFO_MAXX + ")");
                string maxY = MapInfoCom.Eval("TableInfo(" + cDblQuote + openTable + cDblQuote + "," + TAB_INFO_MAXY + ")");
                string minX = MapInfoCom.Eval("TableInfo(" + cDblQuote + openTable + cDblQuote + "," + TAB_INFO_MINX + ")");
                string minY = MapInfoCom.Eval("TableInfo(" + cDblQuote + openTable + cDblQuote + "," + TAB_INFO_MINY + ")");
                extents = new Extent(maxX, maxY, minX, minY);
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return extents;
        }

        /// <summary>
        /// Returns the creation time formatted in the current culture, or null when the path is
        /// null or invalid. For a file that does not exist, File.GetCreationTime returns a fixed
        /// default time instead of throwing.
        /// </summary>
        public string GetFileCreationDate(string strFilePath)
        {
            string fileCreationDate = null;
            try
            {
                fileCreationDate = File.GetCreationTime(strFilePath).ToString();
            }
            catch (FileNotFoundException ex)
            {
                LastErrMsg = ex.Message;
            }
            catch (Exception ex)
            {
                LastErrMsg = ex.Message;
            }
            return fileCreationDate;
        }

        /// <summary>
        /// Reads detail column 9 of the file through the Windows Shell folder view. There is no try
        /// here, so Shell errors reach the caller.
        /// </summary>
        public string GetAuthorName(string strFilePath)
        {
            ShellClass shell = new ShellClass();
            Folder folder = shell.NameSpace(Path.GetDirectoryName(strFilePath));
            FolderItem folderItem = folder.ParseName(Path.GetFileName(strFilePath));
            string strAuthor = folder.GetDetailsOf(folderItem, 9);
            shell = null;
            return strAuthor;

        }

        /// <summary>
        /// Behaves like GetFileCreationDate but reads the last write time.
        /// </summary>
        public string GetFileLastModifiedDate(string strFilePath)
        {
            string fileLastModifiedDate = null;
            try
            {
                fileLastModifiedDate = File.GetLastWriteTime(strFilePath).ToString();
            }
            catch (FileNotFoundException ex)
            {
                LastErrMsg = ex.Message;
            }
            catch (Exception ex)
            {
                LastErrMsg = ex.Message;
            }
            return fileLastModifiedDate;
        }

        #endregion
        #region << helping functions>>

        private string GetTableType(string strTableName)
        {
            string strTableType = null;
            try
            {

                // The table name goes into the expression unquoted; null is returned on failure.
                strTableType = MapInfoCom.Eval("TableInfo(" + strTableName + ", " + TAB_INFO_TYPE + ")");
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return strTableType;
        }

        /// <summary>
        /// Returns 0 for an empty result or failure and, unlike its neighbours, leaves LastErrMsg
        /// untouched, so zero rows and an error look the same.
        /// </summary>
        public int TableInfoRowsCount(short table)
        {
            int tableRowsCount = 0;
            try
            {
                string strTableRowsCount = MapInfoCom.Eval("TableInfo(" + table.ToString() + "," + TAB_INFO_NROWS + ")");
                if (!string.IsNullOrEmpty(strTableRowsCount))
                {
                    tableRowsCount = Convert.ToInt32(strTableRowsCount);
                }
            }
            catch (Exception)
            {
                tableRowsCount = 0;
            }
            return tableRowsCount;
        }

        /// <summary>
        /// Returns 0 for an empty result or failure; failures record LastErrMsg.
        /// </summary>
        public int TableInfoColumnsCount(short nTableNumber)
        {
            int nRetValue = 0;
            try
            {
                string strColCount = MapInfoCom.Eval("TableInfo(" + nTableNumber + "," + TAB_INFO_NCOLS + ")");
                if (!string.IsNullOrEmpty(strColCount))
                {
                    nRetValue = Convert.ToInt32(strColCount);
                }
            }
            catch (Exception ex)
            {
                LastErrMsg = (ex.InnerException ?? ex).Message;
            }
            return nRetValue;
        }

        /// <summary>
        /// Checks exists of corresponding .map/.id/.dat/.ind file
        /// </summary>
        public bool IsTabDataSetComplete(string strFileName)
        {
            try
            {
                // Each step replaces only the last extension, so "C:\data\roads.tab" becomes
                // roads.map, then roads.id, roads.dat and roads.ind in the same folder. A name
                // without a dot makes LastIndexOf return -1, Remove throws, and the general catch
                // returns false.
                strFileName = strFileName.Remove(strFileName.LastIndexOf('.')) + ".map";
                FileInfo objMapFile = new FileInfo(strFileName);

                strFileName = strFileName.Remove(strFileName.LastIndexOf('.')) + ".id";
                FileInfo objIdFile = new FileInfo(strFileName);

                strFileName = strFileName.Remove(strFileName.LastIndexOf('.')) + ".dat";
                FileInfo objDatFile = new FileInfo(strFileName);

                strFileName = strFileName.Remove(strFileName.LastIndexOf('.')) + ".ind";
                FileInfo objIndFile = new FileInfo(strFileName);

                // All four companion files must exist. FileInfo.Exists returns false rather than
                // throwing for a missing file, so a missing file is reported here.
                if (!(objMapFile.Exists && objIdFile.Exists && objDatFile.Exists && objIndFile.Exists))
                {
                    LastErrMsg = "corresponding .map/.id/.dat/.ind file missing";
                    return false;
                }

                objIndFile = null;
                objMapFile = null;
                objIdFile = null;
                objDatFile = null;
            }
            catch (FileNotFoundException)
            {
                LastErrMsg = "corresponding .map/.id/.dat/.ind file missing";
                return false;
            }
            catch (Exception)
            {
                LastErrMsg = "unknown error while opening corresponding .map/.id/.dat/.ind file missing";
                return false;
            }
            return true;
        }
        #endregion

        #region functions to find SMB or UNC path in networked location
        /// <summary>
        ///Finds the Universal Naming Convention for a given local path
        /// </summary>
        /// <param name="local">Local path as a string</param>
        /// <returns>The UNC path for the filepath provided or a blank string if no share can be found</returns>
        public static string GetUNCPath(string local)
        {
            string uncPath = "";
            // Null and empty input both throw ArgumentNullException.
            if (local == null || local == "")
            {
                throw new ArgumentNullException("local");
            }
            String path = local;
            // WQL string literals need backslashes doubled and single quotes escaped, so "C:\data"
            // is queried as path ='C:\\data'.
            ManagementObjectSearcher mos = new ManagementObjectSearcher(
                    "SELECT Name FROM Win32_share WHERE path ='" + path.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
            ManagementObjectCollection moc = mos.Get();
            // Only a single exact match is used; no match or several matches fall through to
            // trying the parent folder.
            if (moc.Count == 1)
            {
                foreach (ManagementObject mo in mos.Get())
                {
                    uncPath = mo["Name"] as string;
                    // The result is \\computer\share for this machine, the share root only; the
                    // folder tail below the share is kept in TruncatedPath.
                    uncPath = "\\\\" + System.Windows.Forms.SystemInformation.ComputerName + "\\" + uncPath;
                    return uncPath;
                }


            }
            else
            {
                //Try recursion and see if you get match for base folder
                path = GetParentFolderPath(path);
                // Walks up one folder per call: "C:\data\maps" gives "C:\data", then "C:", and
                // TruncatedPath becomes "\data\maps". A parent of two characters or fewer, such as
                // "C:", stops the recursion.
                if (path.Length > 2)
                {
                    //We are not at the top of the tree
                    //needed othrewise infinite loop for C;
                    uncPath = GetUNCPath(path);
                    return uncPath;
                }
                else
                {

                    // Here ':' is replaced by ':\\', so "C:" is queried as the escaped form of
                    // "C:\".
                    ManagementObjectSearcher mos2 = new ManagementObjectSearcher(
                    "SELECT Name FROM Win32_share WHERE path ='" + path.Replace(":", ":\\\\").Replace("'", "\\'") + "'");
                    ManagementObjectCollection moc2 = mos2.Get();
                    if (moc2.Count == 1)
                    {
                        foreach (ManagementObject mo2 in mos2.Get())
                        {
                            uncPath = mo2["Name"] as string;
                            uncPath = "\\\\" + System.Windows.Forms.SystemInformation.ComputerName + "\\" + uncPath;
                            return uncPath;
                        }


                    }
                }
            }



            // Empty when neither the path, nor any parent, nor the drive root matched exactly one
            // share.
            return uncPath;
        }
        /// <summary>
        /// Returns the text before the last backslash and puts the removed part, backslash
        /// included, in front of the static _truncatedPath.
        /// </summary>
        private static string GetParentFolderPath(string strPath)
        {
            string stripLastchar = strPath;
            stripLastchar.TrimEnd(new Char[] { '\\' });
            string pathWithoutRootName = "";

            // For "C:\data\maps" the index is 7, "\maps" is prepended and "C:\data" is returned. A
            // backslash at index 0 or none at all returns an empty string and leaves
            // _truncatedPath unchanged.
            int index = strPath.LastIndexOf("\\");
            if (index > 0)
            {
                _truncatedPath = strPath.Substring(index, strPath.Length - (index)) + _truncatedPath;
                pathWithoutRootName = strPath.Substring(0, index);
                string stripLastTrailingChar = pathWithoutRootName;
                stripLastTrailingChar.TrimEnd(new Char[] { '\\' });
            }

            return pathWithoutRootName;
        }


        #endregion
    }
}
