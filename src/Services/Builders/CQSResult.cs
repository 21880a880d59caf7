/*
 * One CQS result: an offer id, a name and a list of key/value attributes.
 */
using System.Collections.Generic;

namespace VellaTia.Builders
{
	public class CQSResult
	{
		public int offerIdField { get; set; }
		public string nameField { get; set; }
        public List<AttributesField> attributesField { get; set; }
		public object PropertyChanged { get; set; }
	}
}
