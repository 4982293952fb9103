namespace RalraTec
{
    public class DBEncryption
    {
        static string EncKey = "<DB_ENCRYPTION_KEY>";

        public static string DecryptData(string EncData)
        {
            string outData = "";
            outData = pConvertor.aesDecrypt(EncData, EncKey);
            return outData;
        }

        public static string EncryptData(string ClearData)
        {
            string outData = "";
            outData = pConvertor.aesEncrypt(ClearData, EncKey);
            return outData;
        }
    }
}
