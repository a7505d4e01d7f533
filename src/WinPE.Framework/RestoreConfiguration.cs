/*
 * XML mapping for a RestoreConfiguration root whose SupportedOs element lists repeated OS string
 * entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("RestoreConfiguration")]
public class RestoreConfiguration
{
    [XmlElement("SupportedOs")]
    public SupportedOs SupportedOs { get; set; }
}

[XmlRoot("SupportedOs")]
public class SupportedOs
{
    [XmlElement("OS")]
    public List<string> OsList { get; set; } = new List<string>();
}
