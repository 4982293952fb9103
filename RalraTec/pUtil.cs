/*
 * Shared static helpers for several jobs. They read app settings with fallbacks and check and
 * unpack hex-framed messages with an LRC byte. They also reverse hex byte order, hash hex input
 * with SHA-1, convert money to and from minor units, and name calling methods from stack frames.
 * HTTP request helpers report status through a ref parameter, and P/Invoke bindings reach into
 * CPlusPlus.dll. The four config readers never throw: a missing key or failed parse yields the
 * caller's default. GetMsgBody calls CalculateLRC, which calls pConvertor.HexToBytes, so a frame
 * is checked before its body is returned.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace RalraTec
{
    public class pUtil
    {

        /// <summary>
        /// Changes process-wide defaults that affect connections created after the call. There is
        /// no Expect: 100-continue round trip before POST bodies, and no cap on concurrent
        /// connections per host. Nagle batching is off, so small writes go out at once.
        /// </summary>
        public static void FastTCPConfig()
        {
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            ServicePointManager.UseNagleAlgorithm = false;
        }

        public static void ChangeLanguage(string lang)
        {
            // Only the calling thread's UI culture changes, so resource lookups elsewhere and
            // number or date formatting (CurrentCulture) are unaffected; an unknown name throws
            // CultureNotFoundException.
            Thread.CurrentThread.CurrentUICulture =
                CultureInfo.GetCultureInfo(lang);
        }

        public static string GetResourceTitle<T>(string key)
        {
            // A new ResourceManager is built from T on each call, so T must be the class generated
            // for a .resx file; a missing key returns null.
            ResourceManager rm = new ResourceManager(typeof(T));
            string resValue = rm.GetString(key);
            return resValue;
        }

        public static int GetConfigInt(string configName, int defaultValue)
        {
            // The default is passed through as text, so a missing setting parses back to
            // defaultValue, and a non-numeric value such as "60s" fails int.Parse and also yields
            // defaultValue.
            try { return int.Parse(GetConfigStr(configName, defaultValue.ToString())); }
            catch { return defaultValue; }
        }

        public static string GetConfigStr(string configName, string defaultValue)
        {
            try
            {
                if (ConfigurationManager.AppSettings.Count == 0)
                    return defaultValue;
                if (ConfigurationManager.AppSettings[configName] == null)
                    return defaultValue;
                // An empty value is returned as it is, while the Configuration overload below
                // treats empty as missing.
                return ConfigurationManager.AppSettings[configName];
            }
            catch { return defaultValue; }
        }

        public static int GetConfigInt(Configuration config, string configName, int defaultValue)
        {
            try { return int.Parse(GetConfigStr(config, configName, defaultValue.ToString())); }
            catch { return defaultValue; }
        }

        /// <summary>
        /// Reads from a Configuration the caller opened, not the default app settings. A missing
        /// key, an empty value or a null config (caught) all give defaultValue.
        /// </summary>
        public static string GetConfigStr(Configuration config, string configName, string defaultValue)
        {
            try
            {
                KeyValueConfigurationElement keyValue = config.AppSettings.Settings[configName];
                if (keyValue != null)
                {
                    string value = keyValue.Value;
                    if (!String.IsNullOrEmpty(value))
                        return value;
                }
                return defaultValue;
            }
            catch { return defaultValue; }
        }

        /// <summary>
        /// The frame is hex text: "1071", four hex digits giving the body length in bytes, the body
        /// at two characters per byte, "2071", then a two-character LRC. For example,
        /// "10710002ABCD207154" returns "ABCD". A wrong marker or LRC, a non-hex length or
        /// too-short input throws.
        /// </summary>
        public static string GetMsgBody(string RecvMessage)
        {
            int index = 0;
            string body = "";
            int dwLength = 0;
            try
            {
                if (RecvMessage.Substring(0, 4) != "1071")
                {
                    throw new Exception("Hsm Message Operation Not Success - STX Error !!, RecvMsg: [ " + RecvMessage + " ]");
                }
                index += 4;
                // The field counts bytes, so doubling gives hex characters: "0002" becomes 4.
                dwLength = Convert.ToInt32(RecvMessage.Substring(index, 4), 16) * 2;
                index += 4;
                body = RecvMessage.Substring(index, dwLength);
                index += dwLength;
                if (RecvMessage.Substring(index, 4) != "2071")
                {
                    throw new Exception("Hsm Message Operation Not Success - ETX Error !!, RecvMsg: [ " + RecvMessage + " ]");
                }
                index += 4;
                // The LRC covers everything before it, markers included. CalculateLRC returns
                // uppercase, so a lowercase LRC in the message fails the check.
                if (RecvMessage.Substring(index, 2) != CalculateLRC(RecvMessage.Substring(0, index)))
                {
                    throw new Exception("Hsm Message Operation Not Success - LRC Error !!, RecvMsg: [ " + RecvMessage + " ]");
                }
                return body;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// XORs every byte into one and returns it as two uppercase hex digits. For "1071", 0x10 ^
        /// 0x71 = 0x61 gives "61". When HexToBytes returns null, the method throws instead.
        /// </summary>
        public static string CalculateLRC(string sInput)
        {
            int i = 0;
            byte[] buffer = new byte[sInput.Length / 2];
            byte bluhr = 0;
            buffer = pConvertor.HexToBytes(sInput);
            if (buffer == null) throw new Exception("Data has odd length or invalid characters as not HEX.");
            for (i = 0; i < sInput.Length / 2; i++)
            {
                bluhr = (byte)(bluhr ^ buffer[i]);
            }
            return bluhr.ToString("X2");
        }

        /// <summary>
        /// Frame 1 is the method that called method_name, so a call from Foo in class Bar gives
        /// "Bar::Foo". If the lookup fails, the fixed text "Class::Method" is returned.
        /// </summary>
        public static string method_name()
        {
            try
            {
                StackFrame frame = new StackFrame(1, true);
                return frame.GetMethod().ReflectedType.Name + "::" + frame.GetMethod().Name;
            }
            catch { }
            return "Class::Method";
        }

        /// <summary>
        /// Frame 2 skips one more level, naming the caller of the method that called this one.
        /// </summary>
        public static string method_name2()
        {
            try
            {
                StackFrame frame = new StackFrame(2, true);
                return frame.GetMethod().ReflectedType.Name + "::" + frame.GetMethod().Name;
            }
            catch { }
            return "Class::Method";
        }

        public static string method_name_only()
        {
            try
            {
                StackFrame frame = new StackFrame(1, true);
                return frame.GetMethod().Name;
            }
            catch { }
            return "Method";
        }

        /// <summary>
        /// n counts frames above this method: the default 1 matches method_name_only, and 2 names
        /// the caller's caller. An n beyond the stack depth makes GetMethod return null, and
        /// "Method" is returned.
        /// </summary>
        public static string method_name_only_num(int n = 1)
        {
            try
            {
                StackFrame frame = new StackFrame(n, true);
                return frame.GetMethod().Name;
            }
            catch { }
            return "Method";
        }

        public static string Reverse(string str)
        {
            int len = str.Length;
            char[] charArray = new char[len];

            for (int i = 0; i < len; i++)
            {
                charArray[i] = str[len - 1 - i];
            }

            return new string(charArray);
        }

        /// <summary>
        /// Reverses the order of two-character groups, such as hex bytes, but keeps each group as
        /// it is: "A1B2C3" gives "C3B2A1". With odd length the loop ends at index 1 and the first
        /// character is dropped, so "ABC" gives "BC".
        /// </summary>
        public static string ReverseStr(string sInput)
        {
            int i = 0;
            string sOutput = "";
            for (i = sInput.Length - 2; i >= 0; i -= 2)
            {
                sOutput += sInput.Substring(i, 2);
            }
            return sOutput;
        }

        /// <summary>
        /// The input is decoded as hex and the raw bytes are hashed, not the text itself.
        /// </summary>
        public static string sha1(string sInput)
        {
            SHA1Managed sha = new SHA1Managed();
            byte[] buffer = sha.ComputeHash(RalraTec.pConvertor.HexToBytes(sInput));
            return RalraTec.pConvertor.ToString(buffer);
        }

        /// <summary>
        /// Line breaks are removed without adding a space, and a null input is caught and comes
        /// back as null.
        /// </summary>
        public static string DeleteLine(string InBuff)
        {
            try
            {

                InBuff = InBuff.Replace("\r", "");
                InBuff = InBuff.Replace("\n", "");
            }
            catch (Exception) { }
            return InBuff;
        }


        /// <summary>
        /// The timeout is in milliseconds and applies to any method, and the proxy is cleared.
        /// Errors return the exception message with the server's status, RequestTimeout if there
        /// was no response, or BadRequest for non-web exceptions.
        /// </summary>
        public static string ExecuteHttpRequestWithTimout(string url, int timeout, string method, string contentType, byte[] postData, ref HttpStatusCode statusCode)
        {
            string result = "";
            Encoding recvEncoding = Encoding.UTF8;
            HttpWebRequest httpRequest = null;
            try
            {
                httpRequest = WebRequest.Create(url) as HttpWebRequest;
                httpRequest.Proxy = null;
                httpRequest.Method = method;
                httpRequest.Timeout = timeout;
                if (method == "POST")
                {
                    if (!String.IsNullOrEmpty(contentType))
                        httpRequest.ContentType = contentType;
                    httpRequest.ContentLength = postData.Length;
                    Stream newStream = httpRequest.GetRequestStream();
                    newStream.Write(postData, 0, postData.Length);
                    newStream.Flush();
                    newStream.Close();
                }
                HttpWebResponse httpResponse = httpRequest.GetResponse() as HttpWebResponse;
                BufferedStream bufStream = new BufferedStream(httpResponse.GetResponseStream());
                StreamReader recvStreamReader = new StreamReader(bufStream, recvEncoding);
                result = recvStreamReader.ReadToEnd();
                recvStreamReader.Close();
                recvStreamReader.Dispose();
                statusCode = httpResponse.StatusCode;
            }
            catch (WebException ex)
            {
                result = ex.Message;
                try
                { statusCode = (ex.Response as HttpWebResponse).StatusCode; }
                catch { statusCode = HttpStatusCode.RequestTimeout; }
                ex.Response?.Dispose();
            }
            catch (Exception ex)
            {
                result = ex.Message;
                statusCode = HttpStatusCode.BadRequest;
            }
            finally
            {
            }
            return result;
        }

        /// <summary>
        /// Divides by 100, so "1234" gives 12.34. Convert.ToDecimal parses with the current
        /// culture's separators, and a null string gives 0.
        /// </summary>
        public static decimal KurusToDecimal(string _moneyWithKurus)
        {
            return Convert.ToDecimal(_moneyWithKurus) / 100;
        }
        /// <summary>
        /// The amount times 100, rounded to whole minor units. For example, 12.34 becomes "1234".
        /// </summary>
        public static string DecimalToKurus(decimal _money)
        {
            // Decimal.Round rounds halves to even, so 0.125 gives "12" and 0.135 gives "14".
            return Decimal.Round(_money * 100, 0).ToString().Replace(".", "").Replace(",", "");
        }

        /// <summary>
        /// The amount is written with two fraction digits before the separator is stripped. For
        /// example, 12.3 and 12.30 both give "1230".
        /// </summary>
        public static string DecimalToKurusString(decimal _money)
        {
            // Both "." and "," are stripped because "0.00" uses the current culture's decimal
            // separator. Halves round to even, so 1.005 gives "100" and 1.015 gives "102".
            return Decimal.Round(_money, 2).ToString("0.00").Replace(".", "").Replace(",", "");

        }

        public static string DecimalToKurusPerfect(decimal _money)
        {
            // Rounds to cents with halves to even, so 12.345 gives "1234" and 12.355 gives "1236".
            // Amounts above 21474836.47 overflow int and throw.
            return Convert.ToInt32((Decimal.Round(_money, 2) * 100)).ToString();
        }


        public static string GetIPAddress_InterNetwork()
        {
            string localIP = "";
            string strHostName = "";
            try
            {
                strHostName = System.Net.Dns.GetHostName();
                IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
                IPAddress[] addr = Array.FindAll(Dns.GetHostEntry(string.Empty).AddressList,
                                            a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                localIP = addr[0].ToString();
                return localIP;
            }
            catch (Exception)
            {
            }
            return "127.0.0.1";
        }

        /// <summary>
        /// Sets the process-wide TLS versions on each call. Only POST gets a body and the TIMEOUT
        /// setting in seconds (default 60); other methods keep the request's default 100-second
        /// timeout. Errors map to the server's status, RequestTimeout or BadRequest, as in pSender.
        /// </summary>
        public static string ExecuteHttpRequest(string url, string method, string contentType, byte[] postData, ref HttpStatusCode statusCode)
        {
            string result = "";
            Encoding recvEncoding = Encoding.UTF8;
            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse;
            StreamReader recvStreamReader;
            BufferedStream bufStream;
            Stream newStream;
            try
            {
                httpRequest = WebRequest.Create(url) as HttpWebRequest;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                httpRequest.Method = method;
                if (method == "POST")
                {
                    httpRequest.Timeout = pUtil.GetConfigInt("TIMEOUT", 60) * 1000; // in milliseconds
                    if (!String.IsNullOrEmpty(contentType))
                        httpRequest.ContentType = contentType;
                    httpRequest.ContentLength = postData.Length;
                    newStream = httpRequest.GetRequestStream();
                    newStream.Write(postData, 0, postData.Length);
                    newStream.Flush();
                    newStream.Close();
                }
                httpResponse = httpRequest.GetResponse() as HttpWebResponse;
                bufStream = new BufferedStream(httpResponse.GetResponseStream());
                recvStreamReader = new StreamReader(bufStream, recvEncoding);
                result = recvStreamReader.ReadToEnd();
                recvStreamReader.Close();
                recvStreamReader.Dispose();
                statusCode = httpResponse.StatusCode;
                httpResponse.Close();
                httpResponse.Dispose();
            }
            catch (WebException ex)
            {
                result = ex.Message;
                try
                { statusCode = (ex.Response as HttpWebResponse).StatusCode; }
                catch { statusCode = HttpStatusCode.RequestTimeout; }
                ex.Response?.Dispose();
            }
            catch (Exception ex)
            {
                result = ex.Message;
                statusCode = HttpStatusCode.BadRequest;
            }
            finally
            {
            }
            return result;
        }

        /// <summary>
        /// Terminates the whole process with code as its exit code, not just the calling thread.
        /// </summary>
        public static void Exit(int code)
        {
            Environment.Exit(code);
        }

        public static string FixPathSlashes(string url)
        {
            string strUrl = Regex.Replace(url, @"((?<=[^:])[/|\\]\s*[/|\\]+|\\)", @"/");
            strUrl = strUrl.Trim(new char[] { '/', '\\', ' ', '\n' });
            return strUrl;
        }

        /// <summary>
        /// The native library is found by name on the DLL search path at the first call. With no
        /// CharSet given, StringBuilder arguments are passed as ANSI buffers that the native side
        /// may write into, so output builders need enough capacity.
        /// </summary>
        public static class extDll
        {
            public const int MODE_RSA_DESIGN = 2;

            public const string DLL_C_PLUS_PLUS = "CPlusPlus.dll";

            [System.Runtime.InteropServices.DllImport(DLL_C_PLUS_PLUS, EntryPoint = "WriteBinarySpecial")]
            public static extern int WriteBinarySpecial(StringBuilder cInput, int iInputLength, StringBuilder cFilePath, StringBuilder _Mode);

            [System.Runtime.InteropServices.DllImport(DLL_C_PLUS_PLUS, EntryPoint = "WriteBinarySpecialDesc")]
            public static extern int CPlusPlusWriteBinarySpecialDesc(StringBuilder cData2Write, int iDataLen, StringBuilder cFileName, StringBuilder _Mode, StringBuilder cDesc);

            [System.Runtime.InteropServices.DllImport(DLL_C_PLUS_PLUS, EntryPoint = "ReadBinarySpecial")]
            public static extern int CPlusPlusReadBinarySpecial(StringBuilder cDataFromRead, ref int iDataLen, int index, StringBuilder cFileName);

            [System.Runtime.InteropServices.DllImport(DLL_C_PLUS_PLUS, EntryPoint = "DES123")]
            public static extern int CPlusPlusDES123(StringBuilder cInput, StringBuilder cKey, StringBuilder cIV, int iDes123, int iCryptMode, int iCipherMode, StringBuilder cOutput, ref int iOutputLen, ref int iRet);

            [System.Runtime.InteropServices.DllImport(DLL_C_PLUS_PLUS, EntryPoint = "RsaCryptoService")]
            public static extern int CPlusPlusRsaCryptoService(int iMode, StringBuilder cModule, StringBuilder cPubExpo, StringBuilder cPriExpo, StringBuilder cP, StringBuilder cQ, StringBuilder cInput, StringBuilder cOutput, ref int iRetCode, StringBuilder cErrDesc);
        }
    }




}
