// Stand-in for the Windows Shell's automation objects (Shell32): only the members that
// MDOperations.GetAuthorName calls. A file's Author (column 9) is the account that owns the file.
using System.Diagnostics;
using System.IO;

namespace Shell32
{
    /// <summary>
    /// The Shell's root object.
    /// </summary>
    public class ShellClass
    {
        /// <summary>
        /// Returns the folder, or null when it does not exist.
        /// </summary>
        public Folder NameSpace(object vDir)
        {
            string strDir = vDir as string;
            return Directory.Exists(strDir) ? new Folder(strDir) : null;
        }
    }

    /// <summary>
    /// A folder of the file system.
    /// </summary>
    public class Folder
    {
        private readonly string m_strPath;

        internal Folder(string strPath)
        {
            m_strPath = strPath;
        }

        /// <summary>
        /// Returns the item of that name in this folder, or null when there is none.
        /// </summary>
        public FolderItem ParseName(string bName)
        {
            string strPath = Path.Combine(m_strPath, bName);
            return File.Exists(strPath) || Directory.Exists(strPath) ? new FolderItem(strPath) : null;
        }

        /// <summary>
        /// Returns one detail column of an item: 9 is its Author, the account that owns it.
        /// </summary>
        public string GetDetailsOf(object vItem, int iColumn)
        {
            if (iColumn != 9)
                return "";
            ProcessStartInfo objStartInfo = new ProcessStartInfo("stat", "-c %U \"" + ((FolderItem)vItem).Path + "\"");
            objStartInfo.UseShellExecute = false;
            objStartInfo.RedirectStandardOutput = true;
            using (Process objProcess = Process.Start(objStartInfo))
            {
                string strOwner = objProcess.StandardOutput.ReadToEnd().Trim();
                objProcess.WaitForExit();
                return strOwner;
            }
        }
    }

    /// <summary>
    /// A file or folder in a Folder.
    /// </summary>
    public class FolderItem
    {
        internal FolderItem(string strPath)
        {
            Path = strPath;
        }

        /// <summary>
        /// The item's full path.
        /// </summary>
        public string Path { get; private set; }
    }
}
