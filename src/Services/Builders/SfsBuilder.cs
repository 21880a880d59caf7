/*
 * Finds solution documents for parsed signature blocks and remembers every distinct signature the
 * instance has seen. Build turns each block into a query string, skips strings already in
 * _signatures and adds the new blocks to _combinedSignatures. It then queries every accumulated
 * block, earlier calls' included, appends product parameters and yields each document returned.
 * Build is an iterator, so all of this, deduplication included, happens only as the result is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HP.SSF.Common;
using VellaTia.Builders.ServiceClient;
using VellaTia.Common;

namespace VellaTia.Builders
{
    public class SfsBuilder : IBuilder<string>
    {
        #region private vars
        /// <summary>
        /// Holds the query strings of every block accepted so far and is used only to reject
        /// repeats. Repeats are compared as whole strings, so the same pairs in another order count
        /// as new.
        /// </summary>
        List<string> _signatures = new List<string>();
        ParseData<string> _combinedSignatures = new ParseData<string>();
        #endregion private vars

        #region properties

        #region implement
        public Uri EnvironmentUri { get; set; }
        public ProductInstance ProductInstance { get; set; }
        public int? MaxRecordCount { get; set; }
        #endregion implement

        #region local
        /// <summary>
        /// Recomputed on each read from the accumulated blocks, one query string per block.
        /// </summary>
        public List<string> CombinedSignatures
        {
            get
            {
                var returnValue = new List<string>();
                _combinedSignatures.Values.ForEach(signature => returnValue.Add(BuildQueryString(signature)));
                return returnValue;
            }
        }
        #endregion local
        #endregion properties


        public string Name
        {
            get
            {
                return "Sfs";
            }
        }

        public IEnumerable<object> Build(ParseData<string> data)
        {
            var filteredData = new ParseData<string>();

            // Filters out the data if it has already been queried for
            SolutionFindingService solutionFindingService = new SolutionFindingService(EnvironmentUri);

            foreach (var blocks in data.Values)
            {
                // The first time this builder
                // is ran, these queries won't exist yet

                var queryString = BuildQueryString(blocks);

                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Start filter queryString", DebugLog.IndentType.None);
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("queryString=" + queryString, DebugLog.IndentType.None);

                // This comparison is case-sensitive, so "A=1" and "a=1" are both kept. A block
                // repeated within one call is also caught, since _signatures grows as the loop
                // runs.
                if (!_signatures.Exists(o => string.Compare(o, queryString) == 0))
                {
                    DebugLog.LogDebugMessage("Doesn't exist, add it", DebugLog.IndentType.None);

                    _signatures.Add(queryString);
                    filteredData.Values.Add(blocks);
                }
                else
                {
                    DebugLog.LogDebugMessage("Exist, ignore it", DebugLog.IndentType.None);
                    // Do nothing
                }
            }


            if (DebugLog.IsDebug)
            {
                foreach (var o in _signatures)
                {
                    DebugLog.LogDebugMessage("Current added string=" + o, DebugLog.IndentType.None);
                }
            }

            // Add the data to the list
            _combinedSignatures = ParseData<string>.Join(_combinedSignatures, filteredData);

            //now, loop thru the single list and get the results
            IEnumerable<string> combinedSignatures = CombinedSignatures;

            //Only return the max, if the max has a value
            if (MaxRecordCount.HasValue && MaxRecordCount > 0)
                combinedSignatures = combinedSignatures.Take(MaxRecordCount.Value);

            // Cut to the first MaxRecordCount signatures when it is above zero; null or zero means
            // no limit.
            foreach (var signature in combinedSignatures)
            {
                //we have a combo of query, so lets add our query for this product
                string[] combinedCQS = ProductInstance.QueryString.Split('&');
                string combinedQuery = signature;
                foreach (string cqs in combinedCQS)
                {
                    // A product parameter is added only if the lower-cased signature does not
                    // already contain it. For example, signature "a=1&lc=en" with product string
                    // "lc=en&cc=US" becomes "a=1&lc=en&cc=US".
                    if (!signature.ToLower().Contains(cqs.ToLower()))
                    {
                        combinedQuery += "&" + cqs;
                    }
                }

                // A failed lookup returns an empty array, so that signature yields nothing.
                foreach (var doc in solutionFindingService.GetDocuments(combinedQuery))
                {
					yield return doc;
                }
            }
        }

        private string BuildQueryString(List<KeyValuePair<string, string>> pairs)
        {
            var returnValue = new StringBuilder();

            pairs.ForEach(pair => returnValue.AppendFormat("{0}{1}={2}", returnValue.Length == 0 ? string.Empty : "&", pair.Key, pair.Value));

            return returnValue.ToString();
        }
    }
}
