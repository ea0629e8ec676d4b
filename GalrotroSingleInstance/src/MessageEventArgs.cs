using System;

namespace Galrotro.SingleInstance
{
    /// <summary>
    /// The event argument is passed with events from SingleInstance.
    /// </summary>
    /// <seealso cref="ISingleInstance.OnNewInstanceCreated"/>
    /// <seealso cref="ISingleInstance.OnMessageReceived"/>
    [Serializable]
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor, which rejects null, so Message never returns null. The args
        /// cross the IPC remoting channel, so the type stays serializable.
        /// </summary>
        private object message;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="message"></param>
        public MessageEventArgs(object message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message", "message cannot be null.");
            }

            this.message = message;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public object Message
        {
            get
            {
                return this.message;
            }
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current
        /// <see cref="Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> that represents the current object.
        /// </returns>
        public override string ToString()
        {
            string messageValue = "*null*";

            if (this.message != null)
            {
                messageValue = this.message.ToString();
            }

            // For a message "hello" this returns "MessageEventArgs=hello".
            return "MessageEventArgs=" + messageValue;
        }
    }
}
