/*
 * Static helpers that hash text, AES-encrypt and decrypt hex payloads, and convert between text,
 * hex strings and byte arrays. Most conversions run through hex strings. StrToHex and the
 * AsciiToHex variants turn text into hex; HexStringToByteArray, HexToBytes, ParseHex and GetBytes
 * turn hex into bytes; DataToString, ToString and ByteArrayToHexString turn bytes back into hex.
 * The AES methods chain these, parsing key, IV and input from hex and returning hex, so callers
 * pass hex rather than plain text, except the one-argument aesEncrypt, which hex-encodes its input
 * itself. No state is shared between calls, and the only outside input is the ClientKey setting
 * read through pUtil.GetConfigStr.
 */
namespace RalraTec
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;

    public class pConvertor
    {
        /// <summary>
        /// Encodes the input with the ISO-8859-9 code page, hashes it with the chosen algorithm and
        /// returns the digest as Base64. A HASH_TYPES value other than the three handled leaves the
        /// result as an empty string. Example: SHA256 yields 32 bytes, which become a 44-character
        /// Base64 string; SHA1 gives 28 characters and SHA512 gives 88.
        /// </summary>
        public static string CalculateHash(string inputData, HASH_TYPES hashType)
        {
            string Hash = "";
            if (hashType == HASH_TYPES.SHA1)
            {
                SHA1 sha1 = new SHA1CryptoServiceProvider();
                byte[] Bytes = CodePagesEncodingProvider.Instance.GetEncoding("ISO-8859-9").GetBytes(inputData);
                byte[] result = sha1.ComputeHash(Bytes);
                Hash = Convert.ToBase64String(result);
            }
            else if (hashType == HASH_TYPES.SHA256)
            {
                SHA256 sha256 = new SHA256CryptoServiceProvider();
                byte[] Bytes = CodePagesEncodingProvider.Instance.GetEncoding("ISO-8859-9").GetBytes(inputData);
                byte[] result = sha256.ComputeHash(Bytes);
                Hash = Convert.ToBase64String(result);
            }
            else if (hashType == HASH_TYPES.SHA512)
            {
                SHA512 sha512 = new SHA512CryptoServiceProvider();
                byte[] Bytes = CodePagesEncodingProvider.Instance.GetEncoding("ISO-8859-9").GetBytes(inputData);
                byte[] result = sha512.ComputeHash(Bytes);
                Hash = Convert.ToBase64String(result);
            }
            return Hash;
        }

        /// <summary>
        /// Matches CalculateHash for SHA1 and SHA256, but its SHA512 branch hashes UTF-8 bytes
        /// instead of ISO-8859-9 bytes. For text with characters above 127 the two methods
        /// therefore give different SHA512 digests; for example 'ü' is one byte in ISO-8859-9 but
        /// two in UTF-8. Pure ASCII text hashes the same either way.
        /// </summary>
        public static string CalculateHashForNetCore(string inputData, HASH_TYPES hashType)
        {
            string Hash = "";
            if (hashType == HASH_TYPES.SHA1)
            {
                SHA1 sha1 = new SHA1CryptoServiceProvider();
                byte[] Bytes = CodePagesEncodingProvider.Instance.GetEncoding("ISO-8859-9").GetBytes(inputData);
                byte[] result = sha1.ComputeHash(Bytes);
                Hash = Convert.ToBase64String(result);
            }
            else if (hashType == HASH_TYPES.SHA256)
            {
                SHA256 sha256 = new SHA256CryptoServiceProvider();
                byte[] Bytes = CodePagesEncodingProvider.Instance.GetEncoding("ISO-8859-9").GetBytes(inputData);
                byte[] result = sha256.ComputeHash(Bytes);
                Hash = Convert.ToBase64String(result);
            }
            else if (hashType == HASH_TYPES.SHA512)
            {
                SHA512 sha512 = SHA512.Create();
                byte[] Bytes = Encoding.UTF8.GetBytes(inputData);
                byte[] result = sha512.ComputeHash(Bytes);
                Hash = Convert.ToBase64String(result);
            }
            return Hash;
        }

        /// <summary>
        /// Decrypts with the ClientKey setting as the hex key; encData must be hex ciphertext, and
        /// the result is the plaintext as uppercase hex, not as text.
        /// </summary>
        public static string DecryptData(string encData)
        {
            return aesDecrypt(encData, pUtil.GetConfigStr("ClientKey", ""));
        }

        /// <summary>
        /// Encrypts with the ClientKey setting; clearData must already be hex (for example from
        /// StrToHex or AsciiToHex), and the ciphertext comes back as lowercase hex.
        /// </summary>
        public static string EncryptData(string clearData)
        {
            return aesEncrypt(clearData, pUtil.GetConfigStr("ClientKey", ""));
        }

        /// <summary>
        /// AES-CBC decryption with PKCS7 padding where key, IV and ciphertext are all hex strings;
        /// TransformFinalBlock strips the padding and throws a CryptographicException when the
        /// padding does not check out.
        /// </summary>
        public static string aesDecrypt(string input, string keyStr)
        {
            // 32 hex digits parse to 16 bytes, the size of the 128-bit block set below.
            string ivStr = "00000000000000000000000000000000";

            RijndaelManaged aes = new RijndaelManaged();

            byte[] iv =  HexStringToByteArray(ivStr);
            byte[] key = HexStringToByteArray(keyStr);
            byte[] inputBytes = HexStringToByteArray(input);

            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            // Each hex digit carries 4 bits, so a 64-digit key string sets a 256-bit key and a
            // 32-digit one a 128-bit key; the byte length assigned to Key must match an AES key
            // size or the assignment throws.
            aes.KeySize = keyStr.Length * 4;
            aes.BlockSize = 128;

            aes.Key = key;
            aes.IV = iv;

            ICryptoTransform transform = aes.CreateDecryptor(aes.Key, aes.IV);

            byte[] outputBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);

            // DataToString returns uppercase hex, so callers get hex and must turn it back into
            // text themselves, for example with Hex2Asc or HexToAscii.
            return DataToString(outputBytes);
        }

        /// <summary>
        /// Hex-encodes text one byte per character: characters up to 255 are written as their own
        /// code, and larger ones are first mapped through the ISO-8859-9 code page to a single
        /// byte. Example: "Hi" gives "4869".
        /// </summary>
        public static string StrToHex(string piAsciiString)
        {
            string retVal = "";

            int ab;
            byte ab2;

            string loSB = piAsciiString;

            for (int i = 0; i < loSB.Length; i++)
            {
                char ab1 = loSB[i];
                if (ab1 > 255)
                {
                    // Only the first encoded byte is kept; the single-byte code page yields one
                    // byte per character.
                    ab2 = CodePagesEncodingProvider.Instance.GetEncoding("ISO-8859-9").GetBytes(new[] { ab1 })[0];
                    retVal += ab2.ToString("X2");
                }
                else
                {
                    ab = (Int32)ab1;
                    retVal += ab.ToString("X2");
                }

            }
            return retVal;
        }

        /// <summary>
        /// Reads the key from the ClientKey setting and hex-encodes the plain-text input with
        /// StrToHex before encrypting, so unlike the two-argument overload it accepts ordinary
        /// text; the output is lowercase hex.
        /// </summary>
        public static string aesEncrypt(string input)
        {
            input = StrToHex(input);
            string keyStr = pUtil.GetConfigStr("ClientKey", "");
            string ivStr = "00000000000000000000000000000000";

            AesManaged aes = new AesManaged();

            byte[] iv = HexStringToByteArray(ivStr);
            byte[] key = HexStringToByteArray(keyStr);
            byte[] inputBytes = HexStringToByteArray(input);

            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            aes.KeySize = keyStr.Length * 4;
            aes.BlockSize = 128;

            aes.Key = key;
            aes.IV = iv;

            ICryptoTransform transform = aes.CreateEncryptor(aes.Key, aes.IV);

            byte[] outputBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);


            return ByteArrayToHexString(outputBytes);
        }

        /// <summary>
        /// Uses the same AES-CBC/PKCS7 setup as aesDecrypt but encrypts. The input must be hex, and
        /// because PKCS7 always adds padding, the output is the input byte count rounded up to the
        /// next multiple of 16. Example: 16 input bytes give 32 output bytes, which is 64 hex
        /// digits.
        /// </summary>
        public static string aesEncrypt(string input, string keyStr)
        {
            string ivStr = "00000000000000000000000000000000";

            AesManaged aes = new AesManaged();

            byte[] iv = HexStringToByteArray(ivStr);
            byte[] key = HexStringToByteArray(keyStr);
            byte[] inputBytes = HexStringToByteArray(input);

            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            aes.KeySize = keyStr.Length * 4;
            aes.BlockSize = 128;

            aes.Key = key;
            aes.IV = iv;

            ICryptoTransform transform = aes.CreateEncryptor(aes.Key, aes.IV);

            byte[] outputBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);


            return ByteArrayToHexString(outputBytes);
        }

        /// <summary>
        /// Decodes hex pairs into characters by code value. An odd-length input gets an 'F'
        /// appended to the working copy so the last lone digit is read as the high digit of a pair:
        /// "414" reads "41" and "4F", giving "AO". A "00" pair becomes the character '0' instead of
        /// a null character, so "4100" gives "A0".
        /// </summary>
        public static string HexToAscii(string piHexString)
        {
            StringBuilder loSB = new StringBuilder();
            string lcTmp = piHexString;
            string ABC = "";

            if (lcTmp.Length % 2 != 0) lcTmp += "F";
            // The loop bound uses the unpadded length, which still reaches the padded last pair
            // because i steps by two from zero.
            for (int i = 0; i <= piHexString.Length - 1; i += 2)
            {
                ABC = lcTmp.Substring(i, 2);

                if (ABC == "00")
                    loSB.Append("0");
                else
                    loSB.Append(Convert.ToChar(int.Parse(lcTmp.Substring(i, 2), System.Globalization.NumberStyles.HexNumber)));
            }
            return loSB.ToString();
        }

        /// <summary>
        /// Takes two characters at every even index and parses them as a hex byte, so "0A1B" gives
        /// {0x0A, 0x1B}. An odd-length string makes the final Substring throw, and non-hex
        /// characters make Convert.ToByte throw.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Renders each byte as two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF"; this is the
        /// same output as ToString and the uppercase counterpart of ByteArrayToHexString.
        /// </summary>
        public static string DataToString(Byte[] bytes)
        {
            string decryptedData = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                decryptedData += (bytes[i]).ToString("X2");
            }
            return decryptedData;
        }

        /// <summary>
        /// Works like HexToAscii but pads an odd-length input with '0' and writes a "00" pair as
        /// '.', so "41420" becomes "414200" and decodes to "AB.".
        /// </summary>
        public static string Hex2Asc(string strSource)
        {
            StringBuilder sb = new StringBuilder();

            if (strSource.Length % 2 != 0)
                strSource = strSource.PadRight(strSource.Length + 1, '0');


            for (int i = 0; i < strSource.Length; i += 2)
            {
                string val = strSource.Substring(i, 2);
                if (val == "00")
                    sb.Append(".");
                else
                    sb.Append(Convert.ToChar(Convert.ToUInt32(val, 16)));

            }
            string StrValue = sb.ToString();

            return StrValue;
        }

        /// <summary>
        /// Hex-encodes text. Newline, carriage return and tab become their control codes, and
        /// characters listed in FormatTurkishCharacter take that table's code. Any other character
        /// is written as its code value in at least two uppercase hex digits, so a character above
        /// 255 yields three or four digits, e.g. U+011F gives "11F". The output is therefore not
        /// always two digits per character.
        /// </summary>
        public static string AsciiToHex(string asciiString)
        {
            string retVal = "";
            string Ad = "";

            string loSB = asciiString;
            for (int i = 0; i < loSB.Length; i++)
            {
                char ab1 = loSB[i];

                if (ab1 == '\n')
                    retVal += "0A";
                else if (ab1 == '\r')
                    retVal += "0D";
                else if (ab1 == '\t')
                    retVal += "09";
                else
                {
                    Ad = FormatTurkishCharacter(ab1);
                    if (Ad != "")
                    {
                        retVal += Ad;
                    }
                    else
                    {
                        // The char is widened to its UTF-16 code, turned into text and back into
                        // an unsigned integer only to feed the X2 format.
                        int ab = ab1;
                        retVal += String.Format("{0:X2}", Convert.ToUInt32(ab.ToString()));
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// Runs the same steps as AsciiToHex and produces identical output for every input.
        /// </summary>
        public static string AsciiToHex_NEW(string asciiString)
        {
            string retVal = "";
            string Ad = "";

            string loSB = asciiString;
            for (int i = 0; i < loSB.Length; i++)
            {
                char ab1 = loSB[i];

                if (ab1 == '\n')
                    retVal += "0A";
                else if (ab1 == '\r')
                    retVal += "0D";
                else if (ab1 == '\t')
                    retVal += "09";
                else
                {
                    Ad = FormatTurkishCharacter(ab1);
                    if (Ad != "")
                    {
                        retVal += Ad;
                    }
                    else
                    {
                        int ab = ab1;
                        retVal += String.Format("{0:X2}", Convert.ToUInt32(ab.ToString()));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Looks up twelve specific characters and returns the fixed two-digit hex string assigned
        /// to each. Any other character returns an empty string, which AsciiToHex and
        /// AsciiToHex_NEW take as not being in the table. The returned strings are appended
        /// verbatim by the callers.
        /// </summary>
        public static string FormatTurkishCharacter(char Inchar)
        {
            string OutString = "";
            char CH_LI = 'Ý';
            char CH_BU = 'Ü';
            char CH_SI = 'Þ';
            char CH_GI = 'Ð';
            char CH_OU = 'Ö';
            char CH_CU = 'Ç';

            char CH_bu = 'ü';
            char CH_si = 'þ';
            char CH_gi = 'ð';
            char CH_ou = 'ö';
            char CH_cu = 'ç';
            char CH_li = 'ý';

            if (Inchar == CH_BU)
                OutString = "DC";
            else if (Inchar == CH_LI)
                OutString = "DD";
            else if (Inchar == CH_SI)
                OutString = "DE";
            else if (Inchar == CH_GI)
                OutString = "D0";
            else if (Inchar == CH_OU)
                OutString = "D6";
            else if (Inchar == CH_CU)
                OutString = "c7";
            else if (Inchar == CH_bu)
                OutString = "FC";
            else if (Inchar == CH_si)
                OutString = "FE";
            else if (Inchar == CH_gi)
                OutString = "F0";
            else if (Inchar == CH_ou)
                OutString = "F6";
            else if (Inchar == CH_cu)
                OutString = "E7";
            else if (Inchar == CH_li)
                OutString = "FD";
            else OutString = "";
            return OutString;
        }

        /// <summary>
        /// Builds the output by walking the mask: each '#' takes the next input character, and any
        /// other mask character is copied as is. Input beyond the number of '#' is dropped, and
        /// once input runs out the remaining '#' emit nothing while literals still appear. Example:
        /// input "5551234" with mask "(###) ###-####" gives "(555) 123-4". Null or empty input
        /// returns an empty string.
        /// </summary>
        public static string FormatWithMask(string input, string mask)
        {
            if (String.IsNullOrEmpty(input))
                return input = String.Empty;

            string output = String.Empty;
            int index = 0;
            foreach (char m in mask)
            {
                if (m == '#')
                {
                    if (index < input.Length)
                    {
                        output += input[index];
                        index++;
                    }
                }
                else
                    output += m;
            }
            return output;
        }

        /// <summary>
        /// Writes lowercase hex, two digits per byte; the builder is presized to the exact output
        /// length.
        /// </summary>
        public static string ByteArrayToHexString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Works like AsciiToHex but uses the Format857 table, checked before the newline, carriage
        /// return and tab cases. Unlisted characters fall back to their code value in at least two
        /// hex digits.
        /// </summary>
        public static string AsciiToHex_857(string asciiString)
        {
            string retVal = "";
            string Ad = "";
            string loSB = asciiString;
            int ab = 0;
            for (int i = 0; i < loSB.Length; i++)
            {
                char ab1 = loSB[i];
                Ad = Format857(ab1);
                if (Ad != "")
                {
                    retVal += Ad;
                }
                else if (ab1 == '\n')
                    retVal += "0A";
                else if (ab1 == '\r')
                    retVal += "0D";
                else if (ab1 == '\t')
                    retVal += "09";
                else
                {
                    ab = (Int32)ab1;
                    retVal += String.Format("{0:X2}", Convert.ToUInt32(ab.ToString()));
                }
            }
            return retVal;
        }


        /// <summary>
        /// Encodes with ASCII, one byte per character; characters outside ASCII are replaced by the
        /// encoder's fallback byte rather than raising an error.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// A strict hex parser that signals failure by returning null instead of throwing: for a
        /// null string, an odd length, or any pair int.Parse rejects. Example: "0A1B" gives {0x0A,
        /// 0x1B}, while "0A1" gives null.
        /// </summary>
        public static byte[] HexToBytes(string hexString)
        {
            if (hexString == null)
                return null;

            int strLen = hexString.Length;

            if (((strLen % 2) == 1))
            {
                return null;
            }

            int cnt = ((strLen) / 2);
            byte[] retVal = new byte[cnt];
            try
            {
                for (int i = 0; i != cnt; i++)
                {
                    // The HexNumber style also allows leading and trailing white space, so a pair
                    // such as " F" parses as 0x0F.
                    retVal[i] = (byte)int.Parse(hexString.Substring((i * 2), 2), System.Globalization.NumberStyles.HexNumber);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return retVal;
        }

        /// <summary>
        /// Parses hex with an optional "0x" prefix, so "0x1A2B" and "1A2B" both give {0x1A, 0x2B}.
        /// The length check counts the prefix, which is two characters and so does not change
        /// parity. An odd digit count or a non-hex character throws ArgumentException.
        /// </summary>
        public static byte[] ParseHex(string hex)
        {
            int offset = hex.StartsWith("0x") ? 2 : 0;
            if ((hex.Length % 2) != 0)
            {
                throw new ArgumentException("Invalid length: " + hex.Length);
            }
            byte[] ret = new byte[(hex.Length - offset) / 2];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = (byte)((ParseNybble(hex[offset]) << 4)
                                | ParseNybble(hex[offset + 1]));
                offset += 2;
            }
            return ret;
        }

        /// <summary>
        /// Converts one hex digit in either case to its value 0 to 15, so 'b' gives 11; anything
        /// else throws.
        /// </summary>
        public static int ParseNybble(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            throw new ArgumentException("Invalid hex digit: " + c);
        }

        /// <summary>
        /// Gives the same uppercase hex rendering as DataToString; CheckParity_S uses it to write
        /// the adjusted key back.
        /// </summary>
        public static string ToString(Byte[] bytes)
        {
            string decryptedData = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                decryptedData += (bytes[i]).ToString("X2");
            }
            return decryptedData;
        }

        /// <summary>
        /// Raises a to the power b by repeated multiplication, so power(2, 7) gives 128, and any b
        /// of zero or less gives 1. In the default unchecked context an overflow wraps instead of
        /// throwing, so the catch runs only when the code is built with checked arithmetic.
        /// </summary>
        public static int power(int a, int b)
        {
            try
            {
                int retVal = 1;
                for (int i = 0; i < b; i++)
                {
                    retVal *= a;
                }
                return retVal;
            }
            catch (Exception)
            {
                return 1024;
            }
        }

        /// <summary>
        /// Forces every byte of a hex key to odd parity: a byte with an even number of set bits has
        /// its lowest bit flipped, and the result replaces sKey as uppercase hex. Example: 0x03 has
        /// two set bits and its low bit set, so it becomes 0x02; 0x04 has one set bit and stays;
        /// 0x00 becomes 0x01. Any exception makes the method return false with sKey unchanged.
        /// </summary>
        public static bool CheckParity_S(ref string sKey)
        {
            int discarded = 0, mod, i, j, bit, lastbit = 0;
            int nkey = 0;
            byte[] newkey = new byte[512];
            byte[] tempkey = new byte[512];
            try
            {
                byte[] Key = GetBytes(sKey, out discarded);
                // The byte count comes from the raw string length, not from the parsed bytes.
                // Separators or other non-hex characters can leave Key shorter than nkey, and then
                // the copy throws and the method returns false. A key over 512 bytes overflows the
                // scratch buffers and also returns false.
                nkey = sKey.Length / 2;
                Array.Copy(Key, newkey, nkey);
                for (i = 0; i < nkey; i++)
                {
                    bit = 0; lastbit = 0;
                    // Counts set bits from the highest down. After every higher set bit has been
                    // removed, the remaining value is below twice mod, so dividing by mod gives
                    // exactly 1 when bit j is set. This zeroes Key[i], which is why the original
                    // value is read from newkey.
                    for (j = 7; j > -1; j--)
                    {
                        mod = power(2, j);
                        if ((Key[i] / mod) == 1)
                        {
                            bit++;
                            Key[i] = (byte)(Convert.ToInt32(Key[i]) - mod);
                            if (j == 0)
                                lastbit = 1;
                        }
                    }
                    // An even count, including zero, gets its low bit toggled, which changes the
                    // count by one and makes it odd.
                    if (bit % 2 != 1)
                    {
                        if (lastbit == 1)
                            tempkey[i] = (byte)(Convert.ToInt32(newkey[i]) - 1);
                        else
                            tempkey[i] = (byte)(Convert.ToInt32(newkey[i]) + 1);
                    }
                    else
                        tempkey[i] = newkey[i];
                }
                Array.Copy(tempkey, Key, nkey);
                sKey = ToString(Key);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Applies the same odd-parity adjustment as CheckParity_S in place to the first LenKey
        /// bytes of Key; bytes past LenKey are untouched. A LenKey larger than Key's length or than
        /// 512 makes the first copy throw, returning false before any byte changes.
        /// </summary>
        public static bool CheckParity_B(ref byte[] Key, int LenKey)
        {
            int mod, i, j, bit, lastbit = 0;
            byte[] newkey = new byte[512];
            byte[] tempkey = new byte[512];
            try
            {
                Array.Copy(Key, newkey, LenKey);
                for (i = 0; i < LenKey; i++)
                {
                    bit = 0; lastbit = 0;
                    for (j = 7; j > -1; j--)
                    {
                        mod = power(2, j);
                        if ((Key[i] / mod) == 1)
                        {
                            bit++;
                            Key[i] = (byte)(Convert.ToInt32(Key[i]) - mod);
                            if (j == 0)
                                lastbit = 1;
                        }
                    }
                    if (bit % 2 != 1)
                    {
                        if (lastbit == 1)
                            tempkey[i] = (byte)(Convert.ToInt32(newkey[i]) - 1);
                        else
                            tempkey[i] = (byte)(Convert.ToInt32(newkey[i]) + 1);
                    }
                    else
                        tempkey[i] = newkey[i];
                }
                Array.Copy(tempkey, Key, LenKey);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Parses hex leniently: every non-hex character is skipped and counted in discarded, and a
        /// leftover odd digit is dropped and counted as well. Example: "1A-2B-3" gives {0x1A, 0x2B}
        /// with discarded set to 3.
        /// </summary>
        public static byte[] GetBytes(string hexString, out int discarded)
        {
            discarded = 0;
            string newString = "";
            char c;
            // remove all none A-F, 0-9, characters
            for (int i = 0; i < hexString.Length; i++)
            {
                c = hexString[i];
                if (IsHexDigit(c))
                    newString += c.ToString();
                else
                    discarded++;
            }
            // if odd number of characters, discard last character
            if (newString.Length % 2 != 0)
            {
                discarded++;
                newString = newString.Substring(0, newString.Length - 1);
            }
            int byteLength = newString.Length / 2;
            byte[] bytes = new byte[byteLength];
            string hex;
            int j = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                hex = new String(new Char[] { newString[j], newString[j + 1] });
                bytes[i] = HexToByte(hex);
                j = j + 2;
            }
            return bytes;
        }

        /// <summary>
        /// Does the same lenient parse as the other overload without reporting how many characters
        /// were dropped.
        /// </summary>
        public static byte[] GetBytes(string hexString)
        {
            string newString = "";
            char c;
            // remove all none A-F, 0-9, characters
            for (int i = 0; i < hexString.Length; i++)
            {
                c = hexString[i];
                if (IsHexDigit(c))
                    newString += c.ToString();
            }
            // if odd number of characters, discard last character
            if (newString.Length % 2 != 0)
            {
                newString = newString.Substring(0, newString.Length - 1);
            }
            int byteLength = newString.Length / 2;
            byte[] bytes = new byte[byteLength];
            string hex;
            int j = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                hex = new String(new Char[] { newString[j], newString[j + 1] });
                bytes[i] = HexToByte(hex);
                j = j + 2;
            }
            return bytes;
        }

        /// <summary>
        /// Parses one or two hex digits into a byte, so "F" gives 15 and "1F" gives 31; other
        /// lengths throw ArgumentException, and non-hex text throws from byte.Parse.
        /// </summary>
        public static byte HexToByte(string hex)
        {
            if (hex.Length > 2 || hex.Length <= 0)
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            byte newByte = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            return newByte;
        }

        /// <summary>
        /// Upper-cases the character, then accepts it if its code falls between 'A' and 'F' or
        /// between '0' and '9'.
        /// </summary>
        public static bool IsHexDigit(Char c)
        {
            int numChar;
            int numAbig_A = System.Convert.ToInt32('A');
            int num0 = System.Convert.ToInt32('0');
            c = Char.ToUpper(c);
            numChar = System.Convert.ToInt32(c);
            if (numChar >= numAbig_A && numChar < (numAbig_A + 6))
                return true;
            if (numChar >= num0 && numChar < (num0 + 10))
                return true;
            return false;
        }

        /// <summary>
        /// Builds a hex length field from len, a count of hex digits, so the byte length written is
        /// len / 2. Up to 254 digits the field is one byte; up to 510 it is "81" plus one byte;
        /// beyond that it is "82" plus two bytes. Examples: 20 gives "0A", 300 gives "8196", and
        /// 1000 gives "8201F4".
        /// </summary>
        public static string PrepLenOfLen(int len)
        {
            string retVal = "";
            if (len > 510)
            {
                retVal += "82";
                retVal += (len / 2).ToString("X2").PadLeft(4, '0');
            }
            else if (len > 254)
            {
                retVal += "81";
                retVal += (len / 2).ToString("X2").PadLeft(2, '0');
            }
            else
            {
                retVal = (len / 2).ToString("X2").PadLeft(2, '0');
            }
            // Prefixes a zero whenever the digit count is odd, so the field always splits into
            // whole bytes.
            if ((retVal.Length % 2) == 1)
            {
                retVal = "0" + retVal;
            }
            return retVal;
        }

        /// <summary>
        /// Returns true when every character is '0', so "0000" counts as empty and "0010" does not.
        /// </summary>
        public static bool ValueIsEmpty(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (value.Substring(i, 1) != "0")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Upper-cases the text with the current culture, then replaces six accented capitals with
        /// plain Latin letters one character at a time. Because the table is applied after
        /// upper-casing, a lowercase character that upper-cases to one of them is replaced as well,
        /// so "çay" gives "CAY".
        /// </summary>
        public static string ToUpperEn(string InBuff)
        {
            string Buff = "";
            string Buff1 = "";
            InBuff = InBuff.ToUpper();
            for (int i = 0; i < InBuff.Length; i++)
            {
                Buff1 = InBuff.Substring(i, 1);
                if (Buff1 == "Ý")
                    Buff1 = "I";
                else if (Buff1 == "Ö")
                    Buff1 = "O";
                else if (Buff1 == "Ü")
                    Buff1 = "U";
                else if (Buff1 == "Ð")
                    Buff1 = "G";
                else if (Buff1 == "Þ")
                    Buff1 = "S";
                else if (Buff1 == "Ç")
                    Buff1 = "C";


                Buff += Buff1;
            }
            return Buff;
        }

        /// <summary>
        /// Looks up thirteen specific characters, including the plain 'i', and returns the fixed
        /// two-digit hex string assigned to each. Any other character returns an empty string,
        /// which AsciiToHex_857 takes as not being in the table.
        /// </summary>
        public static string Format857(char Inchar)
        {
            string OutString = "";
            char CH_LI = 'İ';
            char CH_BU = 'Ü';
            char CH_SI = 'Ş';
            char CH_GI = 'Ğ';
            char CH_OU = 'Ö';
            char CH_CU = 'Ç';

            char CH_bu = 'ü';
            char CH_li = 'i';
            char CH_si = 'ş';
            char CH_gi = 'ğ';
            char CH_ou = 'ö';
            char CH_cu = 'ç';
            char CH_ll = 'ı';


            if (Inchar == CH_BU)
                OutString = "9A";
            else if (Inchar == CH_LI)
                OutString = "98";
            else if (Inchar == CH_SI)
                OutString = "9E";
            else if (Inchar == CH_GI)
                OutString = "A6";
            else if (Inchar == CH_OU)
                OutString = "99";
            else if (Inchar == CH_CU)
                OutString = "80";
            else if (Inchar == CH_bu)
                OutString = "81";
            else if (Inchar == CH_li)
                OutString = "69";
            else if (Inchar == CH_si)
                OutString = "9F";
            else if (Inchar == CH_gi)
                OutString = "A7";
            else if (Inchar == CH_ou)
                OutString = "94";
            else if (Inchar == CH_cu)
                OutString = "87";
            else if (Inchar == CH_ll)
                OutString = "8D";
            else OutString = "";
            return OutString;
        }

    }

}
