/*
 * Shapes that RestSharp fills from the OCV reply: each OcvResult has a Key and a Value whose
 * Supplies hold one entry per colour. Each colour entry has a result, a description and a supply
 * id.
 */
namespace VellaTia.Builders.ServiceClient
{
	public class Black
	{
		public string Result { get; set; }
		public string Description { get; set; }
		public string SupplyUniqueId { get; set; }
	}

	public class Cyan
	{
		public string Result { get; set; }
		public string Description { get; set; }
		public string SupplyUniqueId { get; set; }
	}

	public class Magenta
	{
		public string Result { get; set; }
		public string Description { get; set; }
		public string SupplyUniqueId { get; set; }
	}

	public class Yellow
	{
		public string Result { get; set; }
		public string Description { get; set; }
		public string SupplyUniqueId { get; set; }
	}

	/// <summary>
	/// Black, Cyan, Magenta and Yellow have identical members but are separate types.
	/// </summary>
	public class Supplies
	{
		public Black Black { get; set; }
		public Cyan Cyan { get; set; }
		public Magenta Magenta { get; set; }
		public Yellow Yellow { get; set; }
	}

	public class Value
	{
		public Supplies Supplies { get; set; }
	}

	public class OcvResult
	{
		public string Key { get; set; }
		public Value Value { get; set; }
	}
}
