/*
 * Carries hex-framed messages over MSMQ private queues that are reached by direct TCP format
 * names. A Connect overload opens objMq, which Purge, Send, Pop and MqListen all use; only Purge
 * connects on its own. Send frames a payload with a reply address and a thread field, then sends
 * it as raw bytes. Pop and MqListen take one message without waiting and split the frame apart
 * again. Pop files the payload in a static dictionary, shared by all instances, under the thread
 * number from the frame. Recv, polling under MsgQueueLock, picks up the entry for its own managed
 * thread id.
 */
using System;
using System.Messaging;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using System.IO;

namespace RalraTec
{
    public class Msmq
    {
        #region Variable
        /// <summary>
        /// Null until a Connect overload succeeds; before that, Send returns P_NOK and Pop and
        /// MqListen return P_NON.
        /// </summary>
        private MessageQueue objMq = null;
        /// <summary>
        /// Guards DictionaryMqPop; because it is static, one lock spans every instance and thread.
        /// </summary>
        static public object MsgQueueLock = new object();
        /// <summary>
        /// Maps a thread number to the single payload waiting for it: Pop writes entries and Recv
        /// removes them.
        /// </summary>
        static Dictionary<int, string> DictionaryMqPop = new Dictionary<int, string>();
        #endregion

        #region Methods
        public Msmq()
        {
        }
        /// <summary>
        /// Sets the host and private queue name that the parameterless Connect builds its path
        /// from; the other constructor keeps the field defaults.
        /// </summary>
        public Msmq(string sInHostRemote, string sInMqRemote)
        {
            sHostName = sInHostRemote;
            sMqName = sInMqRemote;
        }

        /*********************************************************************************************************/
        public RESP Purge()
        {
            // Connects first when no queue is open, then removes every message. If Connect fails,
            // objMq stays null, Purge throws, and the exception is logged as P_NOK.
            try
            {
                if (objMq == null)
                    Connect();
                objMq.Purge();
                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                return RESP.P_NOK;
            }
        }
        /*********************************************************************************************************/
        public RESP Connect()
        {
            // Host h and queue q give FormatName:DIRECT=TCP:h/PRIVATE$/q, which addresses the
            // private queue q on host h over TCP.
            string sURL = "FormatName:DIRECT=TCP:";
            try
            {
                sURL += sHostName;
                sURL += "/PRIVATE$/";
                sURL += sMqName;

                objMq = new MessageQueue(sURL, QueueAccessMode.SendAndReceive);
                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                return RESP.P_NOK;
            }
        }
        /// <summary>
        /// Uses the given path or format name as it is, ignoring the host and queue fields.
        /// </summary>
        public RESP Connect(string path)
        {
            try
            {
                objMq = new MessageQueue(path, QueueAccessMode.SendAndReceive);
                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                return RESP.P_NOK;
            }

        }
        /*********************************************************************************************************/
        public RESP Close()
        {
            try
            {
                // When no queue was ever opened, nothing is closed and P_OKK is still returned.
                if (objMq != null)
                {
                    objMq.Close();
                    objMq.Dispose();
                }
                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                return RESP.P_NOK;
            }
        }
        /*********************************************************************************************************/
        public RESP PrepMessage(NTW_MESSAGE msg, ref byte[] buffer)
        {
            // Builds the frame as one hex string, then converts it to bytes. The parts are a
            // 4-digit byte count, the ASCII-hex reply address, 0004 as the thread field's byte
            // count, 8 digits of mqThr, and then msg.send, which must already be hex text.
            try
            {
                string sURL = "FormatName:DIRECT=TCP:";
                sURL += pUtil.GetConfigStr("SERVER_HOST", "127.0.0.1"); ;
                sURL += "/PRIVATE$/";
                sURL += pUtil.GetConfigStr("APP_MSMQ", "");
                // The reply address comes from the SERVER_HOST and APP_MSMQ settings, not from the
                // connected queue; after hex encoding, each character takes two digits.
                sURL = pConvertor.AsciiToHex_NEW(sURL);
                // For example, a 40-character address becomes 80 hex digits; 80 / 2 = 40 is
                // written as 28 and padded to 0028, the count ParseMessage reads back.
                string sOut = "";

                //MQ Listener Addr
                sOut += ((sURL.Length / 2).ToString("X2")).PadLeft(4, '0');
                sOut += sURL;
                //MQ Thread
                sOut += "0004";
                // A thread value of 123 becomes 00000123, which is the four bytes 00 00 01 23. Pop
                // reads it back as the text 00000123, and int.Parse gives 123, so the value must
                // be decimal with at most eight digits.
                sOut += msg.mqThr.PadLeft(8, '0');
                //Message
                sOut += msg.send;

                buffer = pConvertor.HexToBytes(sOut);
                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                return RESP.P_NOK;
            }
        }
        /*********************************************************************************************************/
        public RESP ParseMessage(ref string mqAddr, ref string mqThr, ref string sMessage)
        {
            int iLeng = 0;
            int iLeHex = 0;
            int iThrdLength = 0;
            try
            {
                // 32 hex digits is the smallest frame accepted. A length field that is not hex, or
                // that runs past the end, throws and is reported as P_NOK.
                if (sMessage.Length < 32)
                {
                    pLogger.ADD("W300098", "Recv Message Length Error.. Message: " + sMessage, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                    return RESP.P_NOK;
                }

                // Field lengths are byte counts, so each one is doubled to count hex digits, and
                // iLeng advances past each field in turn.
                iLeHex = Convert.ToInt32((sMessage.Substring(iLeng, 4)), 16) * 2;
                iLeng += 4;
                mqAddr = sMessage.Substring(iLeng, iLeHex);
                iLeng += iLeHex;
                // The address is returned as readable text, while mqThr stays as hex digits.
                mqAddr = pConvertor.HexToAscii(mqAddr);

                iThrdLength = Convert.ToInt32((sMessage.Substring(iLeng, 4)), 16) * 2;
                iLeng += 4;
                mqThr = sMessage.Substring(iLeng, iThrdLength);
                iLeng += iThrdLength;

                // Whatever follows the thread field is the payload, and it replaces the caller's
                // full frame in sMessage.
                sMessage = sMessage.Substring(iLeng);
                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                return RESP.P_NOK;
            }
        }


        /*********************************************************************************************************/
        public RESP Send(NTW_MESSAGE msg)
        {
            RESP resp = RESP.P_NOK;
            try
            {
                byte[] buffer = null;
                resp = PrepMessage(msg, ref buffer);
                if (resp != RESP.P_OKK)
                {
                    pLogger.ADD("W300098", "PrepMessage Error.. Message: " + msg.send, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                    return RESP.P_NOK;
                }

                // The frame is written to the body stream as raw bytes, which is why Pop and
                // MqListen read BodyStream rather than Body.
                Message ms = new Message();
                ms.BodyStream.Write(buffer, 0, buffer.Length);
                // Needs a prior Connect; with objMq null this throws and Send returns P_NOK.
                objMq.Send(ms);

                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
            }
            return RESP.P_NOK;
        }


        /*********************************************************************************************************/
        public RESP Recv(ref string sMessage)
        {
            int iThrId = 0;
            try
            {
                iThrId = Thread.CurrentThread.ManagedThreadId;

                int i = 0;
                // Polls up to 1000 times with a 5 ms sleep between tries, so Recv gives up after
                // roughly five seconds plus any time spent waiting for the lock.
                int j = 1000;

                sMessage = "";
                while ((i++) < j)
                {
                    // Takes only the entry for the calling thread's ManagedThreadId, and removes
                    // it so the same payload is never returned twice.
                    lock (MsgQueueLock)
                    {
                        if (DictionaryMqPop.ContainsKey(iThrId))
                        {
                            sMessage = DictionaryMqPop[iThrId];
                            DictionaryMqPop.Remove(iThrId);
                            break;
                        }
                    }
                    Thread.Sleep(5);
                }
                // A timeout and an empty stored payload both give P_NON.
                if (string.IsNullOrEmpty(sMessage))
                    return RESP.P_NON;

                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
            }
            return RESP.P_NOK;
        }

        /*********************************************************************************************************/
        public RESP Pop(ref string mqAddr, ref string mqThr, ref string sMessage)
        {
            RESP resp = RESP.P_NOK;
            int iThrId = 0;
            try
            {
                try
                {
                    // A zero timeout makes Receive return at once. An empty queue, a null objMq or
                    // any other receive failure surfaces as an exception and becomes P_NON.
                    byte[] resultbuffer = ReadFully(objMq.Receive(new System.TimeSpan(0)).BodyStream);
                    // BitConverter gives pairs such as 0A-FF; removing the dashes yields the plain
                    // hex string that ParseMessage expects.
                    sMessage = BitConverter.ToString(resultbuffer).Replace("-", "");
                }
                catch (Exception)
                {
                    return RESP.P_NON;
                }

                resp = ParseMessage(ref mqAddr, ref mqThr, ref sMessage);
                if (resp != RESP.P_OKK)
                {
                    pLogger.ADD("W300098", "ParseMessage Error.. Message: " + sMessage, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                    return RESP.P_NON;
                }

                // The thread field is read as decimal; a non-numeric field throws into the outer
                // catch and returns P_NOK after the message has already left the queue.
                iThrId = int.Parse(mqThr);
                lock (MsgQueueLock)
                {
                    // Only one payload per thread is kept: an unclaimed earlier payload is logged
                    // and replaced.
                    if (DictionaryMqPop.ContainsKey(iThrId))
                    {
                        pLogger.ADD("W300098", "This threads message already exist in DictionaryMqPop.. iThrId: " + iThrId.ToString(), "INF", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                        DictionaryMqPop.Remove(iThrId);
                    }
                    DictionaryMqPop[iThrId] = sMessage;
                }

                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                return RESP.P_NOK;
            }
        }
        /*********************************************************************************************************/
        public RESP MqListen(ref string mqAddr, ref string mqThr, ref string sMessage)
        {
            RESP resp = RESP.P_NOK;
            try
            {
                try
                {
                    // Receives and parses the same way as Pop, but the parts go back to the caller
                    // instead of into DictionaryMqPop, so Recv never sees these messages.
                    byte[] resultbuffer = ReadFully(objMq.Receive(new System.TimeSpan(0)).BodyStream);
                    sMessage = BitConverter.ToString(resultbuffer).Replace("-", "");
                }
                catch (Exception)
                {
                    return RESP.P_NON;
                }

                resp = ParseMessage(ref mqAddr, ref mqThr, ref sMessage);
                if (resp != RESP.P_OKK)
                {
                    pLogger.ADD("W300098", "ParseMessage Error.. Message: " + sMessage, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                    return RESP.P_NON;
                }

                return RESP.P_OKK;
            }
            catch (Exception exc)
            {
                pLogger.ADD("W300098", "Exception.Message: " + exc.Message + "Exception.StackTrace: " + exc.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                return RESP.P_NOK;
            }
        }
        /*********************************************************************************************************/
        public byte[] ReadFully(Stream stream)
        {
            // Copies in 32 KB chunks until Read returns 0, so a body of any length is read whole.
            byte[] buffer = new byte[32768];
            using (MemoryStream ms = new MemoryStream())
            {
                while (true)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                        return ms.ToArray();
                    ms.Write(buffer, 0, read);
                }
            }
        }
        #endregion
        /// <summary>
        /// Sequential layout with ByValArray fixes each name field at 21 bytes inline, giving the
        /// struct a constant marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OHsm
        {
            public long iMUID;                            //Message UID (PID - Message ID )
            public char iMsgSrc;                                 //Message Sender (R - HSM, H - HOST)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
            public byte[] sSrcHst;                //Source host name
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
            public byte[] sSrcBox;                //Source UCID/IPAD
            public long iDtsHstSnd;                       //Message H-Date
            public long iDtsHsmSnd;                       //Message R-Date
            public long iDtsHstRcv;
            public long iDtsHstTov;
            public int iThrId;                 //Message source ThreadId
            public int iMsgLen;                //Message length
            public int iMsgKey;                //Message Hash2KeyValue
        };


        /// <summary>
        /// Defaults used by Connect after the parameterless constructor; the two-argument
        /// constructor overwrites them.
        /// </summary>
        private string sMqName = "phsm_service";
        private string sHostName = "203.0.113.124";

    }
}
