using System.Collections.Generic;
using System.Xml.Serialization;

//----------------------------------------------------------------------------
// A group of the store config (a shop screen page): references to the items by id.

public class ShopConfigGroup
{
	public class Reference
	{
		[XmlAttribute("id")]
		public string itemId;

		[XmlIgnore]
		public bool? visible;

		[XmlAttribute("visible")]
		public string visibleValue
		{
			get { return visible.HasValue ? (visible.Value ? "true" : "false") : null; }
			set { visible = string.IsNullOrEmpty(value) ? (bool?)null : bool.Parse(value); }
		}

		[XmlIgnore]
		public ShopConfigItem item;

		public Reference Clone()
		{
			var clone = new Reference();
			clone.itemId = itemId;
			clone.visible = visible;
			return clone;
		}
	}

	[XmlAttribute("id")]
	public string id;

	[XmlElement("item")]
	public List<Reference> rawItemRefs = new List<Reference>();

	// the references which are shown in the group
	[XmlIgnore]
	public List<Reference> itemRefs
	{
		get { return rawItemRefs.FindAll(r => r.visible ?? true); }
	}

	public ShopConfigGroup Clone()
	{
		var clone = new ShopConfigGroup();
		clone.id = id;
		clone.rawItemRefs = rawItemRefs.ConvertAll(r => r.Clone());
		return clone;
	}
}
