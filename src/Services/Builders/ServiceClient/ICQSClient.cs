/*
 * Abstraction over a CQS lookup that returns the results for one query string.
 */
using System.Collections.Generic;

namespace VellaTia.Builders.ServiceClient
{
	public interface ICQSClient
	{
		IEnumerable<CQSResult> GetCQSValue(string cqsQuery);
	}
}
