/*
 * Declares native RSA calls. CPlusPlus.dll supplies key generation, the RSADesignCertificate
 * export and a mode-driven crypto service; RsaConverterDllmfc.dll converts between
 * modulus-and-exponent and P, Q, DP, DQ key forms; RsaDll.dll offers RSAEncrypt. Text goes in and
 * out through StringBuilder buffers, so each output buffer needs its capacity set before the call.
 * Error codes come back through ref Int32 parameters.
 */
using System.Runtime.InteropServices;
using System;
using System.Text;
namespace RalraTec
{
    public class scRsa
    {
        [DllImport("RsaConverterDllmfc.dll")]
        public static extern Int32 fnConvert2CRT(StringBuilder cModulus, StringBuilder cPubExponent, StringBuilder cPriExponent, StringBuilder refP, StringBuilder refQ, StringBuilder refDP, StringBuilder refDQ, StringBuilder refU, ref Int32 iErrorCode, StringBuilder sErrDesc);
        [DllImport("RsaConverterDllmfc.dll")]
        public static extern Int32 fnConvert2SFM(StringBuilder refP, StringBuilder refQ, StringBuilder refDP, StringBuilder refDQ, StringBuilder cModulus, StringBuilder cPubExponent, StringBuilder cPriExponent, ref Int32 iErrorCode, StringBuilder sErrDesc);

        public static class RsaDllMethods
        {
            /// <summary>
            /// The key, exponent and message are passed as plain input strings, and the result
            /// comes back through Data, which is marshalled both ways.
            /// </summary>
            [DllImport("RsaDll.dll")]
            public static extern Int32 RSAEncrypt(string RSAKey, string Exp, string msg, [In, Out, MarshalAs(UnmanagedType.Struct)] ref RecoveredData Data);
            /// <summary>
            /// Marshalled as a struct holding an inline fixed string of 1024 characters, terminator
            /// included, so longer native text is cut off.
            /// </summary>
            public struct RecoveredData
            {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
                public string Data;
            }
        }

        /// <summary>
        /// Each StringBuilder argument is a writable buffer and must be large enough for its key
        /// part. iRetCode is passed by reference and written back.
        /// </summary>
        [DllImport("CPlusPlus.dll", EntryPoint = "RsaKeyGen")]
        public static extern Int32 CPlusPlusRsaKeyGen(Int32 iSizeBits, StringBuilder cModule, StringBuilder cPubExpo, StringBuilder cPriExpo, StringBuilder cP, StringBuilder cQ, StringBuilder cDP, StringBuilder cDQ, StringBuilder cQP, ref Int32 iRetCode, StringBuilder cErrDesc);
        [DllImport("CPlusPlus.dll", EntryPoint = "RSADesignCertificate")]
        public static extern Int32 CPlusPlusRSADesignCertificate(StringBuilder cModule, StringBuilder cExpo, StringBuilder cCertificate, StringBuilder dcrypData);
        [DllImport("CPlusPlus.dll", EntryPoint = "RsaCryptoService")]
        public static extern Int32 CPlusPlusRsaCryptoService(Int32 iMode, StringBuilder cModule, StringBuilder cPubExpo, StringBuilder cPriExpo, StringBuilder cP, StringBuilder cQ, StringBuilder cInput,StringBuilder cOutput, ref Int32 iRetCode, StringBuilder cErrDesc);

        public const int MODE_RSA_SIGN = 1;
        public const int MODE_RSA_DESIGN = 2;
        public const int MODE_RSA_ENCRYPT = 11;
        public const int MODE_RSA_DECRYPT = 12;
    }
}
