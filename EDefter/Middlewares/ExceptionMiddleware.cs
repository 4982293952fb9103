/*
 * Wraps each non-Swagger request so that its request and response bodies are logged and any
 * exception thrown further down the pipeline becomes a JSON error response. The request stream is
 * buffered and rewound, so it can be logged and still be bound by the controller. The response
 * stream is swapped for a memory stream, so its text can be read after the controller writes it
 * and then copied to the real body. Login and password-change request bodies are masked, and the
 * two list endpoints log only their status code.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using RalraTec;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;


namespace EDefter.Middlewares
{
    public class ExceptionMiddleware
    {
        /// <summary>
        /// Next component in the pipeline, invoked once per request.
        /// </summary>
        private readonly RequestDelegate _next;

        public ExceptionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            string requestPath = context.Request.Path;

            // Swagger requests skip the logging and the exception handling as well, because the
            // try block below is never reached for them.
            if (requestPath.Contains("swagger"))
            {
                await _next(context);
                return;
            }
            context.Request.EnableBuffering();

            // Kept so the real body can be restored; downstream components write into the memory
            // stream installed below.
            var originalBodyStream = context.Response.Body;

            try
            {
                string requestBodyClear = await FormatRequest(context.Request);
                // These two request bodies carry passwords, so only a placeholder is logged for
                // them.
                if (requestPath.Contains("api/FileTransfer/UserLogin") || requestPath.Contains("api/FileTransfer/ChangeUserPass"))
                {
                    pLogger.MID("[" + requestPath + "] Request clear --> [hidden]");
                }
                else
                {
                    pLogger.MID("[" + requestPath + "] Request clear --> " + requestBodyClear); 
                }

                using (var responseBody = new MemoryStream())
                {
                    context.Response.Body = responseBody;

                    // Everything downstream writes into responseBody rather than to the client.
                    await _next(context);

                    string responseBodyClear = await FormatResponse(context.Response);
                    
                    // These endpoints return whole lists, so only the status code is logged for
                    // them.
                    if(requestPath.Contains("api/FileTransfer/GetEdefterList") || requestPath.Contains("api/FileTransfer/GetQueuedLogList"))
                    {
                        pLogger.MID("[" + requestPath + "] Response clear --> " + context.Response.StatusCode); 

                    }
                    else
                    {
                        pLogger.MID("[" + requestPath + "] Response clear --> " + responseBodyClear); 
                    }

                    // Without this copy the client would get an empty body, because the downstream
                    // output sits only in the memory stream.
                    await responseBody.CopyToAsync(originalBodyStream);
                }
            }
            catch (System.Exception ex)
            {
                // Restoring the original stream first sends the error JSON to the client and drops
                // anything already written into the memory stream.
                context.Response.Body = originalBodyStream;

                pLogger.EXCEPTION(ex);
                await HandleExceptionAsync(context, ex);
            }
        }

        private async Task<string> FormatRequest(HttpRequest request)
        {
            request.EnableBuffering();

            // A missing Content-Length converts to 0, giving an empty buffer and an empty string;
            // ReadExactlyAsync throws if the body is shorter than the declared length.
            var buffer = new byte[Convert.ToInt32(request.ContentLength)];
            await request.Body.ReadExactlyAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
            string bodyAsText = Encoding.UTF8.GetString(buffer);

            // Rewinding lets model binding read the body again from the start.
            request.Body.Position = 0;

            return bodyAsText ?? "";
        }

        /// <summary>
        /// Returns the status code and the body text joined by a colon, e.g. status 200 with body
        /// {} gives "200: {}".
        /// </summary>
        private async Task<string> FormatResponse(HttpResponse response)
        {
            //We need to read the response stream from the beginning...
            response.Body.Seek(0, SeekOrigin.Begin);

            //...and copy it into a string
            string text = await new StreamReader(response.Body).ReadToEndAsync();

            //We need to reset the reader for the response so that the client can read it.
            response.Body.Seek(0, SeekOrigin.Begin);

            //Return the string for the response, including the status code (e.g. 200, 404, 401, etc.)

            
            return $"{response.StatusCode}: {text}";

        }

        private Task HandleExceptionAsync(HttpContext context, Exception ex)
        {
            context.Response.ContentType = "application/json";
            // Errors still go out as HTTP 200, so callers detect failure by ErrorCode 1 in the
            // JSON, which carries the exception message and the GENERAL_ERROR name as UI text.
            context.Response.StatusCode = 200;

            var result = Newtonsoft.Json.JsonConvert.SerializeObject(new RalraTec.BaseEntities.ResponseBase { ErrorCode = 1, ErrorDescription = ex.Message, ErrorDescriptionUI = PMT_RETURN_CODES.GENERAL_ERROR.ToString() });
            pLogger.MID("[" + context.Request.Path + "] Response clear --> " + result); 

            return context.Response.WriteAsync(result);
        }
    }
}
