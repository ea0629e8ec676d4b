/*
 * Holds an XML-serializable list of devices and a default Opco, and looks devices up by name
 * without regard to case. GetDeviceConverted builds on GetDevices with converted-only filtering
 * and accepts a result only when it is unique.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using System.Text;

namespace Common
{
    [Serializable()]
    public class Settings
    {
        private List<Device> deviceList = new List<Device>();

        [XmlElement("Devices", typeof(List<Device>))]
        public List<Device> DeviceList
        {
            get { return deviceList; }
            set { deviceList = value; }
        }

        private Opco opcoDefault = new Opco();

        [XmlElement("OpcoDefault", typeof(Opco))]
        public Opco OpcoDefault
        {
            get { return opcoDefault; }
            set { opcoDefault = value; }
        }

        public Device GetDeviceConverted(String deviceName)
        {
            // This local list shadows the field and holds only the converted matches.
            List<Device> deviceList = GetDevices(deviceName, true);
            // Zero matches and duplicate matches both give null, so two converted devices sharing
            // a name make the lookup fail.
            if (deviceList.Count == 1)
            {
                return deviceList[0];
            }
            else
            {
                return null;
            }
        }

        public List<Device> GetDevices(string deviceName, bool onlyConverted)
        {
            List<Device> newDeviceList = new List<Device>();
            // A null or empty name returns an empty list instead of matching anything.
            if (String.IsNullOrEmpty(deviceName)) return newDeviceList;

            foreach (Device d in deviceList)
            {
                // Null entries are skipped, and both sides are lowercased, so "Modem" matches
                // "MODEM".
                if (d != null && d.Name.ToLower().Equals(deviceName.ToLower()))
                {
                    // With onlyConverted false, every name match is kept.
                    if (!onlyConverted || (onlyConverted && d.Converted))
                    {
                        newDeviceList.Add(d);
                    }
                }
            }
            return newDeviceList;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Devices: ");
            foreach (Device d in DeviceList)
            {
                builder.AppendLine(d.ToString());
            }
            builder.AppendLine("OpcoDefault: " + OpcoDefault.ToString());

            return builder.ToString();
        }
    }
}
