using System;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// An entry of a Languages file: Name is shown, Code is the culture name (de-DE), Key the hex
    /// LCID (0x0407).
    /// </summary>
    [Serializable()]
    public class Language
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Code")]
        public string Code { get; set; }

        [XmlElement("Key")]
        public string Key { get; set; }
    }
}
