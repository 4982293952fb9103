/*
 * Runs RSA encryption, decryption, signing and verification on one source string through
 * RalraTec.scRsa.CPlusPlusRsaCryptoService, using the key parts held in an RSAResult. The four
 * methods differ only in the mode constant they pass. Each one makes a fresh output builder,
 * stores it in the public output field and returns whether the returned code is zero. The same
 * RSAResult, and with it its sbRetDesc builder, is passed to every call.
 */
using System;
using System.Text;

namespace Elrotix.Core.Encryption.RSA
{
    public class RSAStringEncryption : RSA
    {
        /// <summary>
        /// Mode values passed as nMode; only these four are used by this class.
        /// </summary>
        public const int MODE_RSA_SIGN = 1; //서명
        public const int MODE_RSA_DESIGN = 2; //검증
        public const int MODE_RSA_ENCRYPT = 11; //암호화
        public const int MODE_RSA_DECRYPT = 12; //복호화

        private StringBuilder sourceText;
        public StringBuilder output;
        /// <summary>
        /// Supplies the modulus, the public and private exponents, and primes P and Q; sbDP, sbDQ
        /// and sbQP are not passed to the service.
        /// </summary>
        private RSAResult rsaResult;

        public RSAStringEncryption(string sourceText, RSAResult rsaResult)
        {
            this.sourceText = new StringBuilder(sourceText);
            this.rsaResult = rsaResult;
        }

        public override bool Encrypt()
        {
            int nMode = MODE_RSA_ENCRYPT; //암호화
            int code = 0;
            StringBuilder result = new StringBuilder(1000 * 10);

            try
            {
                // output is set even when code is nonzero, so callers should check the return
                // value before reading it; exceptions are rethrown as a plain Exception with only
                // their message.
                RalraTec.scRsa.CPlusPlusRsaCryptoService(nMode, rsaResult.sbModulus, rsaResult.sbExponent, rsaResult.sbPriExponent, rsaResult.sbPrimeP, rsaResult.sbPrimeQ, sourceText, result, ref code, rsaResult.sbRetDesc);
                this.output = result;
                return code == 0;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public override bool Decrypt()
        {
            int nMode = MODE_RSA_DECRYPT; //복호화 모드
            int code = 0;
            StringBuilder result = new StringBuilder(1000 * 10);

            try
            {
                RalraTec.scRsa.CPlusPlusRsaCryptoService(nMode, rsaResult.sbModulus, rsaResult.sbExponent, rsaResult.sbPriExponent, rsaResult.sbPrimeP, rsaResult.sbPrimeQ, sourceText, result, ref code, rsaResult.sbRetDesc);
                this.output = result;
                return code == 0;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public override bool Sign()
        {
            int nMode = MODE_RSA_SIGN;
            int code = 0;
            StringBuilder result = new StringBuilder(1000 * 10);

            try
            {
                RalraTec.scRsa.CPlusPlusRsaCryptoService(nMode, rsaResult.sbModulus, rsaResult.sbExponent, rsaResult.sbPriExponent, rsaResult.sbPrimeP, rsaResult.sbPrimeQ, sourceText, result, ref code, rsaResult.sbRetDesc);
                this.output = result;
                return code == 0;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public override bool DeSign()
        {
            int nMode = MODE_RSA_DESIGN;
            int code = 0;
            StringBuilder result = new StringBuilder(1000 * 10);

            try
            {
                RalraTec.scRsa.CPlusPlusRsaCryptoService(nMode, rsaResult.sbModulus, rsaResult.sbExponent, rsaResult.sbPriExponent, rsaResult.sbPrimeP, rsaResult.sbPrimeQ, sourceText, result, ref code, rsaResult.sbRetDesc);

                this.output = result;
                return code == 0;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}
