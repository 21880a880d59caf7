/*
 * Holds one key/value attribute from the attributesField list of a CQSResult.
 */
namespace VellaTia.Builders
{
    public class AttributesField
    {
        public string keyField { get; set; }
        public string valueField { get; set; }
        public object PropertyChanged { get; set; }
    }
}
