/*
 * A simple IFile that holds a file name and its text. The constructor takes the name first.
 */
using VellaTia.Builders.ServiceClient;
using VellaTia.Common;

namespace VellaTia.Builders
{
    public class XmlFile : IFile
    {
        public string Text { get; set; }
        public string Name { get; set; }

        public XmlFile(string name, string text)
        {
            Text = text;
            Name = name;
        }
    }
}
