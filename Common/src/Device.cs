using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// A stick of the settings file: InstanceId is a prefix of its device instance ids, ClassGuid
    /// the device-interface class that announces it.
    /// </summary>
    [Serializable()]
    public class Device
    {
        private List<Opco> opcoList = new List<Opco>();

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Manufacturer")]
        public string Manufacturer { get; set; }

        [XmlElement("InstanceId")]
        public string InstanceId { get; set; }

        [XmlElement("ClassGuid")]
        public Guid ClassGuid { get; set; }

        [XmlElement("Converted")]
        public bool Converted { get; set; }

        [XmlElement("EjectCmd")]
        public string EjectCmd { get; set; }

        [XmlElement("LaunchBrowser")]
        public bool LaunchBrowser { get; set; }

        [XmlElement("Opcos", typeof(List<Opco>))]
        public List<Opco> OpcoList
        {
            get { return opcoList; }
            set { opcoList = value; }
        }

        /// <summary>
        /// The first OpCo with this PLMN, or null when there is none.
        /// </summary>
        public Opco GetOpco(string plmn)
        {
            foreach (Opco o in opcoList)
            {
                if (o != null && o.Plmn == plmn)
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// The OpCo whose PLMN is "default", or null.
        /// </summary>
        public Opco GetOpcoDefault()
        {
            return GetOpco("default");
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Name=" + Name + "; Manufacturer=" + Manufacturer + "; InstanceId=" + InstanceId);
            builder.Append("; ClassGuid=" + ClassGuid + "; Converted=" + Converted + "; EjectCmd=" + EjectCmd);
            builder.Append("; LaunchBrowser=" + LaunchBrowser);
            foreach (Opco o in opcoList)
            {
                builder.Append(Environment.NewLine + "  Opco: " + o);
            }
            return builder.ToString();
        }
    }
}
