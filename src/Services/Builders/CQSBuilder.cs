/*
 * Turns parsed key/value blocks into CQS queries and returns each query's results. Build joins
 * each block into a query string and stores it. For each stored string it appends product and
 * locale parameters from ProductInstance and calls CQSClient. Build is an iterator, so no client
 * is created and no request is sent until the caller enumerates the result, and EnvironmentUri and
 * ProductInstance must be set by then.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HP.SSF.Common;
using VellaTia.Builders.ServiceClient;
using VellaTia.Common;

namespace VellaTia.Builders
{
    public class CQSBuilder : IBuilder<string>
    {
        #region implement
        public Uri EnvironmentUri { get; set; }
        public ProductInstance ProductInstance { get; set; }
        public int? MaxRecordCount { get; set; }
        #endregion implement

        #region private members
        /// <summary>
        /// Kept on the instance, so strings added by earlier Build calls remain and are queried
        /// again when a later Build is enumerated.
        /// </summary>
        readonly List<string> queryStrings = new List<string>();
        #endregion private members

        public string Name
        {
            get
            {
                return "Cqs";
            }
        }

        public IEnumerable<object> Build(ParseData<string> parseData)
        {

			CQSClient cqsService = new CQSClient(EnvironmentUri);
            
            // Build all the query strings
            foreach (List<KeyValuePair<string, string>> pairs in parseData.Values)
            {
                queryStrings.Add(BuildQueryString(pairs));
            }

            // Query all the query strings
            foreach (string cqsQuery in queryStrings)
            {
                IEnumerable<CQSResult> cqsResults = cqsService.GetCQSValue(cqsQuery + "&" + this.ProductInformationForQueryString());
                // Each yielded item is the whole result sequence for one query, not a single
                // CQSResult. A failed request yields an empty sequence.
                yield return cqsResults;
            }
        }

        private string BuildQueryString(List<KeyValuePair<string, string>> pairs)
        {
            var returnValue = new StringBuilder();

            // An ampersand goes before every pair but the first, so [(a,1),(b,2)] gives "a=1&b=2"
            // and an empty list gives an empty string.
            pairs.ForEach(pair => returnValue.AppendFormat("{0}{1}={2}", returnValue.Length == 0 ? string.Empty : "&", pair.Key, pair.Value));

            return returnValue.ToString();
        }

        /// <summary>
        /// Writes each non-empty product field as key=value&amp;, then lc and cc, then client. For
        /// example, with only ProductLine "X" set the result is
        /// "productLine=X&amp;lc=en&amp;cc=US&amp;client=" followed by the client value.
        /// </summary>
        private string ProductInformationForQueryString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            
            if (!string.IsNullOrEmpty(this.ProductInstance.ProductLine))
            {
                stringBuilder.AppendQueryKeyValue("productLine", this.ProductInstance.ProductLine);
            }

            if (!string.IsNullOrEmpty(this.ProductInstance.ProductName))
            {
                stringBuilder.AppendQueryKeyValue("productName", this.ProductInstance.ProductName);
            }

            if (!string.IsNullOrEmpty(this.ProductInstance.ProductNameOid))
            {
                stringBuilder.AppendQueryKeyValue("productNameOid", this.ProductInstance.ProductNameOid);
            }

            if (!string.IsNullOrEmpty(this.ProductInstance.ProductNumber))
            {
                stringBuilder.AppendQueryKeyValue("productNumber", this.ProductInstance.ProductNumber);
            }

            if (!string.IsNullOrEmpty(this.ProductInstance.ProductBigSeriesOid))
            {
                stringBuilder.AppendQueryKeyValue("productBigSeriesOid", this.ProductInstance.ProductBigSeriesOid);
            }

           // The supplied language and country are used only when both are present. If either is
           // empty, both fall back to en and US together.
           if (!string.IsNullOrEmpty(this.ProductInstance.LanguageCode) && !string.IsNullOrEmpty(this.ProductInstance.CountryCode))
            {
                stringBuilder.AppendQueryKeyValue("lc", this.ProductInstance.LanguageCode);
                stringBuilder.AppendQueryKeyValue("cc", this.ProductInstance.CountryCode.ToUpper());
            }
            else
            {
                stringBuilder.AppendQueryKeyValue("lc", "en");
				stringBuilder.AppendQueryKeyValue("cc", "US");
            }

            // Client is appended last and unconditionally, without the trailing ampersand, so the
            // suffix ends with the client pair rather than an ampersand.
            stringBuilder.AppendQueryKeyValue("client", this.ProductInstance.Client, false);

            return stringBuilder.ToString();
        }
    }

    static class StringBuilderExtension
    {
        public static void AppendQueryKeyValue(this StringBuilder builder, string key, string value, bool appendTrailingAmpersand = true)
        {
            builder.AppendFormat("{0}={1}{2}", key, value, appendTrailingAmpersand ? "&" : String.Empty);
        }

    }
}
