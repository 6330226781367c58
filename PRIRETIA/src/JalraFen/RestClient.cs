/*
 * Sends one HTTPS request to a switch's REST interface and turns failures in building, sending or
 * reading into ReturnCodes.Codes values. Request builds the URL, the basic credentials and an
 * optional JSON body, and returns the whole response text. GetJson wraps Request for GET calls and
 * parses the text into a JsonElement that outlives its document. ToCode maps a WebException to a
 * code from the HTTP status or from the network failure.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace JalraFen
{
    /// <summary>
    /// HTTPS requests to a switch's REST interface with basic authentication. Each answer is a
    /// ReturnCodes.Codes and the body.
    /// </summary>
    public class RestClient
    {
        /// <summary>
        /// Returns Success with the full response text, or a failure code with a null body;
        /// exceptions other than WebException and IOException during sending propagate.
        /// </summary>
        public static (ReturnCodes.Codes, string) Request(string method, string address, string path, string username, string password, string body, int timeoutMs)
        {
            HttpWebRequest request;
            try
            {
                request = (HttpWebRequest)WebRequest.Create("https://" + address + path);
                request.Method = method;
                request.Timeout = timeoutMs;
                request.ReadWriteTimeout = timeoutMs;
                // The basic credentials are the UTF-8 bytes of "user:password", encoded in Base64.
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
                // Switches present self-signed certificates.
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            catch (Exception)
            {
                return (ReturnCodes.Codes.PreRequestError, null);
            }

            try
            {
                // A null body sends no content; ContentLength must be set before the request
                // stream is opened.
                if (body != null)
                {
                    byte[] content = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/json";
                    request.ContentLength = content.Length;
                    using (Stream s = request.GetRequestStream())
                    {
                        s.Write(content, 0, content.Length);
                    }
                }

                // A non-success HTTP status arrives as the WebException handled below.
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return (ReturnCodes.Codes.Success, reader.ReadToEnd());
                }
            }
            catch (WebException e)
            {
                return (ToCode(e), null);
            }
            catch (IOException)
            {
                // A failure while writing or reading the stream, after the request was made, gives
                // PostRequestError.
                return (ReturnCodes.Codes.PostRequestError, null);
            }
        }

        /// <summary>
        /// GET whose body must be JSON; a body that does not parse gives DataConversionError.
        /// </summary>
        public static (ReturnCodes.Codes, JsonElement) GetJson(string address, string path, string username, string password, int timeoutMs)
        {
            (ReturnCodes.Codes code, string body) = Request("GET", address, path, username, password, null, timeoutMs);
            // A failure code passes through unchanged, with an empty element.
            if (code != ReturnCodes.Codes.Success)
            {
                return (code, default(JsonElement));
            }

            try
            {
                using (JsonDocument document = JsonDocument.Parse(body))
                {
                    // Cloned because the root element is valid only while the document lives, and
                    // the document is disposed here.
                    return (code, document.RootElement.Clone());
                }
            }
            catch (JsonException)
            {
                // An empty or malformed body ends up here.
                return (ReturnCodes.Codes.DataConversionError, default(JsonElement));
            }
        }

        internal static ReturnCodes.Codes ToCode(WebException e)
        {
            // With an HTTP response, 401, 404 and 405 each get their own code, and any other
            // status gives PostRequestError.
            if (e.Response is HttpWebResponse response)
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized: return ReturnCodes.Codes.UnauthorizedError;
                    case HttpStatusCode.NotFound: return ReturnCodes.Codes.NotFoundError;
                    case HttpStatusCode.MethodNotAllowed: return ReturnCodes.Codes.MethodNotAllowedError;
                    default: return ReturnCodes.Codes.PostRequestError;
                }
            }
            // Without a response, a timeout gives TimeoutError and any other failure, such as a
            // refused connection, gives NetworkingError.
            return (e.Status == WebExceptionStatus.Timeout) ? ReturnCodes.Codes.TimeoutError : ReturnCodes.Codes.NetworkingError;
        }
    }
}
