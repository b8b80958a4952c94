// Stand-in for Windows COM activation by ProgID and its release, which Mono lacks. It patches
// Type.GetTypeFromProgID(string) and Marshal.FinalReleaseComObject in the running process so that a
// local server registered under HKEY_CLASSES_ROOT, a .NET executable here, is loaded in process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using HarmonyLib;
using Microsoft.Win32;

namespace WindowsStubs
{
    /// <summary>
    /// Switches on COM activation of registered local servers for the running process.
    /// </summary>
    public static class ComActivation
    {
        #region --Class Members--
        private static Harmony m_harmony;
        private static readonly List<Type> m_lstActivatedTypes = new List<Type>();
        #endregion

        /// <summary>
        /// Patches the framework's activation and release methods. The host calls it once, before
        /// anything asks for a ProgID, and not from the method that then asks.
        /// </summary>
        public static void Enable()
        {
            if (m_harmony != null)
                return;
            m_harmony = new Harmony("WindowsStubs.ComActivation");
            m_harmony.Patch(typeof(Type).GetMethod("GetTypeFromProgID", new[] { typeof(string) }),
                new HarmonyMethod(typeof(ComActivation), "GetTypeFromProgIDPrefix"));
            m_harmony.Patch(typeof(Marshal).GetMethod("FinalReleaseComObject"),
                new HarmonyMethod(typeof(ComActivation), "FinalReleaseComObjectPrefix"));
        }

        /// <summary>
        /// Reads HKEY_CLASSES_ROOT\ProgID\CLSID, then CLSID\{clsid}\LocalServer32, loads that server
        /// and returns its class with that Guid; null when the ProgID is not registered.
        /// </summary>
        private static bool GetTypeFromProgIDPrefix(string __0, ref Type __result)
        {
            __result = null;
            string strClsid = Registry.GetValue(@"HKEY_CLASSES_ROOT\" + __0 + @"\CLSID", "", null) as string;
            string strServer = strClsid == null ? null
                : Registry.GetValue(@"HKEY_CLASSES_ROOT\CLSID\" + strClsid + @"\LocalServer32", "", null) as string;
            if (strServer != null)
            {
                Guid clsid = new Guid(strClsid);
                __result = Assembly.LoadFrom(strServer.Trim('"')).GetTypes()
                    .FirstOrDefault(t => t.IsDefined(typeof(GuidAttribute), false) && t.GUID == clsid);
                if (__result != null && !m_lstActivatedTypes.Contains(__result))
                    m_lstActivatedTypes.Add(__result);
            }
            return false;
        }

        /// <summary>
        /// An object of an activated class has no wrapper to release: its count is 0 at once.
        /// </summary>
        private static bool FinalReleaseComObjectPrefix(object __0, ref int __result)
        {
            if (__0 == null || !m_lstActivatedTypes.Contains(__0.GetType()))
                return true;
            __result = 0;
            return false;
        }
    }
}
