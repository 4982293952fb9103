/*
 * Declares native entry points: user32's SetParent and CPlusPlus.dll routines for writing and
 * reading binary data to and from a named file, with the DLL file names held as constants. The
 * class has no state and an empty constructor; callers use the static extern methods directly.
 */
namespace RalraTec
{
    using System;
    using Newtonsoft.Json;
    using System.Text;
    using System.Runtime.InteropServices;
    internal class scDll
    {
        public scDll()
        {
        }

        #region 常量
        /*公共DLL文件*/
        public const String DLL_C_PLUS_PLUS = "CPlusPlus.dll";
        public const String RsaDllPath = "RsaDll.dll";
        public const String RsaConvertDllPath = "RsaConverterDllmfc.dll";
        #endregion


        #region DLLImport
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr child, IntPtr newParent);
        
        [DllImport("CPlusPlus.dll", EntryPoint = "WriteBinary")]
        public static extern Int32 CPlusPlusWriteBinary(StringBuilder cData2Write, Int32 iDataLen, StringBuilder cFileName);

        [DllImport("CPlusPlus.dll", EntryPoint = "WriteBinarySpecial")]
        public static extern Int32 CPlusPlusWriteBinarySpecial(StringBuilder cData2Write, Int32 iDataLen, StringBuilder cFileName, StringBuilder _Mode);

        /// <summary>
        /// A second CPlusPlusWriteBinarySpecial overload bound to a different export,
        /// WriteBinarySpecialDesc, and told apart from the first only by its extra cDesc argument.
        /// </summary>
        [DllImport("CPlusPlus.dll", EntryPoint = "WriteBinarySpecialDesc")]
        public static extern Int32 CPlusPlusWriteBinarySpecial(StringBuilder cData2Write, Int32 iDataLen, StringBuilder cFileName, StringBuilder _Mode, StringBuilder cDesc);

        /// <summary>
        /// cDataFromRead must have enough capacity before the call, since the marshalled buffer is
        /// sized from it. iDataLen is passed by reference and can be written back.
        /// </summary>
        [DllImport("CPlusPlus.dll", EntryPoint = "ReadBinary")]
        public static extern Int32 CPlusPlusReadBinary(StringBuilder cDataFromRead, ref Int32 iDataLen, StringBuilder cFileName);

        [DllImport("CPlusPlus.dll", EntryPoint = "ReadBinarySpecial")]
        public static extern Int32 CPlusPlusReadBinarySpecial(StringBuilder cDataFromRead, ref Int32 iDataLen, Int32 index, StringBuilder cFileName);

        #endregion

    }
}
