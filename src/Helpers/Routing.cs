/*
 * Sends requests to two remote services. GetJsonWebResponseHERE builds a query string, GETs it
 * with a bearer token on the thread pool, retries on HTTP 429 and parses the body as JSON.
 * GetWebResponse wraps three name/value collections in a SOAP envelope, POSTs it and loads the XML
 * reply. Both methods log failures through the shared tracer and return null rather than throwing.
 * The token properties are read from settings once and can be replaced through their setters.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Xml.XPath;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;

namespace ZenreVik.Helpers
{
    class Routing
    {
        /// <summary>
        /// One tracer serves both methods for their error logs.
        /// </summary>
        static Tracer tracer = new Tracer();

        /// <summary>
        /// These values are read from application settings when the type is first used.
        /// </summary>
        internal static string HereIso_token { get; set; } = Properties.Settings.Default.Routing_HereIso_token;
        internal static string HereTransit_token { get; set; } = Properties.Settings.Default.Routing_HereTransit_token;
        internal static string HereCalculateMatrix_token { get; set; } = Properties.Settings.Default.Routing_HereCalculateMatrix_token;
        internal static string HereWaypointSequence_token { get; set; } = Properties.Settings.Default.Routing_HereWaypointSequence_token;
        internal static string HereRouting_token { get; set; } = Properties.Settings.Default.Routing_HereRouting_token;
        internal static string Spectrum { get; set; } = Properties.Settings.Default.Routing_Spectrum;

        /// <summary>
        /// GET url?k=v&amp;... with the HERE token; on HTTP 429 it waits 1 s, 2 s, ... and asks
        /// again, at most five times. Any other failure gives null.
        /// </summary>
        internal static Task<JObject> GetJsonWebResponseHERE(string url, NameValueCollection parameters)
        {
            // Pairs are written as key=value& in collection order, with values appended as given.
            StringBuilder sb = new StringBuilder();
            foreach (string key in parameters.AllKeys)
            {
                sb.Append(key + "=" + parameters[key] + "&");
            }
            // This trims the trailing '&'; an empty collection sets the length to -1, which throws
            // ArgumentOutOfRangeException before any task starts.
            sb.Length = sb.Length - 1;
            string requestUrl = url + "?" + sb;

            // The work runs through Task.Run, so the caller receives a task at once and the HTTP
            // exchange happens on the thread pool.
            return Task.Run<JObject>(async () =>
            {
                // This counts the 429 retries; the delays grow linearly at 1, 2, 3, 4 and 5
                // seconds, up to 15 seconds in all.
                int toWait = 0;
                try
                {
                    while (true)
                    {
                        // Each attempt builds a new request message, because HttpClient does not
                        // send the same message twice.
                        using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, new Uri(requestUrl)))
                        {
                            request.Headers.CacheControl = new CacheControlHeaderValue() { MaxAge = TimeSpan.FromDays(28) };
                            // The token is fetched again for each attempt.
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ZenreVik.Security.RegistrationCheck.getToken(false));
                            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                            using (HttpResponseMessage response = await Geocoder.getHttpClient().SendAsync(request))
                            {
                                // A sixth 429 fails this test and reaches the success check below,
                                // which returns null.
                                if (response.StatusCode == (HttpStatusCode)429 && toWait < 5)
                                {
                                    toWait++;
                                    await Task.Delay(toWait * 1000);
                                    continue;
                                }
                                if (!response.IsSuccessStatusCode)
                                {
                                    return null;
                                }
                                // A body that is not valid JSON throws here and ends in the catch,
                                // which returns null.
                                return JObject.Parse(await response.Content.ReadAsStringAsync());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the exception message is logged.
                    tracer.ErrorLog("Routing", e.Message);
                    return null;
                }
            });
        }

        /// <summary>
        /// Posts a Spectrum GetTravelBoundary SOAP request built from the three collections.
        /// </summary>
        internal static XPathDocument GetWebResponse(string url, NameValueCollection credentials, NameValueCollection options, NameValueCollection parameters)
        {
            // Each collection's keys become ns1 elements, placed in context, options and the
            // single row respectively, with the values inserted between the tags as given.
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"http://www.g1.com/services/GetTravelBoundary\"><SOAP-ENV:Body><ns1:GetTravelBoundaryRequest><ns1:context>");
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
            sb.Append("</ns1:row></ns1:rows></ns1:GetTravelBoundaryRequest></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            // The body is encoded to bytes first, so ContentLength counts bytes rather than
            // characters; "é", for example, takes two.
            byte[] ba = Encoding.UTF8.GetBytes(sb.ToString());

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Accept = "application/xml";
                request.ContentLength = ba.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(ba, 0, ba.Length);
                }
                // GetResponse throws WebException on an error status, so non-success replies also
                // end in the catch and return null.
                return new XPathDocument(request.GetResponse().GetResponseStream());
            }
            catch (Exception e)
            {
                tracer.ErrorLog("Routing", e.Message);
                return null;
            }
        }
    }
}
