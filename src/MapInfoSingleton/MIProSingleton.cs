using System;
using System.Runtime.InteropServices;

namespace MapInfoSingleton
{
    /// <summary>
    /// Holds one process-wide COM instance that is created on first use. No locking is done, so two
    /// threads starting it at once can create two instances.
    /// </summary>
    public static class MIProSingleton
    {

        private static object m_MapInfoInstance;
        private static Type m_RuntimeMapInfoType;

        /// <summary>
        /// Returns the type object object passed while opening an instance.
        /// </summary>
        public static Type RunTimeMapInfoTypeObject
        {
            get { return m_RuntimeMapInfoType; }
        }

        /// <summary>
        /// Returns MapInfo instance.
        /// </summary>
        public static object RunningMapInfoInstance
        {
            get
            {
                // The first read starts the application through COM; a failure there reaches the
                // caller as an exception.
                if (m_MapInfoInstance == null)
                    CreateRunningInstance();
                return m_MapInfoInstance;
            }
        }

        /// <summary>
        /// Creates a MapInfo instance
        /// </summary>
        private static object CreateRunningInstance()
        {
            string miProgId = "MapInfo.Application";
            // Returns null when the ProgID is not registered. The instance then stays null, and
            // every read tries again.
            m_RuntimeMapInfoType = Type.GetTypeFromProgID(miProgId);
            if (m_RuntimeMapInfoType != null)
            {
                m_MapInfoInstance = Activator.CreateInstance(m_RuntimeMapInfoType);
            }
            return m_MapInfoInstance;
        }

        /// <summary>
        /// Checks wether current MapInfo instance is alive or not.
        /// If not, releases it.
        /// </summary>
        public static bool CloseRunningInstance()
        {
            if (m_MapInfoInstance != null)
            {
                // FinalReleaseComObject drops every runtime-callable-wrapper reference at once.
                // The static fields are cleared only when the count reaches zero.
                int nRefCountValue = Marshal.FinalReleaseComObject(m_MapInfoInstance);
                if (nRefCountValue == 0)
                {
                    m_MapInfoInstance = null;
                    m_RuntimeMapInfoType = null;
                    return true;
                }
            }
            return false;
        }

    }
}
