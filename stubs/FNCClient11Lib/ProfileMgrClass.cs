// Stand-in for the update agent library FNCClient11Lib (not served): the profile manager, which
// keeps a product's profile values in groups and uploads them to the product's update server.
using System.Collections.Generic;
using System.Text;

namespace FNCClient11Lib
{
    /// <summary>
    /// The profile manager.
    /// </summary>
    public class ProfileMgrClass
    {
        // product -> group -> name -> value, kept for the process
        private static readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> profiles =
            new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        /// <summary>
        /// Removes a group and its values.
        /// </summary>
        public void DeleteGroup(string productCode, string group)
        {
            lock (profiles)
            {
                Dictionary<string, Dictionary<string, string>> groups;
                if (profiles.TryGetValue(productCode, out groups))
                {
                    groups.Remove(group);
                }
            }
        }

        /// <summary>
        /// Sets a value in a group.
        /// </summary>
        public void SetValue(string productCode, string group, string name, string value)
        {
            lock (profiles)
            {
                Dictionary<string, Dictionary<string, string>> groups;
                if (!profiles.TryGetValue(productCode, out groups))
                {
                    groups = profiles[productCode] = new Dictionary<string, Dictionary<string, string>>();
                }
                Dictionary<string, string> values;
                if (!groups.TryGetValue(group, out values))
                {
                    values = groups[group] = new Dictionary<string, string>();
                }
                values[name] = value;
            }
        }

        /// <summary>
        /// Sends all groups of the product to its update server; held until the product has one.
        /// </summary>
        public void UploadCollection(string productCode)
        {
            StringBuilder profile = new StringBuilder();
            lock (profiles)
            {
                Dictionary<string, Dictionary<string, string>> groups;
                if (profiles.TryGetValue(productCode, out groups))
                {
                    foreach (KeyValuePair<string, Dictionary<string, string>> group in groups)
                    {
                        foreach (KeyValuePair<string, string> value in group.Value)
                        {
                            profile.Append(group.Key).Append('\t').Append(value.Key).Append('\t').Append(value.Value).Append('\n');
                        }
                    }
                }
            }
            Agent.Upload(productCode, profile.ToString());
        }
    }
}
