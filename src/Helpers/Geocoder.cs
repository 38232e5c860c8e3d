/*
 * Sends geocoding requests over HTTP to endpoints whose URLs come from application settings, and
 * returns XML as an XPathDocument or JSON as a JObject. Query strings and SOAP bodies are built by
 * concatenating name/value pairs without encoding or escaping them. The XML paths use
 * HttpWebRequest and block on the response. The JSON paths run on the thread pool through one
 * lazily created HttpClient shared by all calls, and one of them retries throttled requests.
 * Caught failures become a null result, and most are also written to the shared tracer.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Xml.XPath;
using System.Net.Cache;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;

namespace ZenreVik.Helpers
{
    class Geocoder
    {
        /// <summary>
        /// Static logger used by the catch blocks, so failures are logged rather than rethrown.
        /// </summary>
        static Tracer tracer = new Tracer();

        /// <summary>
        /// Endpoint settings are read once when the class is initialised and kept in these static
        /// properties, so assigning one affects all later calls.
        /// </summary>
        internal static string PDOK2017 { get; set; } = Properties.Settings.Default.Geocoder_PDOK2017;
        internal static string Here_token { get; set; } = Properties.Settings.Default.Geocoder_Here_token;
        internal static string Spectrum { get; set; } = Properties.Settings.Default.Geocoder_Spectrum;
        internal static string SpectrumJson { get; set; } = Properties.Settings.Default.Geocoder_SpectrumJson;
        internal static string HereReverse_token { get; set; } = Properties.Settings.Default.Geocoder_HereReverse_token;

        static HttpClient _httpclient = null;

        /// <summary>
        /// Creates the client on the first call and returns the same instance afterwards, so the
        /// handler and its connections are reused. The handler serves cached responses when
        /// available and uses the system default proxy if one exists.
        /// </summary>
        internal static HttpClient getHttpClient()
        {
            if (Geocoder._httpclient == null)
            {
                Geocoder._httpclient = new HttpClient(new WebRequestHandler
                {
                    CachePolicy = new System.Net.Cache.RequestCachePolicy(RequestCacheLevel.CacheIfAvailable),                  
                    Proxy = System.Net.WebRequest.DefaultWebProxy,
                    UseProxy = System.Net.WebRequest.DefaultWebProxy != null
                });
            }

            return Geocoder._httpclient;
        }

        internal static XPathDocument GetWebResponse(string url, NameValueCollection parameters)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string key in parameters.AllKeys)
            {
                sb.Append(key + "=" + parameters[key] + "&");
            }
            // Example: keys a=1 and b=2 build "a=1&b=2&", and cutting one character gives
            // "a=1&b=2". With no keys the length would become -1 and the setter throws before any
            // request is made.
            sb.Length = sb.Length - 1;
            // Create sits outside the try, so an invalid URL throws to the caller.
            var request = (HttpWebRequest)WebRequest.Create(url + "?" + sb);
            
            request.Method = "GET";

            try
            {
                // Blocks until the response arrives. HttpWebRequest reports an HTTP error status
                // as a WebException, which Result wraps; that lands in the catch and gives null.
                return new XPathDocument(Task.Factory.FromAsync<WebResponse>(request.BeginGetResponse, request.EndGetResponse, null).Result.GetResponseStream());
            }
            catch (Exception e)
            {
                tracer.ErrorLog("Geocode", e.Message);
                return null;
            }
        }

        internal static XPathDocument GetWebResponse(string url, NameValueCollection credentials, NameValueCollection options, NameValueCollection parameters)
        {
            // Each pair of each collection becomes an element named after its key, placed in the
            // context, options and row sections in that order. Values go in as given, with no XML
            // escaping.
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"http://www.g1.com/services/GeocodeAddressAllCountries\"><SOAP-ENV:Body><ns1:GeocodeAddressAllCountriesRequest><ns1:context>");
            foreach (string key in credentials.AllKeys)
            {
                sb.Append("<ns1:" + key + ">" + credentials[key] + "</ns1:" + key + ">");
            }
            sb.Append("</ns1:context><ns1:options>");
            foreach (string key in options.AllKeys)
            {
                sb.Append("<ns1:" + key + ">" + options[key] + "</ns1:" + key + ">");
            }
            sb.Append("</ns1:options><ns1:rows><ns1:row>");
            foreach (string key in parameters.AllKeys)
            {
                sb.Append("<ns1:" + key + ">" + parameters[key] + "</ns1:" + key + ">");
            }
            sb.Append("</ns1:row></ns1:rows></ns1:GeocodeAddressAllCountriesRequest></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            byte[] ba = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/xml";
            request.Accept = "application/xml";
            // The length is the UTF-8 byte count, not the character count, and it must be set
            // before the request stream is opened.
            request.ContentLength = ba.Length;
            // Writing the body happens before the try, so connection failures here reach the
            // caller rather than the log.
            Stream stream = request.GetRequestStream();
            stream.Write(ba, 0, ba.Length);
            stream.Close();

            try
            {
                return new XPathDocument(Task.Factory.FromAsync<WebResponse>(request.BeginGetResponse, request.EndGetResponse, null).Result.GetResponseStream());
            }
            catch (Exception e)
            {
                tracer.ErrorLog("Geocode", e.Message);
                return null;
            }
        }

        /// <summary>
        /// The returned task yields a JObject for a success status and null otherwise. A body that
        /// is not a JSON object makes JObject.Parse throw and the task fault.
        /// </summary>
        internal static Task<object> GetJsonWebResponse(string url, NameValueCollection parameters, NetworkCredential credentials = null)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            
            foreach (string key in parameters.AllKeys)
            {
                sb.Append(key + "=" + parameters[key] + "&");
            }
            sb.Length = sb.Length - 1;

            // NOTE: This dirty way of constructing the url is temporarily used because my url should not be escaped in any way
            url = url + "?" + sb;

            // This catch only sees exceptions thrown while scheduling the task. Errors inside the
            // lambda, such as a malformed URL or a network failure, fault the returned task and
            // reach whoever awaits it.
            try
            {
                // https://stackoverflow.com/questions/9681927/returning-value-from-task-in-c-sharp

                return Task.Run<object>(async () =>
                {                  
                    using (HttpRequestMessage request = new HttpRequestMessage
                    {
                        Method = HttpMethod.Get,
                        RequestUri = new Uri(url)
                    })
                    {
                        // Tells caches that responses up to 28 days old are acceptable.
                        request.Headers.CacheControl = new CacheControlHeaderValue() { MaxAge = TimeSpan.FromDays(28) };
                        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        if(credentials != null)
                        {
                            // Basic scheme: the ASCII bytes of "user:password" in base64. For
                            // example, user u and password p give "u:p", encoded as dTpw.
                            AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue(
                                "Basic", System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(string.Format("{0}:{1}", credentials.UserName, credentials.Password))));
                            request.Headers.Authorization = authenticationHeaderValue;
                        }

                        using (HttpResponseMessage response = await getHttpClient().SendAsync(request))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                string result = await response.Content.ReadAsStringAsync();
                                return JObject.Parse(result);
                            }
                            else
                            {
                                return null;
                            }                            
                        }
                    }
                });
            }
            catch (Exception e)
            {
                tracer.ErrorLog("Geocoding", e.Message);
            }

            return null;
        }

        static private string PostWebResponse(string url, NameValueCollection parameters)
        {
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
            webrequest.ContentType = "application/x-www-form-urlencoded";
            webrequest.Method = "POST";
            
            StringBuilder sb = new StringBuilder();
            foreach (string key in parameters.AllKeys)
            {
                sb.Append(key + "=" + parameters[key] + "&");
            }
            sb.Length = sb.Length - 1;
            byte[] ba = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            webrequest.ContentLength = ba.Length;

            using (Stream stream = webrequest.GetRequestStream())//open request for writing
            {
                stream.Write(ba, 0, ba.Length); //write the bytes
            }

            // Get the response.
            using (Stream stream = Task.Factory.FromAsync<WebResponse>(webrequest.BeginGetResponse, webrequest.EndGetResponse, null).Result.GetResponseStream())
            {
                return (new StreamReader(stream)).ReadToEnd();
            }
        }

        /// <summary>
        /// Uses the Here_token setting as the endpoint URL and sends a bearer token. The task
        /// yields a JObject for a success response and null for any failure.
        /// </summary>
        internal static Task<object> GetJsonWebResponseHERE(NameValueCollection parameters)
        {
            // Builds a fresh request for each attempt, because an HttpRequestMessage can be sent
            // only once. Any exception, including an invalid URL or a network failure, is
            // swallowed and returned as null.
            var doWebResponse = new Func<Task<HttpResponseMessage>>(async () =>
            {
                StringBuilder sb = new StringBuilder();
                foreach (string key in parameters.AllKeys)
                {
                    sb.Append(key + "=" + parameters[key] + "&");
                }
                sb.Length = sb.Length - 1;

                // NOTE: This dirty way of constructing the url is temporarily used because my url should not be escaped in any way
                string url = Here_token + "?" + sb;

                try
                {
                    using (HttpRequestMessage request = new HttpRequestMessage
                    {
                        Method = HttpMethod.Get,
                        RequestUri = new Uri(url)
                    })
                    {
                        request.Headers.CacheControl = new CacheControlHeaderValue() { MaxAge = TimeSpan.FromDays(28) };
                        // The token is fetched again on every attempt, so each retry carries
                        // whatever getToken currently returns.
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ZenreVik.Security.RegistrationCheck.getToken(false));
                        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        // Disposing the request after sending leaves the returned response usable;
                        // the code that invokes this delegate disposes the response.
                        return await getHttpClient().SendAsync(request);
                    }
                }
                catch{ }

                return null;
            });

            return Task.Run<object>(async () =>
            {
                int toWait = 0;
                
                var response = await doWebResponse.Invoke();
                if (response == null) { return null; }

                // A throttled request waits 1 s, 2 s, ... and gives up after five waits (15 s).
                while (response != null && response.StatusCode == (HttpStatusCode)429 && toWait < 5)
                {
                    toWait++;
                    await Task.Delay(toWait * 1000);
                    
                    // The throttled response is released before the next attempt. A retry that
                    // fails to send yields null and ends the loop.
                    response.Dispose();
                    response = await doWebResponse.Invoke();
                }

                // If the response after the fifth wait is still 429, it is not a success and the
                // task yields null.
                if (response == null) { return null; }

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    response.Dispose();
                    return JObject.Parse(result);
                }
                else
                {
                    response.Dispose();
                    return null;
                }
            });
        }
    }
}
