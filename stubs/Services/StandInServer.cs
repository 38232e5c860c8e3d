// Stand-in for the web services the add-in calls (registration SOAP, HERE, PDOK, Spectrum, IP echo): replies computed from the request and gazetteer.csv.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Services
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new StandInServer().Start(int.Parse(args[0]));
            Console.WriteLine("Service stand-in listening on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    class Address
    {
        public int Id;
        public string Street, Number, Zip, City, Province, Country;
        public double Lat, Lon, X, Y;
        public HashSet<string> Tokens;
        public string HouseDigits { get { return Regex.Match(Number, @"^\d*").Value; } }
        public string HouseLetter { get { return Number.Substring(HouseDigits.Length); } }
        public string Label { get { return Street + " " + Number + ", " + Zip + " " + City + ", Nederland"; } }
    }

    class Reply
    {
        public int Status = 200;
        public string Type;
        public byte[] Body;
    }

    public class StandInServer
    {
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;
        static readonly HashSet<string> Ignored = new HashSet<string> { "nl", "nld", "nederland", "netherlands", "the" };
        const string RegNs = "https://services.registration.example/RegistrationService/";
        /// <summary>What GetMessage answers at the add-in's start (none by default).</summary>
        public static string Message = "";
        HttpListener listener;
        List<Address> gazetteer;
        readonly Dictionary<string, byte[]> pngs = new Dictionary<string, byte[]>();

        public void Start(int port)
        {
            gazetteer = LoadGazetteer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gazetteer.csv"));
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        static List<Address> LoadGazetteer(string file)
        {
            return File.ReadAllLines(file).Skip(1).Where(l => l.Trim().Length > 0).Select((l, i) =>
            {
                var f = l.Split(',');
                var a = new Address { Id = i + 1, Street = f[0], Number = f[1], Zip = f[2], City = f[3], Province = f[4], Country = f[5], Lat = D(f[6]), Lon = D(f[7]), X = D(f[8]), Y = D(f[9]) };
                a.Tokens = new HashSet<string>(Tokens(string.Join(" ", a.Street, a.Number, a.HouseDigits, a.Zip, a.Zip.Replace(" ", ""), a.City, a.Province)));
                return a;
            }).ToList();
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                string body = ctx.Request.HasEntityBody ? new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd() : "";
                reply = Dispatch(ctx.Request, ctx.Request.Url.AbsolutePath.ToLowerInvariant(), Query(ctx.Request.RawUrl), body)
                    ?? new Reply { Status = 404, Type = "text/plain", Body = Encoding.UTF8.GetBytes("Not found") };
            }
            catch (Exception e)
            {
                reply = new Reply { Status = 500, Type = "text/plain", Body = Encoding.UTF8.GetBytes(e.Message) };
            }
            try
            {
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = reply.Type;
                ctx.Response.ContentLength64 = reply.Body.Length;
                ctx.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                ctx.Response.Close();
            }
            catch { }
        }

        Reply Dispatch(HttpListenerRequest req, string path, NameValueCollection q, string body)
        {
            string request = (q["request"] ?? "").ToLowerInvariant();
            string ip = req.RemoteEndPoint.Address.ToString();
            if (path.EndsWith("/registrationservice.asmx")) return Registration(req.Headers["SOAPAction"], body);
            if (path.EndsWith("/services/gettravelboundary")) return TravelBoundary(body);
            if (path.EndsWith("/services/geocodeaddressallcountries")) return SpectrumSoap(body);
            if (path.EndsWith("/geocodeaddressallcountries/results.json")) return SpectrumJson(q);
            if (path.EndsWith("/v1/geocode")) return HereGeocode(q);
            if (path.EndsWith("/locatieserver/search/v3_1/free")) return Pdok(q, req.Headers["Accept"] ?? "");
            if (path.EndsWith("/reversegeocode.json")) return Reverse(q);
            if (path.EndsWith("/v8/isolines")) return Isoline(q);
            if (path.EndsWith("/isochrone.json")) return Transit(q);
            if (path.EndsWith("/calculatematrix.json")) return Matrix(q);
            if (path.EndsWith("/findsequence.json")) return Sequence(q);
            if (path.EndsWith("/v8/routes")) return Routes(q);
            if (request == "getcapabilities" && path.Contains("/wmts")) return Capabilities(req.Url, path);
            if (request == "getfeatureinfo") return FeatureInfo(q);
            if (request == "getfeature") return Parcel(q);
            if (request == "getmap" || request == "gettile" || path.Contains("/wmts/") || path.Contains("/mc/") || path.Contains("/tiles/256/"))
                return Png(path + " " + (q["layers"] ?? q["layer"]) + " " + q["style"], I(q["width"] ?? "256"), I(q["height"] ?? "256"), (q["transparent"] ?? "").ToLowerInvariant() == "true");
            if (path.StartsWith("/checkip")) return Text("Current IP Address: " + ip);
            if (path == "/") return Text(ip + "\n");
            return null;
        }

        // ---- request helpers

        static NameValueCollection Query(string rawUrl)
        {
            var q = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            int i = rawUrl.IndexOf('?');
            if (i < 0) return q;
            foreach (var part in rawUrl.Substring(i + 1).Split('&').Where(p => p.Length > 0))
            {
                int e = part.IndexOf('=');
                q.Add(Unescape(e < 0 ? part : part.Substring(0, e)), e < 0 ? "" : Unescape(part.Substring(e + 1)));
            }
            return q;
        }

        static string Unescape(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
        static double D(string s) { return double.Parse(s.Trim(), IC); }
        static int I(string s) { return (int)D(s); }
        static string F(double d) { return d.ToString("0.######", IC); }

        static string Field(string xml, string name)
        {
            var m = Regex.Match(xml, @"<(?:[\w.-]+:)?" + Regex.Escape(name) + @"(?:\s[^>]*)?>([^<]*)<");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        // "lat,lng", "id;lat,lng" or "geo!lat,lng" -> { lat, lng }
        static double[] LatLng(string s)
        {
            var m = Regex.Match(s ?? "", @"(-?\d+(?:\.\d+)?),(-?\d+(?:\.\d+)?)[^;]*$");
            return m.Success ? new[] { D(m.Groups[1].Value), D(m.Groups[2].Value) } : null;
        }

        static IEnumerable<string> Tokens(string s)
        {
            return Regex.Split((s ?? "").ToLowerInvariant(), "[^a-z0-9]+").Where(t => t.Length > 0 && !Ignored.Contains(t));
        }

        /// <summary>
        /// Addresses come only from the local gazetteer file, and one is found only when every
        /// query token is among its own tokens. A misspelt word, or a token the file lacks, gives
        /// no result, whereas the real geocoders match loosely and rank their hits.
        /// </summary>
        List<Address> Find(string text)
        {
            var t = Tokens(text).ToList();
            return t.Count == 0 ? new List<Address>() : gazetteer.Where(a => t.All(a.Tokens.Contains)).ToList();
        }

        Address Nearest(double lat, double lng)
        {
            return gazetteer.OrderBy(a => Distance(lat, lng, a.Lat, a.Lon)).First();
        }

        static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        // metres per second for a HERE/Spectrum mode text
        static double Speed(string mode)
        {
            // Travel costs throughout this server are straight-line great-circle distance divided
            // by one of these fixed speeds, with no road network or traffic. For example, 10 km by
            // car takes 10000 / (50 / 3.6) = 720 s.
            mode = (mode ?? "").ToLowerInvariant();
            if (mode.Contains("pedestrian")) return 5 / 3.6;
            if (mode.Contains("bicycle")) return 15 / 3.6;
            if (mode.Contains("publictransport") || mode.Contains("transit")) return 30 / 3.6;
            return 50 / 3.6;
        }

        static List<double[]> Circle(double lat, double lng, double radius)
        {
            var pts = new List<double[]>();
            for (int i = 0; i <= 36; i++)
            {
                double a = (i % 36) * 10 * Math.PI / 180, d = radius / 6371000;
                pts.Add(new[] { lat + d * Math.Cos(a) * 180 / Math.PI, lng + d * Math.Sin(a) * 180 / Math.PI / Math.Cos(lat * Math.PI / 180) });
            }
            return pts;
        }

        // HERE flexible polyline, precision 5, no third dimension
        const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

        internal static string EncodePolyline(IEnumerable<double[]> points)
        {
            var sb = new StringBuilder();
            Varint(sb, 1);
            Varint(sb, 5);
            long lastLat = 0, lastLng = 0;
            foreach (var p in points)
            {
                long lat = (long)Math.Round(p[0] * 1e5, MidpointRounding.AwayFromZero), lng = (long)Math.Round(p[1] * 1e5, MidpointRounding.AwayFromZero);
                Signed(sb, lat - lastLat);
                Signed(sb, lng - lastLng);
                lastLat = lat;
                lastLng = lng;
            }
            return sb.ToString();
        }

        static void Varint(StringBuilder sb, long v)
        {
            for (; v > 0x1F; v >>= 5) sb.Append(Alphabet[(int)((v & 0x1F) | 0x20)]);
            sb.Append(Alphabet[(int)v]);
        }

        static void Signed(StringBuilder sb, long v)
        {
            v <<= 1;
            Varint(sb, v < 0 ? ~v : v);
        }

        static string Now(DateTime t) { return t.ToString("yyyy-MM-dd'T'HH:mm:sszzz", IC); }

        static Reply Json(JToken j) { return new Reply { Type = "application/json; charset=utf-8", Body = new UTF8Encoding(false).GetBytes(j.ToString(Newtonsoft.Json.Formatting.None)) }; }
        static Reply Xml(string x) { return new Reply { Type = "text/xml; charset=utf-8", Body = new UTF8Encoding(false).GetBytes(x) }; }
        static Reply Text(string t) { return new Reply { Type = "text/plain; charset=utf-8", Body = new UTF8Encoding(false).GetBytes(t) }; }

        static string Soap(string inner)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>" + inner + "</soap:Body></soap:Envelope>";
        }

        // ---- registration: a licence server that always refuses

        static Reply Registration(string action, string body)
        {
            string op = (action ?? "").Trim('"');
            op = op.Length > 0 ? op.Substring(op.LastIndexOf('/') + 1) : Regex.Match(body, @"<(?:soap:)?Body[^>]*>\s*<(?:[\w-]+:)?(\w+)").Groups[1].Value;
            string result;
            switch (op)
            {
                case "RegisterInstallation":
                    result = "The licence key '" + (Field(body, "strAppID") ?? "").Replace(";", "") + "' is not registered for " + (Field(body, "strComputerName") ?? "this computer") + ".";
                    break;
                case "TransferLicense": result = "LicenseNotFound"; break;
                case "SetCountry": result = "false"; break;
                case "GetValidDate": result = "0001-01-01T00:00:00"; break;
                case "GetCurrentDate": result = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss", IC); break;
                case "GetService": result = "-1"; break;
                case "GetGeocodes":
                case "GetExportGeocodes":
                case "GetMaxGeocodes":
                case "GetMaxExportGeocodes":
                case "GetRouting":
                case "GetPlots": result = "0"; break;
                case "GetTrial": result = "NoTrial"; break;
                case "GetMessage": result = Message; break;
                case "setError": return Xml(Soap("<setErrorResponse xmlns=\"" + RegNs + "\" />"));
                default: result = ""; break;
            }
            return Xml(Soap("<" + op + "Response xmlns=\"" + RegNs + "\"><" + op + "Result>" + SecurityElement.Escape(result) + "</" + op + "Result></" + op + "Response>"));
        }

        // ---- geocoding

        Reply HereGeocode(NameValueCollection q)
        {
            string text = (q["q"] ?? "") + " " + string.Join(" ", (q["qq"] ?? "").Split(';').Select(p => p.Substring(p.IndexOf('=') + 1)));
            var items = new JArray(Find(text).Take(q["limit"] != null ? I(q["limit"]) : 20).Select(a => new JObject
            {
                ["title"] = a.Label,
                ["id"] = "here:af:streetsection:gazetteer" + a.Id,
                ["resultType"] = "houseNumber",
                ["houseNumberType"] = "PA",
                ["address"] = new JObject { ["label"] = a.Label, ["countryCode"] = a.Country, ["countryName"] = "Nederland", ["state"] = a.Province, ["county"] = a.City, ["city"] = a.City, ["street"] = a.Street, ["postalCode"] = a.Zip, ["houseNumber"] = a.Number },
                ["position"] = new JObject { ["lat"] = a.Lat, ["lng"] = a.Lon },
                ["access"] = new JArray(new JObject { ["lat"] = a.Lat, ["lng"] = a.Lon }),
                ["scoring"] = new JObject { ["queryScore"] = 1.0 }
            }));
            return Json(new JObject { ["items"] = items });
        }

        Reply Pdok(NameValueCollection q, string accept)
        {
            var found = Find(q["q"]).Take(q["rows"] != null ? I(q["rows"]) : 10).ToList();
            if (accept.Contains("json") || (q["wt"] ?? "") == "json")
            {
                var docs = new JArray(found.Select(a =>
                {
                    var d = new JObject
                    {
                        ["type"] = "adres",
                        ["bron"] = "BAG",
                        ["id"] = "adr-gazetteer" + a.Id,
                        ["weergavenaam"] = a.Street + " " + a.Number + ", " + a.Zip.Replace(" ", "") + " " + a.City,
                        ["straatnaam"] = a.Street,
                        ["huisnummer"] = I(a.HouseDigits),
                        ["huis_nlt"] = a.Number,
                        ["postcode"] = a.Zip.Replace(" ", ""),
                        ["woonplaatsnaam"] = a.City,
                        ["gemeentenaam"] = a.City,
                        ["provincienaam"] = a.Province,
                        ["centroide_ll"] = "POINT(" + F(a.Lon) + " " + F(a.Lat) + ")",
                        ["centroide_rd"] = "POINT(" + F(a.X) + " " + F(a.Y) + ")",
                        ["score"] = 10.0
                    };
                    if (a.HouseLetter.Length > 0) d["huisletter"] = a.HouseLetter;
                    return d;
                }));
                return Json(new JObject { ["response"] = new JObject { ["numFound"] = docs.Count, ["start"] = 0, ["maxScore"] = 10.0, ["numFoundExact"] = true, ["docs"] = docs } });
            }
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><xls:GeocodeResponse xmlns:xls=\"http://www.opengis.net/xls\" xmlns:gml=\"http://www.opengis.net/gml\"><xls:GeocodeResponseList numberOfGeocodedAddresses=\"" + found.Count + "\">");
            foreach (var a in found)
            {
                sb.Append("<xls:GeocodedAddress><gml:Point srsName=\"EPSG:28992\"><gml:pos dimension=\"2\">" + F(a.X) + " " + F(a.Y) + "</gml:pos></gml:Point><xls:Address countryCode=\"NL\"><xls:StreetAddress><xls:Building number=\"" + a.HouseDigits + "\"");
                if (a.HouseLetter.Length > 0) sb.Append(" subdivision=\"" + a.HouseLetter + "\"");
                sb.Append("/><xls:Street>" + SecurityElement.Escape(a.Street) + "</xls:Street></xls:StreetAddress><xls:Place type=\"MunicipalitySubdivision\">" + SecurityElement.Escape(a.City) + "</xls:Place><xls:Place type=\"Municipality\">" + SecurityElement.Escape(a.City) + "</xls:Place><xls:Place type=\"CountrySubdivision\">" + a.Province + "</xls:Place><xls:PostalCode>" + a.Zip.Replace(" ", "") + "</xls:PostalCode></xls:Address></xls:GeocodedAddress>");
            }
            return Xml(sb.Append("</xls:GeocodeResponseList></xls:GeocodeResponse>").ToString());
        }

        /// <summary>
        /// An empty country, or one of the Dutch names in Ignored, counts as the Netherlands; any
        /// other country gets no geocoding results at all.
        /// </summary>
        static bool Dutch(string country)
        {
            return string.IsNullOrWhiteSpace(country) || Ignored.Contains(country.Trim().ToLowerInvariant());
        }

        Reply SpectrumJson(NameValueCollection q)
        {
            var found = Dutch(q["Data.Country"]) ? Find(q["Data.AddressLine1"] + " " + q["Data.City"] + " " + q["Data.PostalCode"]) : new List<Address>();
            return Json(new JObject { ["Output"] = new JArray(found.Select(a => new JObject
            {
                ["Status"] = "",
                ["Latitude"] = a.Lat,
                ["Longitude"] = a.Lon,
                ["AddressLine1"] = a.Street + " " + a.Number,
                ["StreetName"] = a.Street,
                ["HouseNumber"] = a.Number,
                ["City"] = a.City,
                ["StateProvince"] = a.Province,
                ["PostalCode"] = a.Zip,
                ["Country"] = a.Country,
                ["Geocoder.MatchCode"] = "S8HPNTSC-A",
                ["LocationPrecision"] = 1
            })) });
        }

        Reply SpectrumSoap(string body)
        {
            var found = Dutch(Field(body, "Country")) ? Find(Field(body, "AddressLine1") + " " + Field(body, "City") + " " + Field(body, "PostalCode")) : new List<Address>();
            var rows = string.Concat(found.Select(a => "<ns2:row><Latitude>" + F(a.Lat) + "</Latitude><Longitude>" + F(a.Lon) + "</Longitude><Geocoder.MatchCode>S8HPNTSC-A</Geocoder.MatchCode><AddressLine1>" + SecurityElement.Escape(a.Street + " " + a.Number) + "</AddressLine1><City>" + SecurityElement.Escape(a.City) + "</City><PostalCode>" + a.Zip + "</PostalCode><Country>" + a.Country + "</Country></ns2:row>"));
            return Xml(Soap("<ns2:GeocodeAddressAllCountriesResponse xmlns:ns2=\"http://www.g1.com/services/GeocodeAddressAllCountries\"><ns2:rows>" + rows + "</ns2:rows></ns2:GeocodeAddressAllCountriesResponse>"));
        }

        /// <summary>
        /// The nearest gazetteer address is returned however far away it is, with no search radius.
        /// </summary>
        Reply Reverse(NameValueCollection q)
        {
            var p = LatLng(q["prox"] ?? q["at"]);
            var a = Nearest(p[0], p[1]);
            var result = new JObject
            {
                ["Relevance"] = 1.0,
                ["Distance"] = Math.Round(Distance(p[0], p[1], a.Lat, a.Lon), 1),
                ["MatchLevel"] = "houseNumber",
                ["Location"] = new JObject
                {
                    ["LocationId"] = "gazetteer" + a.Id,
                    ["LocationType"] = "point",
                    ["DisplayPosition"] = new JObject { ["Latitude"] = a.Lat, ["Longitude"] = a.Lon },
                    ["Address"] = new JObject { ["Label"] = a.Label, ["Country"] = a.Country, ["State"] = a.Province, ["County"] = a.City, ["City"] = a.City, ["District"] = "", ["Street"] = a.Street, ["HouseNumber"] = a.Number, ["PostalCode"] = a.Zip }
                }
            };
            return Json(new JObject { ["Response"] = new JObject { ["MetaInfo"] = new JObject { ["Timestamp"] = Now(DateTime.Now) }, ["View"] = new JArray(new JObject { ["_type"] = "SearchResultsViewType", ["ViewId"] = 0, ["Result"] = new JArray(result) }) } });
        }

        // ---- routing

        Reply Isoline(NameValueCollection q)
        {
            string key = q["origin"] != null ? "origin" : "destination";
            var p = LatLng(q[key]);
            bool distance = (q["range[type]"] ?? "time").ToLowerInvariant() == "distance";
            double speed = Speed(q["transportMode"]);
            // Each isoline is a closed circle of 37 points (the first repeated) around the place,
            // instead of an area reachable along roads. Its radius is the range in metres, or the
            // range in seconds times the speed; 600 s by bicycle gives 600 × 15 / 3.6 ≈ 2500 m.
            var isolines = new JArray((q["range[values]"] ?? "").Split(',').Where(v => v.Trim().Length > 0).Select(v => new JObject
            {
                ["range"] = new JObject { ["type"] = distance ? "distance" : "time", ["value"] = I(v) },
                ["polygons"] = new JArray(new JObject { ["outer"] = EncodePolyline(Circle(p[0], p[1], distance ? D(v) : D(v) * speed)) })
            }));
            var place = new JObject { ["place"] = new JObject { ["type"] = "place", ["location"] = new JObject { ["lat"] = p[0], ["lng"] = p[1] } } };
            return Json(new JObject { [key == "origin" ? "departure" : "arrival"] = place, ["isolines"] = isolines });
        }

        /// <summary>
        /// Stops are gazetteer addresses taken in order of distance, each reached in 300 s plus the
        /// straight-line distance at 30 km/h, and the list ends at the first one reaching max_dur
        /// minutes. For example, 1 km gives 300 + 120 = 420 s, listed only if max_dur exceeds 7.
        /// The x parameter is read as latitude and y as longitude.
        /// </summary>
        Reply Transit(NameValueCollection q)
        {
            double lat = D(q["x"]), lng = D(q["y"]), max = D(q["max_dur"] ?? "0") * 60, speed = Speed("transit");
            var dest = new JArray();
            foreach (var a in gazetteer.OrderBy(a => Distance(lat, lng, a.Lat, a.Lon)))
            {
                double dist = Distance(lat, lng, a.Lat, a.Lon), seconds = 300 + dist / speed;
                if (seconds >= max) break;
                var t = TimeSpan.FromSeconds(seconds);
                dest.Add(new JObject
                {
                    ["@duration"] = "PT" + (int)t.TotalHours + "H" + t.Minutes + "M",
                    ["Stn"] = new JObject { ["@distance"] = (int)dist, ["@name"] = a.Street + " (" + a.City + ")", ["@x"] = F(a.Lon), ["@y"] = F(a.Lat), ["@id"] = a.Id.ToString(IC) }
                });
            }
            return Json(new JObject { ["Res"] = new JObject { ["Isochrone"] = new JObject { ["max_dur"] = q["max_dur"], ["time"] = q["time"], ["IsoDest"] = dest } } });
        }

        static SortedDictionary<int, double[]> Numbered(NameValueCollection q, string prefix)
        {
            var d = new SortedDictionary<int, double[]>();
            foreach (string k in q.AllKeys.Where(k => k != null && Regex.IsMatch(k, "^" + prefix + @"\d+$", RegexOptions.IgnoreCase)))
                d[int.Parse(k.Substring(prefix.Length), IC)] = LatLng(q[k]);
            return d;
        }

        /// <summary>
        /// Every start is paired with every destination. Each entry gives straight-line metres and
        /// that distance over the mode's speed in seconds, and base and travel time are equal
        /// because no traffic is modelled.
        /// </summary>
        Reply Matrix(NameValueCollection q)
        {
            double speed = Speed(q["mode"]);
            var entries = new JArray();
            foreach (var s in Numbered(q, "start"))
                foreach (var d in Numbered(q, "destination"))
                {
                    double dist = Distance(s.Value[0], s.Value[1], d.Value[0], d.Value[1]);
                    entries.Add(new JObject
                    {
                        ["StartIndex"] = s.Key,
                        ["DestinationIndex"] = d.Key,
                        ["Route"] = new JObject { ["Summary"] = new JObject { ["Distance"] = Math.Round(dist), ["BaseTime"] = Math.Round(dist / speed), ["TravelTime"] = Math.Round(dist / speed) } }
                    });
                }
            return Json(new JObject { ["Response"] = new JObject { ["MatrixEntry"] = entries } });
        }

        /// <summary>
        /// Waypoints are ordered greedily, each next one being the nearest unvisited waypoint to
        /// the last, rather than by an optimised tour. The end waypoint, when given, is appended
        /// after all destinations.
        /// </summary>
        Reply Sequence(NameValueCollection q)
        {
            double speed = Speed(q["mode"]);
            Func<string, KeyValuePair<string, double[]>> wp = v => new KeyValuePair<string, double[]>(v.Split(';')[0], LatLng(v));
            var order = new List<KeyValuePair<string, double[]>> { wp(q["start"]) };
            var open = q.AllKeys.Where(k => k != null && Regex.IsMatch(k, @"^destination\d+$", RegexOptions.IgnoreCase)).Select(k => wp(q[k])).ToList();
            while (open.Count > 0)
            {
                var last = order[order.Count - 1].Value;
                var next = open.OrderBy(w => Distance(last[0], last[1], w.Value[0], w.Value[1])).First();
                order.Add(next);
                open.Remove(next);
            }
            if (q["end"] != null) order.Add(wp(q["end"]));
            var links = new JArray();
            double total = 0;
            for (int i = 1; i < order.Count; i++)
            {
                double dist = Math.Round(Distance(order[i - 1].Value[0], order[i - 1].Value[1], order[i].Value[0], order[i].Value[1]));
                total += dist;
                links.Add(new JObject { ["fromWaypoint"] = order[i - 1].Key, ["toWaypoint"] = order[i].Key, ["distance"] = dist, ["time"] = Math.Round(dist / speed), ["rest"] = 0.0, ["waiting"] = 0.0 });
            }
            var waypoints = new JArray(order.Select((w, i) => new JObject { ["id"] = w.Key, ["lat"] = w.Value[0], ["lng"] = w.Value[1], ["sequence"] = i, ["estimatedArrival"] = null, ["estimatedDeparture"] = null, ["fulfilledConstraints"] = new JArray() }));
            var result = new JObject { ["waypoints"] = waypoints, ["distance"] = total.ToString(IC), ["time"] = Math.Round(total / speed).ToString(IC), ["interconnections"] = links, ["description"] = "Targeted best time; without traffic" };
            return Json(new JObject { ["results"] = new JArray(result), ["errors"] = new JArray(), ["processingTimeDesc"] = "1ms", ["responseCode"] = "200", ["warnings"] = null, ["requestId"] = null });
        }

        /// <summary>
        /// Each section is a straight line between consecutive points, drawn as 11 evenly spaced
        /// points, with its length the rounded great-circle distance. Departure times chain, so
        /// each section starts when the previous one arrives.
        /// </summary>
        Reply Routes(NameValueCollection q)
        {
            string mode = q["transportMode"] ?? "car";
            double speed = Speed(mode);
            var points = new List<double[]> { LatLng(q["origin"]) };
            foreach (var v in q.GetValues("via") ?? new string[0]) points.Add(LatLng(v));
            points.Add(LatLng(q["destination"]));
            DateTime t;
            if (!DateTime.TryParse(q["departureTime"], IC, DateTimeStyles.None, out t)) t = DateTime.Now;
            var sections = new JArray();
            for (int i = 1; i < points.Count; i++)
            {
                double[] a = points[i - 1], b = points[i];
                double dist = Math.Round(Distance(a[0], a[1], b[0], b[1])), dur = Math.Round(dist / speed);
                var line = Enumerable.Range(0, 11).Select(k => new[] { a[0] + (b[0] - a[0]) * k / 10, a[1] + (b[1] - a[1]) * k / 10 });
                sections.Add(new JObject
                {
                    ["id"] = "section" + i,
                    ["type"] = mode == "pedestrian" ? "pedestrian" : "vehicle",
                    ["departure"] = new JObject { ["time"] = Now(t), ["place"] = new JObject { ["type"] = "place", ["location"] = new JObject { ["lat"] = a[0], ["lng"] = a[1] } } },
                    ["arrival"] = new JObject { ["time"] = Now(t = t.AddSeconds(dur)), ["place"] = new JObject { ["type"] = "place", ["location"] = new JObject { ["lat"] = b[0], ["lng"] = b[1] } } },
                    ["travelSummary"] = new JObject { ["duration"] = dur, ["length"] = dist, ["baseDuration"] = dur },
                    ["polyline"] = EncodePolyline(line),
                    ["transport"] = new JObject { ["mode"] = mode }
                });
            }
            return Json(new JObject { ["routes"] = new JArray(new JObject { ["id"] = "route1", ["sections"] = sections }) });
        }

        /// <summary>
        /// The boundary is a circle. Time costs become metres at the car speed, so 5 minutes gives
        /// 5 × 60 × 50 / 3.6 ≈ 4167 m, and unknown units are read as seconds.
        /// </summary>
        static Reply TravelBoundary(string body)
        {
            double lat = D(Field(body, "Latitude")), lng = D(Field(body, "Longitude")), cost = D(Field(body, "TravelBoundaryCost"));
            double radius;
            switch ((Field(body, "TravelBoundaryCostUnits") ?? "Seconds").ToLowerInvariant())
            {
                case "minutes": radius = cost * 60 * Speed("car"); break;
                case "hours": radius = cost * 3600 * Speed("car"); break;
                case "milliseconds": radius = cost / 1000 * Speed("car"); break;
                case "meters": radius = cost; break;
                case "kilometers": radius = cost * 1000; break;
                case "miles": radius = cost * 1609.344; break;
                case "feet": radius = cost * 0.3048; break;
                default: radius = cost * Speed("car"); break;
            }
            var rows = string.Concat(Circle(lat, lng, radius).Select(p => "<ns2:IsoRouteResponse><Latitude>" + F(p[0]) + "</Latitude><Longitude>" + F(p[1]) + "</Longitude></ns2:IsoRouteResponse>"));
            return Xml(Soap("<ns2:GetTravelBoundaryResponse xmlns:ns2=\"http://www.g1.com/services/GetTravelBoundary\"><ns2:rows>" + rows + "</ns2:rows></ns2:GetTravelBoundaryResponse>"));
        }

        // ---- maps

        static readonly string[][] WmtsLayers =
        {
            new[] { "/brt/achtergrondkaart/", "standaard", "grijs", "pastel", "water" },
            new[] { "/hwh/luchtfotorgb/", "Actueel_orthoHR", "Actueel_ortho25" },
            new[] { "/bzk/luchtfotolabels/", "lufolabels" },
            new[] { "/hwh/luchtfotocir/", "Actueel_ortho25IR" },
            new[] { "/kadaster/kadastralekaart/", "Kadastralekaart" },
            new[] { "/rws/ahn3/", "ahn3_5m_dsm", "ahn3_05m_dsm" }
        };

        /// <summary>
        /// Only the layers listed in WmtsLayers for the path's service are offered, each with the
        /// same fixed bounding box and both tile matrix sets, and every tile URL points back at
        /// this server.
        /// </summary>
        static Reply Capabilities(Uri url, string path)
        {
            var layers = WmtsLayers.FirstOrDefault(l => path.Contains(l[0]));
            if (layers == null) return null;
            string template = "http://" + url.Authority + url.AbsolutePath.TrimEnd('/') + "/{Layer}/{TileMatrixSet}/{TileMatrix}/{TileCol}/{TileRow}.png";
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Capabilities xmlns=\"http://www.opengis.net/wmts/1.0\" xmlns:ows=\"http://www.opengis.net/ows/1.1\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" version=\"1.0.0\">");
            sb.Append("<ows:ServiceIdentification><ows:Title>" + layers[0].Trim('/') + "</ows:Title><ows:ServiceType>OGC WMTS</ows:ServiceType><ows:ServiceTypeVersion>1.0.0</ows:ServiceTypeVersion></ows:ServiceIdentification><Contents>");
            foreach (var l in layers.Skip(1))
            {
                sb.Append("<Layer><ows:Title>" + l + "</ows:Title><ows:Identifier>" + l + "</ows:Identifier><ows:WGS84BoundingBox><ows:LowerCorner>3.2 50.7</ows:LowerCorner><ows:UpperCorner>7.3 53.6</ows:UpperCorner></ows:WGS84BoundingBox>");
                sb.Append("<Style isDefault=\"true\"><ows:Identifier>default</ows:Identifier></Style><Format>image/png</Format><TileMatrixSetLink><TileMatrixSet>EPSG:28992</TileMatrixSet></TileMatrixSetLink><TileMatrixSetLink><TileMatrixSet>EPSG:3857</TileMatrixSet></TileMatrixSetLink>");
                sb.Append("<ResourceURL format=\"image/png\" resourceType=\"tile\" template=\"" + template + "\"/></Layer>");
            }
            sb.Append(MatrixSet("EPSG:28992", "urn:ogc:def:crs:EPSG::28992", 12288000, "-285401.92 903401.92", 15));
            sb.Append(MatrixSet("EPSG:3857", "urn:ogc:def:crs:EPSG::3857", 559082264.0287178, "-20037508.3427892 20037508.3427892", 20));
            return Xml(sb.Append("</Contents></Capabilities>").ToString());
        }

        static string MatrixSet(string id, string crs, double scale0, string topLeft, int levels)
        {
            var sb = new StringBuilder("<TileMatrixSet><ows:Identifier>" + id + "</ows:Identifier><ows:SupportedCRS>" + crs + "</ows:SupportedCRS>");
            for (int z = 0; z < levels; z++)
                sb.Append("<TileMatrix><ows:Identifier>" + z.ToString("00", IC) + "</ows:Identifier><ScaleDenominator>" + (scale0 / (1 << z)).ToString("R", IC) + "</ScaleDenominator><TopLeftCorner>" + topLeft + "</TopLeftCorner><TileWidth>256</TileWidth><TileHeight>256</TileHeight><MatrixWidth>" + (1 << z) + "</MatrixWidth><MatrixHeight>" + (1 << z) + "</MatrixHeight></TileMatrix>");
            return sb.Append("</TileMatrixSet>").ToString();
        }

        static readonly object[][] TileColours =
        {
            new object[] { "flow", Color.Transparent }, new object[] { "lufolabels", Color.Transparent }, new object[] { "kadastral", Color.Transparent },
            new object[] { "luchtfoto", Color.FromArgb(104, 122, 88) }, new object[] { "satellite", Color.FromArgb(104, 122, 88) }, new object[] { "ahn", Color.FromArgb(200, 170, 120) },
            new object[] { "night", Color.FromArgb(40, 45, 60) }, new object[] { "grijs", Color.FromArgb(222, 222, 222) }, new object[] { "pastel", Color.FromArgb(246, 236, 226) },
            new object[] { "water", Color.FromArgb(204, 222, 240) }, new object[] { "", Color.FromArgb(240, 238, 228) }
        };

        /// <summary>
        /// Tiles are plain images filled with the colour of the first TileColours entry whose name
        /// occurs in the request; the empty name matches anything. Overlay layers get no border and
        /// the rest a thin one, and each name, size and transparency is drawn once and then cached.
        /// </summary>
        Reply Png(string what, int width, int height, bool transparent)
        {
            var entry = TileColours.First(c => what.ToLowerInvariant().Contains((string)c[0]));
            Color fill = transparent ? Color.Transparent : (Color)entry[1];
            string key = entry[0] + "|" + width + "|" + height + "|" + transparent;
            lock (pngs)
            {
                if (!pngs.ContainsKey(key))
                    using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                    using (var g = Graphics.FromImage(bmp))
                    using (var ms = new MemoryStream())
                    {
                        g.Clear(fill);
                        if ((string)entry[0] != "flow" && (string)entry[0] != "lufolabels")
                            g.DrawRectangle(new Pen((string)entry[0] == "kadastral" ? Color.FromArgb(160, 200, 60, 60) : Color.FromArgb(60, 0, 0, 0)), 0, 0, width - 1, height - 1);
                        bmp.Save(ms, ImageFormat.Png);
                        pngs[key] = ms.ToArray();
                    }
                return new Reply { Type = "image/png", Body = pngs[key] };
            }
        }

        /// <summary>
        /// No feature data is looked up: each queried layer reports only the map coordinate of the
        /// clicked pixel's centre. For example, i 128 of width 256 over a bbox from 0 to 256 gives
        /// x 128.5.
        /// </summary>
        static Reply FeatureInfo(NameValueCollection q)
        {
            var box = (q["bbox"] ?? "0,0,1,1").Split(',').Select(D).ToArray();
            double w = D(q["width"] ?? "256"), h = D(q["height"] ?? "256"), i = D(q["i"] ?? q["x"] ?? "0"), j = D(q["j"] ?? q["y"] ?? "0");
            double x = box[0] + (i + 0.5) / w * (box[2] - box[0]), y = box[3] - (j + 0.5) / h * (box[3] - box[1]);
            var sb = new StringBuilder("GetFeatureInfo results:\n");
            foreach (var layer in (q["query_layers"] ?? q["layers"] ?? "").Split(',').Where(l => l.Length > 0))
                sb.Append("\nLayer '" + layer + "'\n  Feature 1: \n    x = '" + F(x) + "'\n    y = '" + F(y) + "'\n    crs = '" + (q["crs"] ?? q["srs"]) + "'\n");
            return Text(sb.ToString());
        }

        /// <summary>
        /// The parcel is invented. It is a 24 × 30 m box around a gazetteer address lying within 12
        /// m east-west and 15 m north-south of the point, or else the 25 m grid square that holds
        /// the point. For example, x 100010, y 400020 with no address nearby gives 100000–100025 by
        /// 400000–400025.
        /// </summary>
        Reply Parcel(NameValueCollection q)
        {
            var m = Regex.Match(q["filter"] ?? "", @"coordinates>\s*(-?[\d.]+)(?:%20|[\s,])+(-?[\d.]+)");
            double x = D(m.Groups[1].Value), y = D(m.Groups[2].Value);
            var a = gazetteer.FirstOrDefault(g => Math.Abs(g.X - x) <= 12 && Math.Abs(g.Y - y) <= 15);
            double x0 = a != null ? a.X - 12 : Math.Floor(x / 25) * 25, y0 = a != null ? a.Y - 15 : Math.Floor(y / 25) * 25;
            double x1 = a != null ? a.X + 12 : x0 + 25, y1 = a != null ? a.Y + 15 : y0 + 25;
            int number = (int)(Math.Abs(Math.Floor(x0 / 25) * 31 + Math.Floor(y0 / 25)) % 99999) + 1;
            var ring = new JArray(new[] { new[] { x0, y0 }, new[] { x1, y0 }, new[] { x1, y1 }, new[] { x0, y1 }, new[] { x0, y0 } }.Select(p => new JArray(Math.Round(p[0], 3), Math.Round(p[1], 3))));
            var props = new JObject
            {
                ["identificatieLokaalID"] = number.ToString(IC),
                ["kadastraleGemeenteWaarde"] = a != null ? a.City : "Onbekend",
                ["sectie"] = "A",
                ["perceelnummer"] = number,
                ["kadastraleGrootteWaarde"] = Math.Round((x1 - x0) * (y1 - y0)),
                ["soortGrootteWaarde"] = "Vastgesteld"
            };
            if (a != null) props["adres"] = a.Label;
            var feature = new JObject { ["type"] = "Feature", ["id"] = "perceel." + number, ["geometry"] = new JObject { ["type"] = "Polygon", ["coordinates"] = new JArray { ring } }, ["properties"] = props };
            return Json(new JObject { ["type"] = "FeatureCollection", ["numberMatched"] = 1, ["numberReturned"] = 1, ["features"] = new JArray(feature) });
        }
    }
}
