// Stand-in for the update agent of FNCClient11Lib (not served): what the agent keeps for the
// process (each product's registration and its held profile upload) and its plain HTTP calls
// to a product's update server (stubs/updateserver):
//   GET  <url>                                                 answers: the server is there
//   GET  <url>notifications?product=P&version=V&language=LCID  lines "id<TAB>status<TAB>text"
//   POST <url>profile?product=P                                lines "group<TAB>name<TAB>value"
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace FNCClient11Lib
{
    internal static class Agent
    {
        #region Registrations

        private class Registration
        {
            public string Url;
            public string Version;
            public LanguageCode Language = LanguageCode.lcEngUS;
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<string, Registration> registrations = new Dictionary<string, Registration>();
        private static readonly Dictionary<string, string> heldUploads = new Dictionary<string, string>();

        internal static void Register(string product, string version, LanguageCode language, string url)
        {
            lock (sync)
            {
                registrations[product] = new Registration { Url = url, Version = version, Language = language };
            }
            SendHeldUpload(product);
        }

        internal static void Unregister(string product)
        {
            lock (sync)
            {
                registrations.Remove(product);
            }
        }

        internal static void SetUrl(string product, string url)
        {
            lock (sync)
            {
                Registration registration;
                if (!registrations.TryGetValue(product, out registration))
                {
                    registration = registrations[product] = new Registration();
                }
                registration.Url = url;
            }
            SendHeldUpload(product);
        }

        private static Registration Find(string product)
        {
            lock (sync)
            {
                Registration registration;
                registrations.TryGetValue(product, out registration);
                return registration != null && !string.IsNullOrEmpty(registration.Url) ? registration : null;
            }
        }

        #endregion

        #region Server calls

        /// <summary>
        /// True when the product's server gives any HTTP answer.
        /// </summary>
        internal static bool Answers(string product)
        {
            Registration registration = Find(product);
            if (registration == null)
            {
                return false;
            }
            try
            {
                Call(registration.Url, string.Empty, null);
                return true;
            }
            catch (WebException ex)
            {
                return ex.Response != null;
            }
        }

        /// <summary>
        /// The notifications the product's server lists for the registered version and language.
        /// </summary>
        internal static NotificationCollection Notifications(string product)
        {
            NotificationCollection collection = new NotificationCollection();
            Registration registration = Find(product);
            if (registration == null)
            {
                return collection;
            }
            string query = "notifications?product=" + Uri.EscapeDataString(product)
                + "&version=" + Uri.EscapeDataString(registration.Version ?? string.Empty)
                + "&language=" + (int)registration.Language;
            foreach (string line in Call(registration.Url, query, null).Split('\n'))
            {
                string[] fields = line.TrimEnd('\r').Split(new char[] { '\t' }, 3);
                if (fields.Length == 3)
                {
                    collection.Items.Add(new Notification { Id = fields[0], Status = fields[1], Text = fields[2] });
                }
            }
            return collection;
        }

        /// <summary>
        /// Sends a profile to the product's server, or holds it until the product has a server.
        /// </summary>
        internal static void Upload(string product, string profile)
        {
            lock (sync)
            {
                heldUploads[product] = profile;
            }
            SendHeldUpload(product);
        }

        private static void SendHeldUpload(string product)
        {
            Registration registration = Find(product);
            string profile;
            lock (sync)
            {
                if (registration == null || !heldUploads.TryGetValue(product, out profile))
                {
                    return;
                }
            }
            try
            {
                Call(registration.Url, "profile?product=" + Uri.EscapeDataString(product), profile);
                lock (sync)
                {
                    if (heldUploads[product] == profile)
                    {
                        heldUploads.Remove(product);
                    }
                }
            }
            catch (WebException)
            {
                // Still held: sent again when the product next gets its server.
            }
        }

        /// <summary>
        /// GET (body null) or POST of the body to the server URL plus the path; returns the answer.
        /// </summary>
        private static string Call(string url, string path, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.TrimEnd('/') + "/" + path);
            request.Proxy = null;
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.Method = "POST";
                request.ContentType = "text/plain; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion
    }
}
