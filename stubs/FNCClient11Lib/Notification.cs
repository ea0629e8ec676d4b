// Stand-in for the update agent library FNCClient11Lib (not served): one notification that the
// update server lists for a product, and the collection of them.
using System.Collections.Generic;

namespace FNCClient11Lib
{
    /// <summary>
    /// A notification from the update server.
    /// </summary>
    public class Notification
    {
        internal string Id;
        internal string Status;
        internal string Text;

        /// <summary>
        /// Returns the value of a property.
        /// </summary>
        public string GetProperty(NotificationProperty property)
        {
            return Status;
        }
    }

    /// <summary>
    /// The notifications of a product, indexed from 1.
    /// </summary>
    public class NotificationCollection
    {
        internal List<Notification> Items = new List<Notification>();

        public int Count
        {
            get { return Items.Count; }
        }

        public object this[int index]
        {
            get { return Items[index - 1]; }
        }
    }
}
