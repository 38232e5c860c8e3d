using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;

namespace ZenreVik.Helpers
{
    internal static class WMSinfo
    {
        // Appends the parameters to the url after the separator ("?" for a bare address, "&" when
        // the url already has a query) and returns the response body.
        internal static string GetWebResponse(string url, NameValueCollection parameters, string separator)
        {
            string query = string.Join("&", parameters.AllKeys.Select(key => key + "=" + parameters[key]));
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url + separator + query);
            }
        }
    }
}
