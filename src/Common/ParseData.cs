/*
 * Holds parsed input as an ordered list of blocks, each a list of string-keyed pairs, and joins
 * two such inputs in order.
 */
using System.Collections.Generic;

namespace VellaTia.Common
{
    public class ParseData<T>
    {
        public List<List<KeyValuePair<string, T>>> Values { get; set; }

        public ParseData()
        {
            Values = new List<List<KeyValuePair<string, T>>>();
        }

        public static ParseData<T> Join(ParseData<T> first, ParseData<T> second)
        {
            var returnValue = new ParseData<T>();
            // The blocks are shared with both inputs, not copied.
            returnValue.Values.AddRange(first.Values);
            returnValue.Values.AddRange(second.Values);
            return returnValue;
        }
    }
}
