using System;
using System.Runtime.Serialization;

namespace Galrotro.SingleInstance
{
    /// <summary>
    /// Represents SingleInstance exceptions.
    /// </summary>
    [Serializable]
    public class SingleInstanceException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SingleInstanceException()
        { }

        /// <summary>
        /// Constructor with parameter.
        /// </summary>
        /// <param name="message"></param>
        public SingleInstanceException(string message)
            : base(message)
        { }

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public SingleInstanceException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected SingleInstanceException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }
}
