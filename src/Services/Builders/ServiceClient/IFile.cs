/*
 * A named text payload, such as an XML file to upload.
 */
namespace VellaTia.Builders.ServiceClient
{
	public interface IFile
	{
		string Text { get; set; }
		string Name { get; set; }
	}
}
