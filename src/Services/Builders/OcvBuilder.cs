/*
 * Uploads the XML entries of parsed data to the OCV service and returns its reply. Build runs
 * eagerly: it forms the locale, wraps each .xml pair as an XmlFile and hands the files to
 * OCVClient with the product's client name. Any exception, including one from a missing language
 * or country code, is logged and Build returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HP.SSF.Common;
using VellaTia.Builders.ServiceClient;
using VellaTia.Common;

namespace VellaTia.Builders
{
	public class OcvBuilder : IBuilder<string>
	{
		List<string> kvPairs = new List<string>();

		#region implement
		public Uri EnvironmentUri { get; set; }
		public ProductInstance ProductInstance { get; set; }
		public int? MaxRecordCount { get; set; }
		#endregion implement

		#region IBuilder Members

		public string Name
		{
			get
			{
				return "OCV";
			}
		}

		public IEnumerable<object> Build(ParseData<string> parseData)
		{
			OCVClient ocvService = null;
			IEnumerable<object> returnValue = new List<object>();

			try
			{
				ocvService = new OCVClient(EnvironmentUri);
                // For example, LanguageCode "en" and CountryCode "us" give "en-us-US".
                string locale = string.Format("{0}-{1}-{2}", ProductInstance.LanguageCode.ToLower(), ProductInstance.CountryCode.ToLower(), ProductInstance.CountryCode.ToUpper());
                IEnumerable<IFile> files = ParseXmlFiles(parseData);
				returnValue = ocvService.Upload(files, locale, ProductInstance.Client);
			}
			catch (Exception e)
			{
				HP.SSF.Common.DebugLog.LogDebugMessage(e.ToString(), DebugLog.IndentType.None);
			}

			return returnValue;
		}

		#endregion IBuilder Members

		private static IEnumerable<IFile> ParseXmlFiles(ParseData<string> parseData)
		{
			var returnValue = new List<IFile>();

			foreach (var blocks in parseData.Values)
			{
				foreach (var pair in blocks.Where(x => x.Key.ToLowerInvariant().EndsWith(".xml")))
				{
					var file = new XmlFile(pair.Key, pair.Value);
					returnValue.Add(file);
				}
			}

			return returnValue;
		}
    }
}
