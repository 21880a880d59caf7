/*
 * Uploads a local file by HTTP POST to the qariproxy upload path under the given base URI.
 * Failures from WebClient reach the caller.
 */
using System;
using System.Net;

namespace VellaTia.Builders
{
	class QariProxyClient
	{
		private readonly Uri _qariServicePath;

		public QariProxyClient(Uri baseUri)
		{
			_qariServicePath = BuildQariProxyServicePath(baseUri);
		}

		private Uri BuildQariProxyServicePath(Uri baseUri)
		{
			var uri = new UriBuilder(baseUri) { Path = baseUri.AbsolutePath + "/qariproxy/api/Upload/Post" };
			return uri.Uri;
		}

		public void Upload(string file)
		{
			using (var client = new WebClient())
			{
				client.UploadFile(_qariServicePath, file);
			}
		}
	}
}
