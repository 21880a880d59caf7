/*
 * A settable record of product identifiers, language and country codes, client and query string;
 * it holds no logic, and every field starts as null.
 */
namespace VellaTia.Common
{
    public class ProductInstance
    {
        public string ProductLine { get; set; }
        public string ProductName { get; set; }
        public string ProductNameOid { get; set; }
        public string ProductNumber { get; set; }
        public string ProductBigSeriesOid { get; set; }
        public string LanguageCode { get; set; }
        public string CountryCode { get; set; }
        public string Client { get; set; }
        public string QueryString { get; set; }
    }
}
