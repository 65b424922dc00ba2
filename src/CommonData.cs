/*
 * Holds global game settings, energy limits and start values among them; XmlSerializer reads each
 * property from the XML attribute with the same name.
 */
using System.Xml.Serialization;

public class CommonData {
	[XmlAttribute]
	public float maxEnergy { get; set; }

	[XmlAttribute]
	public float energyIncreasePerMin { get; set; }

	[XmlAttribute]
	public int startHard { get; set; }

	[XmlAttribute]
	public int startSoft { get; set; }

	[XmlAttribute]
	public int startRp { get; set; }

	[XmlAttribute]
	public string startWeapon { get; set; }
	
	[XmlAttribute]
	public int startMedkits { get; set; }

	[XmlAttribute]
	public int startDrones { get; set; }

	[XmlAttribute]
	public int starsToBlackSuit { get; set; }

	[XmlAttribute]
	public int tutorialSCReward { get; set; }

	[XmlAttribute]
	public int energyRefillHard { get; set; }
}
