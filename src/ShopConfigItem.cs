using System.Xml.Serialization;

//----------------------------------------------------------------------------
// One entry of the store config (Stores.xml): the shop item classes derive from it.

public abstract class ShopConfigItem
{
	[XmlAttribute("id")]
	public string id;

	[XmlAttribute("nameId")]
	public string nameId;

	// an item can be hidden until something makes it available (overridden by the item kinds)
	public virtual bool readyToShow
	{
		get { return true; }
	}

	// copies the values set in this item over the ones of the other item
	public virtual void Override(ShopConfigItem other)
	{
		if (id != null)
			other.id = id;

		if (nameId != null)
			other.nameId = nameId;
	}

	public virtual ShopConfigItem Clone()
	{
		var clone = (ShopConfigItem)System.Activator.CreateInstance(GetType());
		Override(clone);
		return clone;
	}
}
