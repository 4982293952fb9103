/*
 * Reads a motherboard identifier through the native getmbuuid export of mbuuid.dll, which is
 * marshalled back as an ANSI string. The identifier is logged, stripped of hyphens and checked.
 * GetMotherBoardId throws instead of returning an unusable value, so callers get either a
 * non-empty id or an exception.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using RalraTec;

namespace EdefterUpdaterShared.Helper
{
    public class AppHelper
    {
        [DllImport("mbuuid.dll", EntryPoint = "getmbuuid", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string GetMBId();

        /// <summary>
        /// Gets Motherboard Id
        /// </summary>
        public static string GetMotherBoardId()
        {
            pLogger.INFO("Getting  MotherBoard Started");

            // The null-conditional keeps a null native result as null, and the check below rejects
            // it. Otherwise hyphens are removed, e.g. "AB-12" becomes "AB12".
            string motherBoardId = GetMBId()?.Replace("-", "");

            pLogger.INFO($"MotherBoard is equal to: {motherBoardId}");

            // Besides null or empty, any id that contains 24 consecutive zeros anywhere is
            // refused.
            if (string.IsNullOrEmpty(motherBoardId) || motherBoardId.Contains("000000000000000000000000"))
            {
                throw new Exception("problem when taking MotherBoardId");
            }

            return motherBoardId;
        }
    }
}
