using System.Xml.Serialization;

public class CommonData {
	[XmlAttribute]
	public float maxEnergy { get; private set; }

	[XmlAttribute]
	public float energyIncreasePerMin { get; private set; }

	[XmlAttribute]
	public int startHard { get; private set; }

	[XmlAttribute]
	public int startSoft { get; private set; }

	[XmlAttribute]
	public int startRp { get; private set; }

	[XmlAttribute]
	public string startWeapon { get; private set; }
	
	[XmlAttribute]
	public int startMedkits { get; private set; }

	[XmlAttribute]
	public int startDrones { get; private set; }

	[XmlAttribute]
	public int starsToBlackSuit { get; private set; }

	[XmlAttribute]
	public int tutorialSCReward { get; private set; }

	[XmlAttribute]
	public int energyRefillHard { get; private set; }
}
