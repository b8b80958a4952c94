// Stand-in for WMI's Win32_Share query through System.Management: only the members that
// MDOperations.GetUNCPath calls. It answers from the share table in the registry, where Windows
// keeps it: HKLM\SYSTEM\CurrentControlSet\Services\LanmanServer\Shares, one multi-string value per
// share, whose Path= line is the shared folder.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace System.Management
{
    /// <summary>
    /// Runs "SELECT Name FROM Win32_share WHERE path ='...'".
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly string m_strQuery;

        public ManagementObjectSearcher(string queryString)
        {
            m_strQuery = queryString;
        }

        /// <summary>
        /// Returns the shares whose folder is the queried path, compared without regard to case.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(m_strQuery, @"^SELECT Name FROM Win32_share WHERE path\s*=\s*'((?:[^'\\]|\\.)*)'$",
                RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new NotSupportedException("Unsupported query: " + m_strQuery);
            string strPathLine = "Path=" + Regex.Replace(match.Groups[1].Value, @"\\(.)", "$1");
            List<ManagementObject> lstShares = new List<ManagementObject>();
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\LanmanServer\Shares"))
            {
                foreach (string strName in regKey == null ? new string[0] : regKey.GetValueNames())
                {
                    string[] astrLines = regKey.GetValue(strName) as string[];
                    if (astrLines != null && Array.Exists(astrLines, s => string.Equals(s, strPathLine, StringComparison.OrdinalIgnoreCase)))
                        lstShares.Add(new ManagementObject(strName));
                }
            }
            return new ManagementObjectCollection(lstShares);
        }
    }

    /// <summary>
    /// The objects a query returned.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_lstObjects;

        internal ManagementObjectCollection(List<ManagementObject> lstObjects)
        {
            m_lstObjects = lstObjects;
        }

        public int Count
        {
            get { return m_lstObjects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_lstObjects.GetEnumerator();
        }
    }

    /// <summary>
    /// One share, with its Name property.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> m_dictProperties = new Dictionary<string, object>();

        internal ManagementObject(string strName)
        {
            m_dictProperties["Name"] = strName;
        }

        public object this[string propertyName]
        {
            get { return m_dictProperties[propertyName]; }
        }
    }
}
