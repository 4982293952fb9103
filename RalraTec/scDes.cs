/*
 * DES and triple-DES helpers working on hex strings, one 8-byte block being 16 hex characters
 * converted through pConvertor. The DES method handles a single block and is the basis for the
 * rest. TripleDES chains it encrypt-decrypt-encrypt per block, and the MAC methods XOR each block
 * into a running value before encrypting it. GeneratePVV and GenerateCVV run a two-key triple DES
 * and then turn the hex result into decimal digits. The *_CPlusPlus methods hand the same work to
 * the native CPlusPlusDES123 export.
 */
namespace RalraTec
{
    using System;
    using System.Text;
    using System.Security.Cryptography;
    using System.IO;
    using System.Runtime.InteropServices;
    public class scDes
    {
        #region constant

        //8 bytes binary data, equal/correspondence to 16bytes hexadecimal data 
        public const string ZERO_BUFFER_8_BYTES = "0000000000000000";
        public const int DES_KEY_LENGTH_SINGLE = 8;//8 bytes binary data
        /// <summary>
        /// Despite the name, this value is used throughout as the hex length of one 8-byte block or
        /// one single-length DES key.
        /// </summary>
        public const int DES_KEY_LENGTH_DOUBLE = 16;//16 bytes binary data
        public const int DES_KEY_LENGTH_TRIPLE = 24;//24 bytes binary data

        #endregion

        #region as c++ mode

        #region DLLImport

        /// <summary>
        /// The callers treat iRet 100 as success and read the result text from cOutput, with
        /// iOutputLen as its byte count.
        /// </summary>
        [DllImport("CPlusPlus.dll", EntryPoint = "DES123")]
        public static extern Int32 CPlusPlusDES123(StringBuilder cInput, StringBuilder cKey, StringBuilder cIV, Int32 iDes123, Int32 iCryptMode, Int32 iCipherMode, StringBuilder cOutput, ref Int32 iOutputLen, ref Int32 iRet);

        #endregion

        #endregion     

        #region public method
        /// <summary>
        /// method : calculate PVV value
        /// </summary>
        /// <param name="sData">12 chars PAN + 4 chars PVKI</param>
        /// <param name="sKeyA">(EKA)PVK-PaN(2) hexadecimal data</param>
        /// <param name="sKeyB">PVK-PaN! hexadecimal data</param>
        /// <returns>the string of PVV</returns>
        public string GeneratePVV(string sData, string sKeyA, string sKeyB)
        {
            // Key A, then key B decrypting, then key A again amounts to a two-key triple DES of
            // one 16-char block.
            string sTmpData = "", sPVV = "", sFormatData = "", sEncData = "", sTemp1 = "", sTemp2 = "", sTemp = "";
            scDes oDes = new scDes();

            ///To create an encrypted value in Hexadecimal, “C”, , using key A
            sEncData = oDes.DES(sData, sKeyA, scDes.EncryptionType.ENCRYPTION);
            ///Pass “C” through a HSM in Decrypt mode using Key B to create an output “N”
            sTemp1 = oDes.DES(sEncData, sKeyB, scDes.EncryptionType.DECRYPTION);
            ///To create an encrypted value in Hexadecimal, “X2, , using key A
            sTemp = oDes.DES(sTemp1, sKeyA, scDes.EncryptionType.ENCRYPTION);

            // Digits are gathered in order, and uppercase A to F are gathered separately as 0 to
            // 5; any other character, lowercase included, counts with the digits. E.g.
            // "ABCDEFA1BCDEFABC" has only the digit "1", the letters give "012345012345012", and
            // the PVV is "1012".
            for (int i = 0; i < sTemp.Length; i++)
            {
                sTmpData = sTemp.Substring(i, 1);


                if (sTmpData == "A" || sTmpData == "B" || sTmpData == "C" || sTmpData == "D" || sTmpData == "E" || sTmpData == "F")
                    sTemp2 += (sTmpData[0] - 'A').ToString();
                else
                    sFormatData += sTmpData;
            }
            ///Take the first 4 decimal digits of X2 as the PVV. If there are less than 4 decimal digits in X2, then decimalise its letters A-F (A=0 ... F=5) in order and take them up to the required number of digits.
            sPVV = (sFormatData + sTemp2).Substring(0, 4);

            return sPVV;
        }
        /// <summary>
        /// method : calculate CVV value
        /// </summary>
        /// <param name="sData">18 chars PAN + sAppServiceCode + sWorkingExpirationDate</param>
        /// <param name="sKeyA">integrity-key4 hexadecimal data</param>
        /// <param name="sKeyB">KT-MD hexadecimal data</param>
        /// <returns>the string of CVV</returns>
        public string GenerateCVV(string sData, string sKeyA, string sKeyB)
        {
            // sData is padded with '0' to 32 chars, but longer input is not cut and only its first
            // 32 chars are used. The two halves are CBC-chained under key A, then the result goes
            // through decrypt under B and encrypt under A.
            string sTmpData = "", sCVV = "", sFormatData = "", sData1 = "", sData2 = "", sTempEnData = "", sTemp1 = "", sTemp2 = "", sTemp = "", sTemp3 = "";
            scDes oDes = new scDes();

            //32 chars for indata
            sData = sData.PadRight(32, '0');

            //get sMacInput1 and sMacInput2
            sData1 = sData.Substring(0, DES_KEY_LENGTH_DOUBLE);
            sData2 = sData.Substring(DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE);
            //sMacInput1 DES using sKeyA to sTempEnData
            sTempEnData = oDes.DES(sData1, sKeyA, scDes.EncryptionType.ENCRYPTION);
            //do sTempEnData xor with sData2 to sTemp
            oDes.GetXOR(sTempEnData, sData2, 8, ref sTemp);
            //sTemp DES using sKeyA to sTemp1
            sTemp1 = oDes.DES(sTemp, sKeyA, scDes.EncryptionType.ENCRYPTION);
            //sTemp1 DES decryption using sKeyB to sTemp2
            sTemp2 = oDes.DES(sTemp1, sKeyB, scDes.EncryptionType.DECRYPTION);
            //sTemp2 DES using sKeyA to sTemp3
            sTemp3 = oDes.DES(sTemp2, sKeyA, scDes.EncryptionType.ENCRYPTION);

            //sTemp is reused to collect the decimalised letters of sTemp3
            sTemp = "";
            // Same decimalisation as GeneratePVV. E.g. "ABCDEFABCDEF1ABC" gives "1" followed by
            // "012345012345012", so the CVV is "101".
            for (int i = 0; i < sTemp3.Length; i++)
            {
                sTmpData = sTemp3.Substring(i, 1);

                if (sTmpData == "A" || sTmpData == "B" || sTmpData == "C" || sTmpData == "D" || sTmpData == "E" || sTmpData == "F")
                    sTemp += (sTmpData[0] - 'A').ToString();
                else
                    sFormatData += sTmpData;
            }
            sCVV = (sFormatData + sTemp).Substring(0, 3);

            return sCVV;
        }
        
        /// <summary>
        /// calculate macer by data and iMacKey using different method
        /// </summary>
        /// <param name="Data">input data buffer</param>
        /// <param name="IMacKey">mac key</param>
        /// <returns>mac data encrypted by iMacKey</returns>
        public string GenerateMacECB(string Data, string IMacKey)
        {
            // Data is not padded. Every block but the last is chained with single DES under the
            // first 16 key chars; the last is XORed in and encrypted with TripleDES using the
            // whole key. With 40 chars the loop takes chars 0 to 15, the final step chars 16 to
            // 31, and chars 32 to 39 are never read. Under 16 chars the final Substring throws.
            string sTempData = ZERO_BUFFER_8_BYTES, sOldData = sTempData, sNewData = "";
            int iCount;
            scDes oObjDes = new scDes();

            for (iCount = 0; iCount < Data.Length / DES_KEY_LENGTH_DOUBLE - 1; iCount++)
            {
                oObjDes.GetXOR(sOldData, Data.Substring(iCount * DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE), 8, ref sNewData);
                sOldData = oObjDes.DES(sNewData, IMacKey.Substring(0, DES_KEY_LENGTH_DOUBLE), scDes.EncryptionType.ENCRYPTION);
            }
            oObjDes.GetXOR(sOldData, Data.Substring(iCount * DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE), 8, ref sNewData);
            return oObjDes.TripleDES(sNewData, IMacKey, scDes.EncryptionType.ENCRYPTION, System.Security.Cryptography.CipherMode.ECB);
        }
        /// <summary>
        /// Starts from H0, which is all zero when "", and pads with '0' only when unaligned, e.g.
        /// 20 chars gains 12 zeros. Each block is XORed into the running value and triple-DES
        /// encrypted with the full key. An empty Data returns H0 unchanged.
        /// </summary>
        public string GenerateMacISO9797_M1(string Data, string IMacKey, string H0)
        {
            if (H0 == "")
                H0 = ZERO_BUFFER_8_BYTES;

            string sTempData;
            string sRetStr = H0;
            string sDataFeed = ZERO_BUFFER_8_BYTES;
            string sTempStr = "";
            int iCount = 0;

            if (Data.Length % DES_KEY_LENGTH_DOUBLE != 0)
                Data += sDataFeed.Substring(0, DES_KEY_LENGTH_DOUBLE - (Data.Length % DES_KEY_LENGTH_DOUBLE));

            for (iCount = 0; iCount < Data.Length / DES_KEY_LENGTH_DOUBLE; iCount++)
            {
                sTempData = Data.Substring(iCount * DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE);
                GetXOR(sRetStr, sTempData, 8, ref sTempStr);

                sRetStr = TripleDES(sTempStr, IMacKey, scDes.EncryptionType.ENCRYPTION, System.Security.Cryptography.CipherMode.ECB);
            }
            return sRetStr;
        }
        /// <summary>
        /// Same chain as GenerateMacISO9797_M1, but padding is "80" then zeros and is always added:
        /// 30 chars gains "80", and 32 chars gains a whole "8000000000000000" block.
        /// </summary>
        public string GenerateMacISO9797_M2(string Data, string IMacKey, string H0)
        {
            if (H0 == "")
                H0 = ZERO_BUFFER_8_BYTES;

            string sTempData;
            string sRetStr = H0;
            string sZeroCode = "8000000000000000";
            string sTempStr = "";

            Data += sZeroCode.Substring(0, DES_KEY_LENGTH_DOUBLE - (Data.Length % DES_KEY_LENGTH_DOUBLE));

            for (int iCount = 0; iCount < Data.Length / DES_KEY_LENGTH_DOUBLE; iCount++)
            {
                sTempData = Data.Substring(iCount * DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE);
                GetXOR(sRetStr, sTempData, 8, ref sTempStr);

                sRetStr = TripleDES(sTempStr, IMacKey, scDes.EncryptionType.ENCRYPTION, System.Security.Cryptography.CipherMode.ECB);
            }
            return sRetStr;
        }
        /// <summary>
        /// Zero padding as in GenerateMacISO9797_M1, but the chain uses single DES under the left
        /// 16 key chars. Only the final value is decrypted under chars 16 to 31 and encrypted again
        /// under the left half, so IMacKey needs at least 32 chars.
        /// </summary>
        public string GenerateMacISO9797_1_M1_ALG3(string Data, string IMacKey, string H0)
        {
            if (H0 == "")
                H0 = ZERO_BUFFER_8_BYTES;

            string sTempData;
            string sRetStr = H0, tmp = ZERO_BUFFER_8_BYTES;
            string sTempStr = "", r = "";

            if (Data.Length % DES_KEY_LENGTH_DOUBLE != 0)
                Data += tmp.Substring(0, DES_KEY_LENGTH_DOUBLE - (Data.Length % DES_KEY_LENGTH_DOUBLE));

            for (int i = 0; i < Data.Length / DES_KEY_LENGTH_DOUBLE; i++)
            {
                sTempData = Data.Substring(i * DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE);
                GetXOR(sRetStr, sTempData, 8, ref sTempStr);

                sRetStr = DES(sTempStr, IMacKey.Substring(0, DES_KEY_LENGTH_DOUBLE), scDes.EncryptionType.ENCRYPTION);
            }

            r = DES(sRetStr, IMacKey.Substring(DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE), scDes.EncryptionType.DECRYPTION);
            sRetStr = DES(r, IMacKey.Substring(0, DES_KEY_LENGTH_DOUBLE), scDes.EncryptionType.ENCRYPTION);

            return sRetStr;
        }
        /// <summary>
        /// Same as GenerateMacISO9797_1_M1_ALG3, with the always-added "80"-then-zeros padding of
        /// GenerateMacISO9797_M2.
        /// </summary>
        public string GenerateMacISO9797_1_M2_ALG3(string Data, string IMacKey, string H0)
        {
            if (H0 == "")
                H0 = ZERO_BUFFER_8_BYTES;

            string sTempData;
            string sRetStr = H0;
            string sZero = "8000000000000000";
            string sTempStr = "", r = "";

            Data += sZero.Substring(0, DES_KEY_LENGTH_DOUBLE - (Data.Length % DES_KEY_LENGTH_DOUBLE));

            for (int i = 0; i < Data.Length / DES_KEY_LENGTH_DOUBLE; i++)
            {
                sTempData = Data.Substring(i * DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE);
                GetXOR(sRetStr, sTempData, 8, ref sTempStr);

                sRetStr = DES(sTempStr, IMacKey.Substring(0, DES_KEY_LENGTH_DOUBLE), scDes.EncryptionType.ENCRYPTION);
            }

            r = DES(sRetStr, IMacKey.Substring(DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE), scDes.EncryptionType.DECRYPTION);
            sRetStr = DES(r, IMacKey.Substring(0, DES_KEY_LENGTH_DOUBLE), scDes.EncryptionType.ENCRYPTION);

            return sRetStr;
        }
        
        public string GenerateMacPKCS_M1(string Data, string IMacKey, string H0)
        {
            if (H0 == "")
                H0 = ZERO_BUFFER_8_BYTES;

            string sTempData;
            string sRetStr = H0;
            string sZeroCode = "";
            string sTempStr = "";
            int iCount = 0;
            int n = 0;

            // n is the number of bytes up to the next 8-byte boundary, 1 to 8. With n bytes to
            // fill, n copies of n are appended as two digits each: 10 chars (5 bytes) gives n 3
            // and "030303", and aligned input gains a full block of "08". The chain is the
            // triple-DES one of GenerateMacISO9797_M1.
            n = 8 - (Data.Length % DES_KEY_LENGTH_DOUBLE) / 2;

            for (iCount = 0; iCount < n; iCount++)
                sZeroCode += n.ToString().PadLeft(2, '0');

            Data += sZeroCode;

            for (iCount = 0; iCount < Data.Length / DES_KEY_LENGTH_DOUBLE; iCount++)
            {
                sTempData = Data.Substring(iCount * DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE);
                GetXOR(sRetStr, sTempData, 8, ref sTempStr);

                sRetStr = TripleDES(sTempStr, IMacKey, scDes.EncryptionType.ENCRYPTION, System.Security.Cryptography.CipherMode.ECB);
            }

            return sRetStr;
        }
        public string GenerateMacPKCS_M3(string Data, string IMacKey, string H0)
        {
            if (H0 == "")
                H0 = ZERO_BUFFER_8_BYTES;

            string sTempData;
            string sRetStr = H0;
            string sZeroCode = "";
            string sTempStr = "";
            int iCount = 0;
            int n = 0;

            // Same n as GenerateMacPKCS_M1, but the padding is n-1 zero bytes and then one byte
            // holding n, e.g. 10 chars gains "000003".
            n = 8 - (Data.Length % DES_KEY_LENGTH_DOUBLE) / 2;

            for (iCount = 0; iCount < n - 1; iCount++)
                sZeroCode += "00";

            sZeroCode += n.ToString().PadLeft(2, '0');
            Data += sZeroCode;

            for (iCount = 0; iCount < Data.Length / DES_KEY_LENGTH_DOUBLE; iCount++)
            {
                sTempData = Data.Substring(iCount * DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE);
                GetXOR(sRetStr, sTempData, 8, ref sTempStr);

                sRetStr = TripleDES(sTempStr, IMacKey, scDes.EncryptionType.ENCRYPTION, System.Security.Cryptography.CipherMode.ECB);
            }

            return sRetStr;
        }
        public string GenerateMacPKCS_M5(string Data, string IMacKey, string H0)
        {
            if (H0 == "")
                H0 = ZERO_BUFFER_8_BYTES;

            string sTempData;
            string sRetStr = H0;
            string sZeroCode = "2020202020202020";
            string sTempStr = "";


            // Pads with the repeating "20" only when unaligned, e.g. 12 chars gains "2020". The
            // chain is otherwise the same as GenerateMacISO9797_M1.
            if (Data.Length % DES_KEY_LENGTH_DOUBLE != 0)
                Data += sZeroCode.Substring(0, DES_KEY_LENGTH_DOUBLE - (Data.Length % DES_KEY_LENGTH_DOUBLE));

            for (int iCount = 0; iCount < Data.Length / DES_KEY_LENGTH_DOUBLE; iCount++)
            {
                sTempData = Data.Substring(iCount * DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE);
                GetXOR(sRetStr, sTempData, 8, ref sTempStr);

                sRetStr = TripleDES(sTempStr, IMacKey, scDes.EncryptionType.ENCRYPTION, System.Security.Cryptography.CipherMode.ECB);
            }

            return sRetStr;

        }
        public string GenerateMacISO9797_1_M3(string Data, string IMacKey)
        {
            // Works on bytes with the framework DES classes. Data goes through
            // pConvertor.StrToByteArray rather than the hex parsers, and IMacKey must give at
            // least 16 bytes. With PaddingMode.None the input must be a whole number of 8-byte
            // blocks, or TransformFinalBlock throws.
            string sRetStr = "";

            Byte[] Input = pConvertor.StrToByteArray(Data);
            Byte[] TDESKey = pConvertor.ParseHex(IMacKey);

            Byte[] DESKey1 = new byte[8];
            Array.Copy(TDESKey, 0, DESKey1, 0, 8);

            Byte[] DESKey2 = new byte[8];
            Array.Copy(TDESKey, 8, DESKey2, 0, 8);

            System.Security.Cryptography.DES DE1 = System.Security.Cryptography.DES.Create();
            DE1.Key = DESKey1;
            DE1.Mode = CipherMode.CBC;
            DE1.Padding = PaddingMode.None;
            DE1.IV = new byte[8];

            System.Security.Cryptography.DES DE2 = System.Security.Cryptography.DES.Create();
            DE2.Key = DESKey2;
            DE2.Mode = CipherMode.CBC;
            DE2.Padding = PaddingMode.None;
            DE2.IV = new byte[8];

            Byte[] TmpBuffer;
            TmpBuffer = DE1.CreateEncryptor().TransformFinalBlock(Input, 0, Input.Length);

            Byte[] TmpBuffer1;
            // Only the last 8 bytes of the CBC output, the chained MAC, go through the right-key
            // decryption.
            TmpBuffer1 = DE2.CreateDecryptor().TransformFinalBlock(TmpBuffer, TmpBuffer.Length - 8, 8);

            Byte[] Result;
            // A fresh encryptor starts again from the zero IV, so this is a plain single-block DES
            // under the left key.
            Result = DE1.CreateEncryptor().TransformFinalBlock(TmpBuffer1, 0, 8);

            sRetStr = pConvertor.ToString(Result);

            return sRetStr;
        }
        #endregion

        #region private method

        #region DES 123之C++calling功能

        /// <summary>
        /// C++ call dll version
        /// </summary>
        /// <param name="IOriginalString">original string</param>
        /// <param name="IKey">key</param>
        /// <param name="IEncryptionType">encrypt/desencrypt</param>
        /// <param name="ICipherMode">ecb/cbc</param>
        /// <returns>calculate value in DES value</returns>
        public string DES_CPlusPlus(string IOriginalString, string IKey, EncryptionType IEncryptionType, System.Security.Cryptography.CipherMode ICipherMode)
        {           
            // A 16-char key selects code 1 and a 32-char key code 2; any other length returns ""
            // without calling. Encryption maps to 0 and decryption to 1, and ECB maps to 0 and any
            // other mode to 1. The IV is always zero here.
            Int32 iDes123,/*单双倍长度，1-DES,2-3DES*/ 
                  iCryptMode,/*加密导出模式，0-加密，1-解密*/
                  iCipherMode, /*0-ECB;1-CBC  (简化字段)*/
                  iMyErrCode=0, gRealLenOfResult =0; /*[out][int*]返回运算数据结果*/
            // cMyErrCode receives the native output, and its capacity is the input length because
            // the result is expected to be just as long.
            StringBuilder cMyErrCode = new StringBuilder(IOriginalString.Length);
            StringBuilder cInput = new StringBuilder(IOriginalString),
                          cKey = new StringBuilder(IKey),
                          cIV = new StringBuilder(ZERO_BUFFER_8_BYTES);

            if (IKey.Length == DES_KEY_LENGTH_DOUBLE)
                iDes123 = 1;
            else if (IKey.Length == 32)
                iDes123 = 2;                
            else
                return "";

            if (IEncryptionType == EncryptionType.ENCRYPTION)
                iCryptMode = 0;
            else
                iCryptMode = 1;

            if (ICipherMode == System.Security.Cryptography.CipherMode.ECB)
                iCipherMode = 0;
            else
                iCipherMode = 1;
            
            CPlusPlusDES123(cInput, cKey, cIV, iDes123, iCryptMode, iCipherMode, cMyErrCode, ref gRealLenOfResult, ref iMyErrCode);

            // Succeeds only when the code is 100 and the output is both 2 × gRealLenOfResult chars
            // and as long as the input, e.g. a 32-char input needs gRealLenOfResult 16; otherwise
            // it returns "".
            if (iMyErrCode != 100)            
                return "";            
            else if (cMyErrCode.ToString().Length != gRealLenOfResult * 2 || cInput.ToString().Length != cMyErrCode.ToString().Length)// 用原实参串的长度模拟，对[out]参数用函数返回值传值转换的结果
                return "";
            else
                return cMyErrCode.ToString();            
        }
        public string TripleDES_CPlusPlus(string IOriginalString, string IKey, string IV, EncryptionType IEncryptionType, System.Security.Cryptography.CipherMode ICipherMode)
        {           
            Int32 iDes123,/*单双倍长度，1-DES,2-3DES*/ 
                  iCryptMode,/*加密导出模式，0-加密，1-解密*/
                  iCipherMode, /*0-ECB;1-CBC  (简化字段)*/                  
                  iMyErrCode = 0, 
                  gRealLenOfResult = 0; /*[out][int*]返回运算数据结果*/
            
            StringBuilder cMyErrCode = new StringBuilder(IOriginalString.Length), 
                          cInput = new StringBuilder(IOriginalString), 
                          cKey = new StringBuilder(IKey);

            // Same as DES_CPlusPlus except that the IV is passed in, with null or empty replaced
            // by 16 zero chars. A 48-char key is not accepted and returns "".
            if (String.IsNullOrEmpty(IV))
                IV = ZERO_BUFFER_8_BYTES;

            StringBuilder cIV = new StringBuilder(IV);

            if (IKey.Length == DES_KEY_LENGTH_DOUBLE)
                iDes123 = 1;
            else if (IKey.Length == 32)
                iDes123 = 2;
            else
                return "";

            if (IEncryptionType == EncryptionType.ENCRYPTION)
                iCryptMode = 0;
            else
                iCryptMode = 1;

            if (ICipherMode == System.Security.Cryptography.CipherMode.ECB)
                iCipherMode = 0;
            else
                iCipherMode = 1;

            CPlusPlusDES123(cInput, cKey, cIV, iDes123, iCryptMode, iCipherMode, cMyErrCode, ref gRealLenOfResult, ref iMyErrCode);

            if (iMyErrCode != 100)            
                return "";
            else if (cMyErrCode.ToString().Length != gRealLenOfResult * 2 || cInput.ToString().Length != cMyErrCode.ToString().Length)// 用原实参串的长度模拟，对[out]参数用函数返回值传值转换的结果
                return "";
            else
                return cMyErrCode.ToString();            
        }     
        #endregion

        /// <summary>
        /// des's encrypt and decrypt methon
        /// </summary>
        /// <param name="IOriginalString">original string</param>
        /// <param name="IKey">key</param>
        /// <param name="IEncryptionType">encryption/decryption</param>
        /// <returns>calculate value string</returns>
        public string DES(string IOriginalString, string ISingleKey, EncryptionType IEncryptionType)
        {
            System.Security.Cryptography.DES des;
            string sEncrypt;
            // ISingleKey must convert to 8 bytes, and the IV is ZeroBytes.
            Byte[] SourceData = pConvertor.HexToBytes(IOriginalString);
            Byte[] KeyData = pConvertor.HexToBytes(ISingleKey);
            ///Encryption
            if (IEncryptionType == EncryptionType.ENCRYPTION)
            {
                des = new System.Security.Cryptography.DESCryptoServiceProvider();
                MemoryStream Memory = new System.IO.MemoryStream();
                // The provider defaults to CBC with PKCS7 padding, so an 8-byte input yields 16
                // bytes. Keeping the first 16 hex chars gives the ECB result of the first block,
                // since the IV is zero, and any further input blocks are dropped.
                ICryptoTransform Encryptor = des.CreateEncryptor(KeyData, ZeroBytes);
                CryptoStream Stream = new CryptoStream(Memory, Encryptor, CryptoStreamMode.Write);

                Stream.Write(SourceData, 0, SourceData.Length);
                Stream.FlushFinalBlock();
                Stream.Close();

                Byte[] ResultData = Memory.ToArray();
                Memory.Close();

                sEncrypt = pConvertor.ToString(ResultData);

                if (sEncrypt.Length > DES_KEY_LENGTH_DOUBLE) 
                    return sEncrypt.Substring(0, DES_KEY_LENGTH_DOUBLE);
            }
            ///Decryption--注意！这里不是标准的DES解密算法！
            ///具体含义是从8位数据流源头异或8位源头上次数据（首次异或前8位数据或固定数据0x08*8）
            ///从而实现最后一个字符数据为脏数据，舍弃，不影响解密！
            else if (IEncryptionType == EncryptionType.DECRYPTION)
            {
                // Builds two blocks: the ciphertext C1, then C2 = DES-encrypt(C1 XOR
                // 0808080808080808). CBC decryption of C2 gives D(C2) XOR C1 = 0808080808080808, a
                // valid PKCS7 padding block that the stream strips. The 8 bytes read are therefore
                // D(C1), the raw single-block decryption.
                Byte[] SourceData1 = new byte[DES_KEY_LENGTH_DOUBLE];
                Array.Copy(SourceData, SourceData1, 8);

                String MyStr = "";
                GetXOR("0808080808080808", IOriginalString.Substring(0, DES_KEY_LENGTH_DOUBLE), 8, ref MyStr);
                MyStr = DES(MyStr, ISingleKey, scDes.EncryptionType.ENCRYPTION);

                Array.Copy(pConvertor.HexToBytes(MyStr), 0, SourceData1, 8, 8);

                using System.Security.Cryptography.DES myRD = new System.Security.Cryptography.DESCryptoServiceProvider();

                using System.IO.MemoryStream CryptFromStream = new System.IO.MemoryStream(SourceData1, 0, DES_KEY_LENGTH_DOUBLE);

                using ICryptoTransform encryptorT = myRD.CreateDecryptor(KeyData, ZeroBytes);

                Byte[] FromArray = new byte[8];

                using System.Security.Cryptography.CryptoStream stream = new CryptoStream(CryptFromStream, encryptorT, CryptoStreamMode.Read);

                // Any count other than 8 gives "".
                int n = stream.Read(FromArray, 0, 8);

                if (n == 8) return pConvertor.ToString(FromArray);
                else return "";
            }
            else return "";
            // Reached from the encryption branch when the result is not longer than 16 chars, as
            // happens for empty input.
            return "";
        }
        /// <summary>
        /// Triple DES's encrypt and decrypt methon
        /// </summary>
        /// <param name="IOriginalString">original string</param>
        /// <param name="IKey">key</param>
        /// <param name="IEncryptionType">encrypt/decrypt</param>
        /// <returns>calculate value string</returns>
        public string TripleDES(string IOriginalString, string IKey, EncryptionType IEncryptionType, System.Security.Cryptography.CipherMode ICipherMode)
        {
            // Each 16-char block is encrypted E1-D2-E3 or decrypted D1-E2-D3. Any mode but CBC is
            // treated as ECB. CBC has no IV: the first block is done as ECB, and each later block
            // is chained with the previous ciphertext block. The input must be a whole number of
            // 16-char blocks, or the last Substring throws.
            scDes oObjDes = new scDes();

            string sKey1, sKey2 = "", sKey3 = "", sRB = "", sResultStr = "";
            Int32 iFor;
            sKey1 = IKey.Substring(0, DES_KEY_LENGTH_DOUBLE);

            // A 32-char key gives K1, K2 and K3 = K1. A 16-char key makes all three K1, which
            // reduces to single DES. A 48-char key gives three separate parts.
            if (IKey.Length >= 32)
                sKey2 = IKey.Substring(DES_KEY_LENGTH_DOUBLE, DES_KEY_LENGTH_DOUBLE);
            else
                sKey2 = sKey1;

            if (IKey.Length >= 48)
                sKey3 = IKey.Substring(32, DES_KEY_LENGTH_DOUBLE);
            else
                sKey3 = sKey1;

            string sData, sRB1 = "";

            for (iFor = 0; iFor < IOriginalString.Length; iFor = iFor + (DES_KEY_LENGTH_DOUBLE))
            {
                sData = IOriginalString.Substring(iFor, DES_KEY_LENGTH_DOUBLE);

                if (IEncryptionType == EncryptionType.ENCRYPTION)
                {
                    if (ICipherMode == System.Security.Cryptography.CipherMode.CBC)
                        if (iFor > 0) oObjDes.GetXOR(sData, sRB, 8, ref sData);

                    sRB = oObjDes.DES(sData, sKey1, EncryptionType.ENCRYPTION);
                    sRB = oObjDes.DES(sRB, sKey2, EncryptionType.DECRYPTION);
                    sRB = oObjDes.DES(sRB, sKey3, EncryptionType.ENCRYPTION);
                }
                else
                {
                    sRB = oObjDes.DES(sData, sKey1, EncryptionType.DECRYPTION);
                    sRB = oObjDes.DES(sRB, sKey2, EncryptionType.ENCRYPTION);
                    sRB = oObjDes.DES(sRB, sKey3, EncryptionType.DECRYPTION);

                    if (ICipherMode == System.Security.Cryptography.CipherMode.CBC)
                        if (iFor > 0) oObjDes.GetXOR(sRB1, sRB, 8, ref sRB);

                    sRB1 = sData;
                }

                sResultStr += sRB;
            }

            return sResultStr;
        }
        #endregion

        #region public tools method
        /// <summary>
        /// XOR method
        /// </summary>
        /// <param name="IBuffer1">string data in </param>
        /// <param name="IBuffer2">string data in </param>
        /// <param name="IXorLength">XOR length</param>
        /// <param name="OData">calculate value string</param>
        public void GetXOR(string IBuffer1, string IBuffer2, Int32 IXorLength, ref string OData)
        {
            // XORs the first IXorLength bytes of the two inputs, which must each convert to at
            // least that many bytes; extra bytes are dropped. E.g. "0808080808080808" with
            // "1111111111111111" gives "1919191919191919". The inputs are read before OData is
            // set, so the same variable can be passed as IBuffer1 and OData.
            Int32 i;
            Byte[] MyByte1 = new byte[IXorLength];
            Byte[] MyByte2 = new byte[IXorLength];
            Byte[] MyByte3 = new byte[IXorLength];

            MyByte1 = pConvertor.HexToBytes(IBuffer1);
            MyByte2 = pConvertor.HexToBytes(IBuffer2);

            Array.Copy(MyByte1, MyByte3, IXorLength);

            for (i = 0; i < IXorLength; i++)
            {
                MyByte3[i] ^= MyByte2[i];
            }

            OData = pConvertor.ToString(MyByte3);

        }
        /// <summary>
        /// XOR method
        /// </summary>
        /// <param name="IBuffer1">string data in </param>
        /// <param name="IBuffer2">string data in </param>
        /// <returns>XOR result</returns>
        public string XOR(string IBuffer1, string IBuffer2)
        {
            // Runs over the length of IBuffer1, changing the converted array in place. IBuffer2
            // must be at least as long, or indexing throws IndexOutOfRangeException; extra bytes
            // in it are ignored.
            Byte[] a = pConvertor.HexToBytes(IBuffer1);
            Byte[] b = pConvertor.HexToBytes(IBuffer2);

            for (int i = 0; i < a.Length; i++)
                a[i] ^= b[i];

            return pConvertor.ToString(a);
        }
        #endregion

        #region parameter and const
        /// <summary>
        /// The zero IV that DES uses. It is a public instance array, so changing its contents
        /// affects later DES calls on the same instance.
        /// </summary>
        public byte[] ZeroBytes = System.Text.Encoding.ASCII.GetBytes("\0\0\0\0\0\0\0\0");
        public byte[] FFBytes = System.Text.Encoding.ASCII.GetBytes("");
        ///<summary>
        /// encryption or decryption enunm
        /// </summary>
        public enum EncryptionType
        {
            ENCRYPTION,
            DECRYPTION
        };

        /// <summary>
        /// padding 
        /// </summary>
        public enum Padding
        {
            _0000,
            _FFFF,
            _8000
        };
        #endregion
    }
}
