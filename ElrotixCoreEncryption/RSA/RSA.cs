/*
 * Base RSA type whose Encrypt, Decrypt, Sign and DeSign throw NotSupportedException unless
 * overridden. GetRSAKey produces an RSAResult through the RalraTec.scRsa library, and
 * RSAStringEncryption takes that result to run its operations.
 */
using System;
using System.Text;

namespace Elrotix.Core.Encryption.RSA
{
    public class RSA : IElrotixEncrypt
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
        /// Requests a 2048-bit key from RalraTec.scRsa.CPlusPlusRsaKeyGen, passing the new result's
        /// builders; a nonzero code becomes an exception carrying the text of sbRetDesc, and any
        /// exception is rethrown as a plain Exception with only its message.
        /// </summary>
        public virtual RSAResult GetRSAKey()
        {
            RSAResult result = new RSAResult();

            int code = 0;
            int bits = 2048;

            try
            {
                RalraTec.scRsa.CPlusPlusRsaKeyGen(bits, result.sbModulus, result.sbExponent, result.sbPriExponent, result.sbPrimeP, result.sbPrimeQ, result.sbDP, result.sbDQ, result.sbQP, ref code, result.sbRetDesc);
                if (code != 0)
                {
                    throw new Exception(result.sbRetDesc.ToString());
                }
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public virtual bool Sign()
        {
            throw new NotSupportedException();
        }

        public virtual bool DeSign()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Holds the key parts as StringBuilders with room for 10000 characters each, or 1000 for
    /// sbRetDesc; sbExponent starts as "03" rather than empty.
    /// </summary>
    public class RSAResult
    {
        public StringBuilder sbExponent = new StringBuilder("03");
        public StringBuilder sbPriExponent = new StringBuilder(1000 * 10);
        public StringBuilder sbModulus = new StringBuilder(1000 * 10);
        public StringBuilder sbPrimeP = new StringBuilder(1000 * 10);
        public StringBuilder sbPrimeQ = new StringBuilder(1000 * 10);
        public StringBuilder sbDP = new StringBuilder(1000 * 10);
        public StringBuilder sbDQ = new StringBuilder(1000 * 10);
        public StringBuilder sbQP = new StringBuilder(1000 * 10);
        public StringBuilder sbRetDesc = new StringBuilder(1000);
    }
}
