// Stand-in for the update agent library FNCClient11Lib (not served): the agent object through
// which the Updater registers its product with the update server and gets its notifications.
using System;

namespace FNCClient11Lib
{
    /// <summary>
    /// The update agent.
    /// </summary>
    public class USAgentClass
    {
        /// <summary>
        /// Registers the product's version, language and update server URL.
        /// </summary>
        public void Register(string productCode, string version, LanguageCode language, string serverUrl, string name, bool replace, string parameters)
        {
            Agent.Register(productCode, version, language, serverUrl);
        }

        /// <summary>
        /// Removes the product's registration.
        /// </summary>
        public void Unregister(string productCode, string name, bool all)
        {
            Agent.Unregister(productCode);
        }

        /// <summary>
        /// Sets the product's update server URL.
        /// </summary>
        public void SetNotificationServerURL(string productCode, string serverUrl)
        {
            Agent.SetUrl(productCode, serverUrl);
        }

        /// <summary>
        /// True when the product's update server answers.
        /// </summary>
        public bool IsConnectedToNotificationServer(string productCode)
        {
            return Agent.Answers(productCode);
        }

        /// <summary>
        /// The notifications the update server lists for the product's version and language.
        /// </summary>
        public NotificationCollection GetNotificationCollection(string productCode)
        {
            return Agent.Notifications(productCode);
        }

        /// <summary>
        /// Shows the product's pending notifications (status "0") on standard output.
        /// </summary>
        public void ShowNotifications(string productCode, ApplicationContext context)
        {
            foreach (Notification notification in Agent.Notifications(productCode).Items)
            {
                if (notification.Status == "0")
                {
                    Console.WriteLine("Notification " + notification.Id + ": " + notification.Text);
                }
            }
        }
    }
}
