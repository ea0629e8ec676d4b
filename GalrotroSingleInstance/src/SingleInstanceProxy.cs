using System;

namespace Galrotro.SingleInstance
{
    /// <summary>
    /// The proxy class uses to wrap the specified object into
    /// a MarshalByRefObject.
    /// </summary>
    internal class SingleInstanceProxy : MarshalByRefObject
    {
        /// <summary>
        /// Set only by the constructor. Remote callers reach this object through the proxy and get
        /// it from the Instance getter.
        /// </summary>
        private ISingleInstance instance;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="instance">The object to wrap.</param>
        public SingleInstanceProxy(ISingleInstance instance)
        {
            // Null is rejected here, so Instance never returns null.
            if (instance == null)
            {
                throw new ArgumentNullException("instance", "cannot be null.");
            }

            this.instance = instance;
        }

        /// <summary>
        /// It keeps this object alive permanently.
        /// </summary>
        /// <returns>Null.</returns>
        public override object InitializeLifetimeService()
        {
            //Null means to keep object forever.
            return null;
        }

        /// <summary>
        /// Gets the wrapped object.
        /// </summary>
        /// <value>The wrapped object.</value>
        public ISingleInstance Instance
        {
            get
            {
                return this.instance;
            }
        }
    }
}
