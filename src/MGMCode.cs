/*
 * XML-serialized promo code table: an enabled flag and a list of codes, each holding an id and sc,
 * rp and hc reward amounts as attributes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class MGMCodes {
    [XmlAttribute]
    public bool enabled { get; set; }
    
    public List<MGMCode> codes;
}

public class MGMCode {
    [XmlAttribute]
    public string id { get; set; }
    
    [XmlAttribute]
	public int sc { get; set; }

	[XmlAttribute]
	public int rp { get; set; }

    [XmlAttribute]
    public int hc { get; set; }
}
