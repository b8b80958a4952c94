using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MapInfoSingleton
{
    public static class MapInfoCom
    {

        /// <summary>
        /// Evaluates a MapBasic expression which returns a string value.
        /// </summary> 
        /// <param name="command">A MapBasic expression to be evaluated.</param> 
        /// <returns>Result of the evaluated expression.</returns> 
        public static string Eval(string command)
        {
            string strRetValue = null;
            object[] oParam = { command };
            try
            {
                
                // Both the instance and the type must exist; reading RunningMapInfoInstance first
                // may start the application, which also sets the type.
                if ((MIProSingleton.RunningMapInfoInstance != null) && (MIProSingleton.RunTimeMapInfoTypeObject != null))
                {
                    // InvokeMember goes through late binding, so a wrong member name or arguments
                    // only fail at run time. A non-string result turns into null.
                    strRetValue = MIProSingleton.RunTimeMapInfoTypeObject.InvokeMember("Eval",
                            BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                                            | BindingFlags.InvokeMethod, null, MIProSingleton.RunningMapInfoInstance, oParam) as string;
                }
            }
            catch (COMException ex)
            {
                strRetValue = null;
                throw ex;
            }
            catch (Exception ex)
            {
                strRetValue = null;
                throw ex;
            }
            finally
            {
                oParam = null;
            }
            // Returns null when no instance could be made, so callers cannot tell that from an
            // empty result.
            return strRetValue;
        }


        /// <summary>
        /// Performs a MapBasic statement. 
        /// </summary>
        /// <param name="command">A MapBasic statement to be performed.</param>
        /// <returns>False if an error occured; True if the statement was performed successfully.</returns>
        public static bool Do(string command)
        {
            bool bSuccessFlag = false;
            object[] oParam = { command };
            try
            {
                
                if ((MIProSingleton.RunningMapInfoInstance != null) && (MIProSingleton.RunTimeMapInfoTypeObject != null))
                {
                    MIProSingleton.RunTimeMapInfoTypeObject.InvokeMember("Do",
                            BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                                            | BindingFlags.InvokeMethod, null, MIProSingleton.RunningMapInfoInstance, oParam);
                    bSuccessFlag = true;
                }
            }
            catch (COMException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oParam = null;
            }
            return bSuccessFlag;
        }
    }
}
