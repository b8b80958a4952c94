/*
 * Checks the MDOperations jobs that read only the file system and the registry. One test writes
 * empty files of a TAB dataset under TestSetup.DataDir, sets their owner and modification time,
 * and checks the author, the dates and the dataset check. Another adds share values to the
 * LanmanServer Shares key and removes them in a finally block. A last test checks the assembly
 * version.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LANVARIO.Ogc.Csw.Client.Metadata;
using Microsoft.Win32;
using Xunit;

namespace LANVARIO.Tests
{
    /// <summary>
    /// The jobs of MDOperations that need no MapInfo: file facts, the dataset check, UNC paths, and
    /// the assembly's version.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void FileFacts_AndTheDatasetCheck()
        {
            string strTab = Path.Combine(TestSetup.DataDir, "facts", "roads.tab");
            Directory.CreateDirectory(Path.GetDirectoryName(strTab));
            // IsTabDataSetComplete is true while all five extensions exist, and deleting .ind
            // below makes it false.
            foreach (string strExt in new[] { ".tab", ".map", ".id", ".dat", ".ind" })
                File.WriteAllText(Path.ChangeExtension(strTab, strExt), "");
            // Setting the owner to a known account gives GetAuthorName a fixed answer, so the test
            // needs the right to run chown.
            TestSetup.Run("chown", "nobody \"" + strTab + "\"");
            DateTime dtModified = new DateTime(2020, 5, 17, 8, 30, 0);
            File.SetLastWriteTime(strTab, dtModified);
            MDOperations mdOperations = new MDOperations();
            Assert.Equal("nobody", mdOperations.GetAuthorName(strTab));
            // The answer must equal DateTime.ToString in the current culture, not just name the
            // same instant.
            Assert.Equal(dtModified.ToString(), mdOperations.GetFileLastModifiedDate(strTab));
            // The creation time is not set by the test, so only a plausible year is checked.
            Assert.True(DateTime.Parse(mdOperations.GetFileCreationDate(strTab)).Year > 2000);
            Assert.True(mdOperations.IsTabDataSetComplete(strTab));
            File.Delete(Path.ChangeExtension(strTab, ".ind"));
            Assert.False(mdOperations.IsTabDataSetComplete(strTab));
            Assert.Equal("corresponding .map/.id/.dat/.ind file missing", MDOperations.LastErrMsg);
        }

        [Fact]
        public void GetUNCPath_WalksUpToTheSharedFolder()
        {
            const string strShares = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\LanmanServer\Shares";
            string strHost = @"\\" + SystemInformation.ComputerName;
            Registry.SetValue(strShares, "GIS", new[] { @"Path=C:\GIS", "Type=0" }, RegistryValueKind.MultiString);
            try
            {
                MDOperations.TruncatedPath = "";
                // The match ignores case: c:\gis\roads\roads.tab walks up to the share at C:\GIS,
                // and the part left over goes to TruncatedPath.
                Assert.Equal(strHost + @"\GIS", MDOperations.GetUNCPath(@"c:\gis\roads\roads.tab"));
                Assert.Equal(@"\roads\roads.tab", MDOperations.TruncatedPath);
                Assert.Equal("", MDOperations.GetUNCPath(@"D:\data\roads.tab"));
                // A share on the root C:\ catches a path with no deeper share, so
                // C:\data\roads.tab resolves to the Root share.
                Registry.SetValue(strShares, "Root", new[] { @"Path=C:\" }, RegistryValueKind.MultiString);
                Assert.Equal(strHost + @"\Root", MDOperations.GetUNCPath(@"C:\data\roads.tab"));
            }
            finally
            {
                // Substring(19) drops "HKEY_LOCAL_MACHINE\", which is 18 letters plus the
                // backslash, because Registry.LocalMachine already names that hive.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(strShares.Substring(19), true))
                {
                    regKey.DeleteValue("GIS", false);
                    regKey.DeleteValue("Root", false);
                }
            }
            Assert.Throws<ArgumentNullException>(() => MDOperations.GetUNCPath(null));
            Assert.Throws<ArgumentNullException>(() => MDOperations.GetUNCPath(""));
        }

        [Fact]
        public void LanvarioVersion_IsJoinedFromAssemblyVersionInfo()
        {
            Assert.Equal(new Version(4, 5, 0, 1), typeof(MDOperations).Assembly.GetName().Version);
        }
    }
}
