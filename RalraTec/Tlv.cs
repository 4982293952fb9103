/*
 * Reads and builds TLV elements held as hex strings, two hex characters per byte. RemoveTag reads
 * the first tag, length and value from a string and cuts them off, and GetTag calls it in a loop
 * until the requested tag appears. TlvParse reads one element at a caller-held index and leaves
 * the string unchanged, so a caller walks a buffer by passing the advanced index back. GetLenOfLen
 * produces the length field for a value of given hex length.
 */
using System;
namespace RalraTec
{
    public class Tlv
    {
        /// <summary>
        /// Format selectors for GetTag: a format equal to TLV returns tag, length and value, and
        /// any other string returns the value alone.
        /// </summary>
        public class TAG_FORMAT
        {
            public static string TLV = "TLV";
            public static string Value = "Value";
        }
        /// <summary>
        /// "F" gives 15 and "1F" gives 31. Empty or longer input throws ArgumentException, and
        /// non-hex characters make byte.Parse throw FormatException.
        /// </summary>
        public static byte HexToByte(string hex)
        {
            if (hex.Length > 2 || hex.Length <= 0)
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            byte newByte = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            return newByte;
        }

        #region 获取长度的长度
        /// <summary>
        /// Counts bytes as inData.Length / 2, so an odd length is rounded down. Up to 254 hex chars
        /// the field is one byte, e.g. 20 chars gives "0A". Up to 510 chars it is "81" plus one
        /// byte, e.g. 300 chars gives "8196". Beyond that it is "82" plus two bytes, e.g. 600 chars
        /// gives "82012C".
        /// </summary>
        public static string GetLenOfLen(string inData)
        {
            string len = "";
            if (inData.Length > 510)
            {
                len = "82";
                len += (inData.Length / 2).ToString("X2").PadLeft(4, '0');
            }
            else if (inData.Length > 254)
            {
                len = "81";
                len += (inData.Length / 2).ToString("X2").PadLeft(2, '0');
            }
            else
                len = (inData.Length / 2).ToString("X2").PadLeft(2, '0');

            return len;
        }
        #endregion

        #region 除去一个tag
        /// <summary>
        /// Returns false for null or empty input, or when fewer characters remain than the length
        /// promises; inData is then left as it was, although tag and length may already be
        /// overwritten. Malformed hex or a cut-off tag or length throws. On success inData becomes
        /// the rest of the string, so repeated calls walk the elements in order.
        /// </summary>
        public static bool RemoveTag(ref string inData, ref string tag, ref string length, ref string value)
        {
            int Index = 0;
            byte dataByte = 0;
            int floatLen = 0;//长度
            try
            {
                if (string.IsNullOrEmpty(inData))
                    return false;
                tag = inData.Substring(Index, 2);
                dataByte = HexToByte(inData.Substring(Index, 2));
                Index = Index + 2;
                // Low five bits all set means the tag continues. The next byte is always appended,
                // and if its high bit is set one more byte follows, so tags here are one to three
                // bytes. E.g. "9F02" is two bytes, since 0x9F & 0x1F is 0x1F and 0x02 has no high
                // bit.
                if ((dataByte & 31) == 31)
                {
                    dataByte = HexToByte(inData.Substring(Index, 2));
                    if ((dataByte & 128) == 128)
                    {
                        tag = tag + inData.Substring(Index, 2);
                        Index = Index + 2;
                    }
                    tag = tag + inData.Substring(Index, 2);
                    Index = Index + 2;
                }
                dataByte = HexToByte(inData.Substring(Index, 2));

                // High bit set is the long form, where the low four bits count the length bytes
                // that follow. E.g. "8196" gives llen 1 and floatLen 0x96 = 150 bytes, and length
                // keeps "8196". Otherwise the byte itself is the byte count.
                if ((dataByte & 128) == 128)
                {
                    int llen = Convert.ToInt32(dataByte & 15);
                    Index = Index + 2;
                    length = inData.Substring(Index, llen * 2);
                    Index = Index + llen * 2;
                    floatLen = System.Convert.ToInt32(length, 16);
                    length = dataByte.ToString("X2") + length;
                }
                else
                {
                    length = inData.Substring(Index, 2);
                    Index = Index + 2;
                    floatLen = System.Convert.ToInt32(dataByte);
                }
                // Lengths are in bytes, so the value spans floatLen * 2 hex characters.
                if (inData.Length < Index + floatLen * 2)
                    return false;
                value = inData.Substring(Index, floatLen * 2);
                Index = Index + floatLen * 2;
                inData = inData.Substring(Index);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 获取Tag
        /// <summary>
        /// 获取Tag
        /// 格式属性为TAG_FORMAT.TLV的时候返回tag数据字段需要包括TAG、Length和Value
        /// 格式属性为TAG_FORMAT.Value的时候返回tag数据字段只需要包括Value
        /// </summary>
        /// <param name="inData">需要操作的数据</param>
        /// <param name="tag">需要返回Tag的16进制字符串</param>
        /// <param name="format">返回的TAG格式</param>
        /// <returns>tag返回Tag对应的令表达是字符串</returns>
        public static string GetTag(string inData, string tag, string format)
        {
            string str = "";
            string tagTag = "";
            string tagLength = "";
            string tagValue = "";
            // Because RemoveTag consumes inData, only top-level elements are compared, in order,
            // and the first match wins. Matching is exact string equality, so the case of the hex
            // digits must agree. With no match, or when parsing stops on a short element, the
            // result is "". Malformed input throws out of RemoveTag.
            while (RemoveTag(ref inData, ref tagTag, ref tagLength, ref tagValue))
            {
                if (tagTag == tag)
                {
                    // The raw tag and length strings are put back in front, so the element is
                    // returned as it appeared in the input.
                    if (format == Tlv.TAG_FORMAT.TLV)
                    {
                        str = tagTag;
                        str += tagLength;
                    }
                    str += tagValue;
                    break;
                }
            }
            return str;
        }
        #endregion

        #region TLV解析
        /// <summary>
        /// 字串第一个字节为TAG标签，第两字节为长度
        /// 当第二个字节为小于等于7F时为字节的长度，7f为ASCII码中的控制字符DEL
        /// 当第二个字节补0x80时，第二个字节的低位代表真正的字节数
        /// 长度后的数据为具体的与TAG相对应的数组
        /// </summary>
        /// <param name="TLV">输入的HEX字符串</param>
        /// <param name="Tag">tag子串</param>
        /// <param name="Length">长度子串</param>
        /// <param name="Value">值子串</param>
        /// <param name="index">Hex子串</param>
        /// <returns>解析成功或否标志</returns>
        public static bool TlvParse(ref string TLV, ref string Tag, ref string Length, ref string Value, ref int index)
        {
            // Tag is appended to rather than replaced, so the caller must pass an empty Tag on
            // each call. Any exception, including a short buffer, becomes false, and index may by
            // then have moved past part of the element.
            byte tagByte = 0;
            int floatLen = 0;
            try
            {
                Tag = Tag + TLV.Substring(index, 2);
                tagByte = HexToByte(TLV.Substring(index, 2));
                index = index + 2;
                // Unlike RemoveTag, this loop accepts tags of any length.
                if ((tagByte & 31) == 31)
                {
                    // Each following tag byte with its high bit set is followed by one more.
                    do
                    {
                        Tag = Tag + TLV.Substring(index, 2);

                        tagByte = HexToByte(TLV.Substring(index, 2));
                        index = index + 2;
                    } while ((tagByte & 128) == 128);
                }
                tagByte = HexToByte(TLV.Substring(index, 2));

                if ((tagByte & 128) == 128)
                {
                    int llen = Convert.ToInt32(tagByte & 15);
                    index = index + 2;
                    Length = TLV.Substring(index, llen * 2);
                    index = index + llen * 2;
                    floatLen = System.Convert.ToInt32(Length, 16);
                    Length = tagByte.ToString("X2") + Length;
                }
                else
                {
                    Length = TLV.Substring(index, 2);
                    index = index + 2;
                    floatLen = System.Convert.ToInt32(tagByte);
                }
                // No length check comes before this Substring; a buffer that is too short throws,
                // and the catch turns that into false.
                Value = TLV.Substring(index, floatLen * 2);
                index = index + floatLen * 2;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

    }
}
