/*
 * Posts files as multipart form data to the OCVProxy/api/ocv service and returns its parsed reply.
 * Each file's text is sent as UTF-8, with its name used as both the form field and the file name.
 * The headers carry the caller client and the locale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RestSharp;


namespace VellaTia.Builders.ServiceClient
{
	public class OCVClient
	{
		readonly Uri _ocvServicePath;

		public OCVClient(Uri baseUri)
		{
			_ocvServicePath = BuildOCVServicePath(baseUri);
		}

		public IEnumerable<object> Upload(IEnumerable<IFile> files, string languageInfo, string callerClient)
		{
		    var restClient = new RestClient(_ocvServicePath.ToString());
		    var request = new RestRequest("post", Method.POST);
			request.AddHeader("User-Agent", String.Format("SSF/{0}", callerClient));
			request.AddHeader("Accept-Language", languageInfo);
		    foreach (var file in files)
                request.AddFile(file.Name, Encoding.UTF8.GetBytes(file.Text), file.Name);
		    var response = restClient.Execute<List<OcvResult>>(request);
		    
			// The reply list is wrapped as the single element rather than spread into separate
			// items.
			return new List<object>() { response.Data};
		}

		private static Uri BuildOCVServicePath(Uri baseUri)
		{
			var path = Path.Combine(baseUri.AbsolutePath, "OCVProxy/api/ocv");
			var uri = new UriBuilder(baseUri) { Path = path };
			return uri.Uri;
		}
	}
}
