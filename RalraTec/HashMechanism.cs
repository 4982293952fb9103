/*
 * Seals an IHashable object with a hash of its own compact JSON form, and later checks that seal.
 * FillHash puts a fresh GUID in RandomNumber, blanks Hash, serializes the object and stores the
 * hash of that text. IsHashValid repeats the blank, serialize and hash steps and compares the
 * result with the stored value. Both sides must blank Hash the same way, because Hash is itself
 * part of the serialized object.
 */
using System;
using RalraTec.Interfaces;
using Newtonsoft.Json;

namespace RalraTec
{
    public static class HashMechanism
    {

        public static bool IsHashValid<T>(this T obj, Func<T, bool> randomNumberExists = null, HASH_TYPES type = HASH_TYPES.SHA512) where T : IHashable
        {
            var hashedHash = obj.Hash;
            // Hash is emptied so the JSON matches what FillHash hashed, and the stored value is
            // put back once the check is done.
            obj.Hash = "";

            string jsonStr = JsonConvert.SerializeObject(obj, Formatting.None);
            var hashCalcVal = ControlHash(jsonStr, hashedHash, type);

            obj.Hash = hashedHash;
            // The optional callback runs only after the hash matches; with no callback, the hash
            // result alone is returned.
            if (hashCalcVal && randomNumberExists != null)
            {
                return randomNumberExists(obj);
            }
            else
                return hashCalcVal;
        }

        /// <summary>
        /// Logs and returns false on a mismatch or on any exception from hashing, and flushes the
        /// log on every path.
        /// </summary>
        private static bool ControlHash(string inputData, string hashData, HASH_TYPES hashType)
        {
            try
            {
                var calcHash = pConvertor.CalculateHash(inputData, hashType);
                if (calcHash != hashData)
                {
                    pLogger.ERR2("CheckHashData fail.  InputHash: {0}, CalculatedHash: {1}", new object[] { hashData, calcHash }, "ControlHash");
                    return false;
                }
                return true;
            }
            catch (Exception exp)
            {
                pLogger.EXC("", exp, "ControlHash");
                return false;
            }
            finally
            {
                pLogger.FLUSH();
            }
        }


        public static void FillHash<T>(this T obj, HASH_TYPES type = HASH_TYPES.SHA512) where T : IHashable
        {
            // A new GUID in RandomNumber makes the hash differ each time the same content is
            // filled.
            var guid = Guid.NewGuid();
            obj.RandomNumber = guid.ToString();
            obj.Hash = "";
            var jsonStr = JsonConvert.SerializeObject(obj, Formatting.None);
            obj.Hash = pConvertor.CalculateHash(jsonStr, type);

        }
    }
}
