/*
 * Queries the solutions/documentList path under the base URI with an issue signature and reads the
 * reply as a JSON array of SolutionDocument.
 */
using System;
using System.Security.Policy;
using System.Web.Script.Serialization;
using VellaTia.Common;

namespace VellaTia.Builders
{
    public class SolutionFindingService : WebService, ISolutionFindingService
    {
        public SolutionFindingService(Uri baseUri) 
            : base(BuildSfsUri(baseUri))
        {}

        public SolutionDocument[] GetDocuments(string issueSignature)
        {
            try
            {
                var response = GetReponse(issueSignature);

                var jserializer = new JavaScriptSerializer();
                return jserializer.Deserialize<SolutionDocument[]>(response);
            }
            catch (Exception)
            {
                return new SolutionDocument[0];
            }
        }

        private static Uri BuildSfsUri(Uri baseUri)
        {
            var path = String.Concat(baseUri.AbsolutePath, @"/solutions/documentList");
            var uri = new UriBuilder(baseUri) { Path = path };
            return uri.Uri;
        }
    }
}
