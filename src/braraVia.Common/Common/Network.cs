using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace braraVia.Common
{
    /// <summary>
    /// Web helpers.
    /// </summary>
    public static class Network
    {
        /// <summary>The absolute URL of a link relative to a base URL.</summary>
        public static string ResolveUrl(string baseUrl, string relativeUrl)
        {
            return new Uri(new Uri(baseUrl), relativeUrl).ToString();
        }

        /// <summary>
        /// The files linked in the listing page of a URL: every match of the pattern, the group
        /// "file" (or the whole match) taken as a link relative to the URL.
        /// </summary>
        public static IEnumerable<string> GetFiles(string url, string pattern)
        {
            if (!url.EndsWith("/")) url += "/";
            string page;
            using (WebClient client = new WebClient())
                page = client.DownloadString(url);
            return Regex.Matches(page, pattern, RegexOptions.IgnoreCase).Cast<Match>()
                .Select(m => ResolveUrl(url, m.Groups["file"].Success ? m.Groups["file"].Value : m.Value)).Distinct().ToList();
        }
    }
}
