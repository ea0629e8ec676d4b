using System;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// An operator (OpCo) of the settings file, found by its PLMN; "default" names a device's
    /// default OpCo.
    /// </summary>
    [Serializable()]
    public class Opco
    {
        [XmlElement("Plmn")]
        public string Plmn { get; set; }

        [XmlElement("AppName")]
        public string AppName { get; set; }

        [XmlElement("WlanName")]
        public string WlanName { get; set; }

        [XmlElement("BrowserUrl")]
        public string BrowserUrl { get; set; }

        public override string ToString()
        {
            return "Plmn=" + Plmn + "; AppName=" + AppName + "; WlanName=" + WlanName + "; BrowserUrl=" + BrowserUrl;
        }
    }
}
