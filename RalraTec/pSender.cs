/*
 * Sends outbound HTTP calls of several kinds. There are JSON posts to a REST base URL, SMS and
 * notification posts to the base address in the SolvaBexURL app setting, generic requests that
 * report the HTTP status through a ref parameter, and push messages to the FCM send endpoint.
 * Settings come from pUtil.GetConfigStr and GetConfigInt, and failures are logged through pLogger.
 * sendFireBaseNotification retries sendNotification up to five times. The ExecuteHttpRequest pair
 * turn exceptions into a message string plus a status code, while the HttpPostJson overloads and
 * sendNotification let exceptions reach their caller.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.IO;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Text;
using System.Collections.Generic;
using RalraTec.Entities;
using RalraTec.Entities.FCM;
using System.Messaging;
using RalraTec.HelperEntities.FCM;

namespace RalraTec
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state of their own;
    /// ExecuteHttpRequest does change the process-wide ServicePointManager protocol setting.
    /// </summary>
    public class pSender
    {
       /// <param name="url">sorgunun gideceği URL</param>
       /// <param name="method">Rest Methodu</param>
       /// <param name="json">Json Formatında Mesaj</param>
        public static string HttpPostJson(string url, string method, string json)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url + "/" + method);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            // The writer is disposed before GetResponse, which flushes the JSON body and closes
            // the request stream; without that the request would not be complete.
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(json);
            }

            // A 4xx or 5xx status makes GetResponse throw a WebException, which is not caught
            // here, so the returned text is always a success body.
            HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var result = streamReader.ReadToEnd();
                return result;
            }
        }

        public static string HttpPostJson(string url, string method, string json,string bearerToken)
        {
             return HttpPostJson(url, method, json,new Dictionary<string, string> { { "Authorization", "Bearer " + bearerToken } });
        }

        /// <summary>
        /// Headers must be added before GetRequestStream, because they can't change once the body
        /// stream is open; restricted headers such as Content-Type make Headers.Add throw and must
        /// go through their properties.
        /// </summary>
        public static string HttpPostJson(string url, string method, string json,Dictionary<string,string> headers)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url + "/" + method);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";

            foreach(var header in headers)
            {
                httpWebRequest.Headers.Add(header.Key, header.Value);
            }
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(json);
            }

            HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var result = streamReader.ReadToEnd();
                return result;
            }
        }
        /// <summary>
        /// Fills the credential fields from the SolvaBex* app settings, overwriting whatever the
        /// caller set, then posts to SendAndSaveSMS. It returns true once the post completes,
        /// without looking at the response status. It returns false only when an exception is
        /// thrown.
        /// </summary>
        public static bool SMSSender(SMSObject _smsobject)
        {
            try
            {
                _smsobject.apiKey = pUtil.GetConfigStr("SolvaBexApiKey", "");
                _smsobject.apiPass = pUtil.GetConfigStr("SolvaBexApiPass", "");
                _smsobject.clientName = pUtil.GetConfigStr("SolvaBexName", "");
                _smsobject.clientPass = pUtil.GetConfigStr("SolvaBexPass", "");
                _smsobject.activationDate = "";
                _smsobject.uniqueId = Guid.NewGuid().ToString();
                using HttpClient client = new HttpClient();
                // A missing SolvaBexURL gives an empty string, which the Uri constructor rejects
                // by throwing, so the catch returns false.
                client.BaseAddress = new Uri(pUtil.GetConfigStr("SolvaBexURL", ""));
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var response = client.PostAsJsonAsync("SendAndSaveSMS", _smsobject).Result;
                return true;
            }
            catch (Exception ex)
            {
                pLogger.EXC(" Solvabex Servisine erisilemiyor." + pUtil.GetConfigStr("SolvaBexURL", ""), ex, "SMSSender");
                pLogger.FLUSH();
                return false;
            }
        }
        public static void EmailSender()
        {

        }

        /// <summary>
        /// Uses the same SolvaBexURL base as SMSSender. Errors are logged and swallowed, so the
        /// caller never learns whether the notification went out.
        /// </summary>
        public static void NotificationSender(FCMSession fCMSessionobject)
        {
            try
            {
                using HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(pUtil.GetConfigStr("SolvaBexURL", ""));
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Only a thrown exception, such as a connection failure or an empty SolvaBexURL,
                // reaches the catch; an error status from the service is not treated as a failure.
                var response = client.PostAsJsonAsync("SendAndSaveNotification", fCMSessionobject).Result;
            }
            catch (Exception ex)
            {
                pLogger.EXC("TEST1", ex, "NotificationSender");
            }

        }



        /// <summary>
        /// Returns the response body, or the exception message on failure, and writes the status to
        /// statusCode. A body is sent only when method is exactly "POST" (case-sensitive), and only
        /// then is TIMEOUT applied, read in seconds: 30 gives 30000 ms, and a missing or
        /// non-numeric value gives 60000 ms.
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
                // This setting is process-wide, so it applies to later connections from anywhere
                // in the application, not just this request.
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
                // GetResponse throws on 4xx and 5xx statuses as well as on network failures, so
                // statusCode is set here only for success statuses.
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
                // If the server answered, its status is kept; with no response (timeout, DNS or
                // connection failure) the cast gives null, the property access throws, and
                // RequestTimeout is reported instead.
                try
                { statusCode = (ex.Response as HttpWebResponse).StatusCode; }
                catch { statusCode = HttpStatusCode.RequestTimeout; }
                ex.Response?.Dispose();
            }
            catch (Exception ex)
            {
                result = ex.Message;
                // Any other failure, such as a malformed URL or a null postData on POST, is
                // reported as BadRequest.
                statusCode = HttpStatusCode.BadRequest;
            }
            finally
            {
            }
            return result;
        }

        /// <summary>
        /// Follows the same flow as ExecuteHttpRequest, but the caller gives timeout in
        /// milliseconds and it applies to every method. The proxy is cleared, so the request
        /// connects directly, and the process-wide TLS setting is left alone.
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
        /// Tries up to five times and stops at the first true. A false result waits 2 seconds
        /// before the next try, so five false results take 10 seconds; an exception is logged and
        /// retried at once. The caller is not told whether any attempt succeeded.
        /// </summary>
        public static void sendFireBaseNotification(string ServerId, string ClientId, string Type, string data)
        {
            int i = 0;
            while (i < 5)
            {
                try
                {
                    if (sendNotification(ServerId, ClientId, Type, data))
                        break;
                    else
                        Thread.Sleep(2000);
                }
                catch (Exception ex)
                {
                    pLogger.EXC("", ex, "sendFireBaseNotification");
                }
                i++;
            }
        }

        /// <summary>
        /// Returns true unless the response body deserializes to null or reports a success count of
        /// "0". HTTP and JSON errors are thrown, not returned as false.
        /// </summary>
        public static bool sendNotification(string ServerId, string ClientId, string Type, string data)
        {
            string result = "-1";
            string applicationID = "https://fcm.googleapis.com/fcm/send";

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(applicationID);

            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, "key=" + ServerId);
            httpWebRequest.Method = "POST";
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {

                // ClientId and Type are put inside quotes unescaped, so they must not contain
                // quotes or backslashes; data is inserted bare as Message, so it must already be a
                // JSON value such as an object or a quoted string.
                string json = "{\"to\":\"" + ClientId + "\",\"data\":{\"pushType\":\"troyHCE\",\"Header\":\"TROYHCE\",\"Type\":\"" + Type + "\",\"Message\":" + data + "},\"android\":{\"priority\":\"high\"},\"webpush\": { \"headers\": {\"Urgency\": \"high\"}}}";
                pLogger.DBG("Firebase Massage: " + json, "sendNotification", Log.LogType.CONSOLE_FILE_FLUSH);
                streamWriter.Write(json);
                streamWriter.Flush();
            }

            HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                result = streamReader.ReadToEnd();
                pLogger.DBG("Firebase result : " + result, "sendNotification", Log.LogType.CONSOLE_FILE_FLUSH);
                FireBaseResponse fireBaseResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<FireBaseResponse>(result);
                if (fireBaseResponse == null)
                {
                    pLogger.ERR("FireBaseResponse data is null", "sendNotification");
                    return false;
                }


                // The count is compared as text, so only exactly "0" means failure; any other
                // value, including a missing (null) count, returns true.
                if (fireBaseResponse.SuccessCount == "0")
                {
                    pLogger.DBG("FireBaseResponse Success Count 0", "sendNotification", Log.LogType.CONSOLE_FILE_FLUSH);
                    if (fireBaseResponse.Results != null)
                        pLogger.DBG("FireBaseResponse Error: " + fireBaseResponse.Results[0].Error, "sendNotification", Log.LogType.CONSOLE_FILE_FLUSH);
                    return false;
                }
                else
                    return true;
            }
        }
    }
}
