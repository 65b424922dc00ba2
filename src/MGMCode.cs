using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class MGMCodes {
    [XmlAttribute]
    public bool enabled { get; private set; }
    
    public List<MGMCode> codes;
}

public class MGMCode {
    [XmlAttribute]
    public string id { get; private set; }
    
    [XmlAttribute]
	public int sc { get; private set; }

	[XmlAttribute]
	public int rp { get; private set; }

    [XmlAttribute]
    public int hc { get; private set; }
}
