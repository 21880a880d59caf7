/*
 * Sends a CQS query to the IOGProxy/CQS path under the base URI and reads the reply as a JSON
 * array of CQSResult.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using VellaTia.Common;

namespace VellaTia.Builders.ServiceClient
{
    public class CQSClient : WebService, ICQSClient
    {
        public CQSClient(Uri baseUri) 
            : base(BuildCQSUri(baseUri))
        {
        }

        public IEnumerable<CQSResult> GetCQSValue(string cqsQuery)
        {
            try
            {
                var response = GetReponse(cqsQuery);

                var jserializer = new JavaScriptSerializer();
                return jserializer.Deserialize<IEnumerable<CQSResult>>(response);
            }
            catch (Exception)
            {
                return new CQSResult[] { };
            }
        }

        private static Uri BuildCQSUri(Uri baseUri)
        {
            var uri = new UriBuilder(baseUri) { Path = baseUri.AbsolutePath + "/IOGProxy/CQS" };
            return uri.Uri;
        }
    }
}
