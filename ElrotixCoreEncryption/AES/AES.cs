/*
 * Base AES type: Encrypt and Decrypt throw NotSupportedException unless a subclass overrides them,
 * and GetAESKey derives a key string from machine values.
 */
using System;

namespace Elrotix.Core.Encryption.AES
{
    public class AES : IElrotixEncrypt
    {
        public virtual bool Decrypt()
        {
            throw new NotSupportedException();
        }

        public virtual bool Encrypt()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Joins six WMI values with the current time to the second, then hashes the text with
        /// SHA256_UTF8, so calls made in different seconds give different keys; returns 64
        /// uppercase hex characters, or "-1" if hashing fails.
        /// </summary>
        public string GetAESKey()
        {
            string keySource = string.Format("\n{0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}"
, Extensions.ManagementObjectSearch("Processor", "ProcessorId")
, Extensions.ManagementObjectSearch("BaseBoard", "Product")
, Extensions.ManagementObjectSearch("DiskDrive", "Manufacturer")
, Extensions.ManagementObjectSearch("DiskDrive", "SerialNumber")
, Extensions.ManagementObjectSearch("OperatingSystem", "Version")
, Extensions.ManagementObjectSearch("BIOS", "SerialNumber")
, DateTime.Now.ToString("yyyyMMddHHmmss"));

            return Extensions.SHA256_UTF8(keySource);
        }
    }
}
