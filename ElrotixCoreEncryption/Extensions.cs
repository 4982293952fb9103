/*
 * Static helpers shared by the encryption types: hex and byte conversions, a WMI property lookup
 * and a SHA-256 hex digest. The AES classes use HexToBytes to decode their key and IV strings, and
 * SHA256_UTF8 builds its text with BytesToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Elrotix.Core.Encryption
{
    public static class Extensions
    {
        /// <summary>
        /// Disposes the passed stream after copying it, so the caller must not use that stream
        /// again.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            using (stream)
            {
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);

                    return memoryStream.ToArray();
                }
            }
        }

        public static byte HexToByte(this string hex)
        {
            if (hex.Length > 2 || hex.Length <= 0)
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            return byte.Parse(hex, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Returns null rather than throwing for null, odd-length or non-hex input; for example
        /// "0aFF" gives {0x0A, 0xFF} and "ABC" gives null.
        /// </summary>
        public static byte[] HexToBytes(this string hexString)
        {
            if (hexString == null)
                return null;

            int length = hexString.Length;
            if (length % 2 == 1)
                return null;

            int byteCount = length / 2;
            byte[] array = new byte[byteCount];
            try
            {
                for (int i = 0; i != byteCount; i++)
                {
                    array[i] = (byte)int.Parse(hexString.Substring(i * 2, 2), NumberStyles.HexNumber);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return array;
        }

        /// <summary>
        /// Each byte becomes two hex digits, then the whole string is uppercased, so {0x0A, 0xFF}
        /// gives "0AFF".
        /// </summary>
        public static string BytesToString(this byte[] bytes)
        {
            string str = "";
            foreach (byte b in bytes)
                str += b.ToString("x2");

            return str.ToUpper();
        }

        /// <summary>
        /// Queries the WMI class formed from Win32_ plus tableName and returns the property's text
        /// from the first object found; returns an empty string when there are no objects or when
        /// reading the property throws, for example when its value is null.
        /// </summary>
        public static string ManagementObjectSearch(string tableName, string propertyName)
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_" + tableName);
            using ManagementObjectCollection results = searcher.Get();
            foreach (ManagementObject managementObject in results)
            {
                try
                {
                    return managementObject[propertyName].ToString();
                }
                catch (Exception)
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Returns 64 uppercase hex characters on success; any exception is written to the console
        /// and yields "-1" instead.
        /// </summary>
        public static string SHA256_UTF8(this string input)
        {
            string res;
            try
            {
                SHA256Managed crypt = new SHA256Managed();

                byte[] data = Encoding.UTF8.GetBytes(input);
                byte[] crypto = crypt.ComputeHash(data, 0, data.Length);
                res = crypto.BytesToString();
            }
            catch (System.InvalidOperationException invEx)
            {
                Console.Write("SHA256 InvalidOperationException e : " + invEx.Message);
                res = "-1";
            }
            catch (Exception e)
            {
                Console.Write("SHA256 Exception e : " + e.Message);
                res = "-1";
            }
            return res;
        }
    }
}
