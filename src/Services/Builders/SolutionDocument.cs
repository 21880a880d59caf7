/*
 * Shapes that the solution service's JSON reply is read into: a document with its id, locale,
 * title, description, link, type and creation and update values as strings. It also carries a
 * Signature holding a client, a severity and a name/value property map.
 */
using System;
using System.Collections.Generic;

namespace VellaTia.Builders
{
    public class SolutionDocument
    {
        public string Id { get; set; }
        public Signature Signature { get; set; }
        public string cc { get; set; }
        public string lc { get; set; }
        public string DocumentDisclosure { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Uri { get; set; }
        public string UriType { get; set; }
        public string SolutionType { get; set; }
        public string Created { get; set; }
        public string ContentUpdated { get; set; }
        public string SessionId { get; set; }
    }

    public class Signature
    {
        public string Client { get; set; }
        public string Severity { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
