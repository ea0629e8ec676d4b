/*
 * Stores an IP address and a URL as XML attributes, keeping the address only as the string behind
 * IpString. The Ip property converts that string to and from System.Net.IPAddress on each access,
 * and the XML serializer skips it.
 */
using System;
using Galrotro.Launcher.Base.Contracts;

namespace Galrotro.Launcher.Base
{
    [System.SerializableAttribute()]
    public class ConnectivityProps
    {
        private string ipString;
        private string url;


        public ConnectivityProps ()
        {
            ipString = string.Empty;
            url = string.Empty;
        }

        [System.Xml.Serialization.XmlIgnore()]
        public System.Net.IPAddress Ip
        {
            get
            {
                // Reading Ip while the string is empty writes "0" into it, so IpString returns "0"
                // from then on and the address comes back as 0.0.0.0.
                if (this.ipString == string.Empty)
                {
                    this.ipString = "0";
                }
                long address;
                if (Int64.TryParse(this.ipString, out address))
                {
                    return new System.Net.IPAddress(address);
                }
                return System.Net.IPAddress.Parse(this.ipString);
            }
            set
            {
                this.ipString = value.ToString();
            }
        }


        [System.Xml.Serialization.XmlAttribute("Url")]
        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;
            }
        }
        
        
        [System.Xml.Serialization.XmlAttribute("Ip")]
        public string IpString
        {
            get
            {
                return this.ipString;
            }
            set
            {
                this.ipString = value;
            }
        }
    }
}
