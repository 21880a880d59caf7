/*
 * Base for GET-only clients: GetReponse appends the caller's query, unescaped, after '?' to the
 * service URI and returns the response body as a string.
 */
using System;
using System.Net;

namespace VellaTia.Common
{
    public class WebService
    {
        readonly Uri _serviceUri;

        public WebService(Uri serviceUri)
        {
            _serviceUri = serviceUri;
        }

        protected string GetReponse(string query)
        {
            using (var client = new WebClient())
            {
                return client.DownloadString(new Uri(_serviceUri.AbsoluteUri + "?" + query));
            }
        }
    }
}
