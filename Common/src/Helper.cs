using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Common
{
    /// <summary>
    /// Registry, settings, language and network helpers shared by the Launcher and the Updater.
    /// </summary>
    public static class Helper
    {
        #region Registry paths

        /// <summary>
        /// The product's key: HKCU holds the user's values, HKLM the installer's.
        /// </summary>
        public const string RegistyPathLordeTo = @"Software\Galrotro\LordeTo";
        public const string RegistyPathLordeToLru = RegistyPathLordeTo + @"\Lru";
        /// <summary>
        /// The HKLM copies of the user's values.
        /// </summary>
        public const string RegistyPathLordeTo_CurrentUserBackup = RegistyPathLordeTo + @"\CurrentUserBackup";
        public const string RegistyPathLordeToLru_CurrentUserBackup = RegistyPathLordeTo_CurrentUserBackup + @"\Lru";

        #endregion

        #region Registry

        /// <summary>
        /// The value as text; string.Empty when the key or the value is missing, never null.
        /// </summary>
        public static string GetRegistryKeyValue(LoggerInstance logger, RegistryKey root, string path, string name)
        {
            using (RegistryKey key = root.OpenSubKey(path))
            {
                object value = key == null ? null : key.GetValue(name);
                if (value == null)
                {
                    logger.WriteLine("Can't find registry value " + root + @"\" + path + @"\" + name);
                    return string.Empty;
                }
                return value.ToString();
            }
        }

        public static void SetRegistryKeyValue(LoggerInstance logger, RegistryKey root, string path, string name, string value)
        {
            using (RegistryKey key = root.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
            logger.WriteLine(root + @"\" + path + @"\" + name + " = \"" + value + "\"");
        }

        public static void CreateRegistryKey(LoggerInstance logger, RegistryKey root, string path)
        {
            root.CreateSubKey(path).Close();
            logger.WriteLine("Created " + root + @"\" + path);
        }

        public static bool IsRegistryKeyExisting(RegistryKey root, string path)
        {
            using (RegistryKey key = root.OpenSubKey(path))
            {
                return key != null;
            }
        }

        public static bool IsRegistryValueExisting(RegistryKey root, string path, string name)
        {
            using (RegistryKey key = root.OpenSubKey(path))
            {
                return key != null && key.GetValue(name) != null;
            }
        }

        /// <summary>
        /// Logs the installer's values; with userKeys also the user's and their HKLM backups.
        /// </summary>
        public static void DumpRegistry(LoggerInstance logger, bool userKeys)
        {
            DumpKey(logger, Registry.LocalMachine, RegistyPathLordeTo);
            if (userKeys)
            {
                DumpKey(logger, Registry.CurrentUser, RegistyPathLordeTo);
                DumpKey(logger, Registry.CurrentUser, RegistyPathLordeToLru);
                DumpKey(logger, Registry.LocalMachine, RegistyPathLordeTo_CurrentUserBackup);
                DumpKey(logger, Registry.LocalMachine, RegistyPathLordeToLru_CurrentUserBackup);
            }
        }

        private static void DumpKey(LoggerInstance logger, RegistryKey root, string path)
        {
            using (RegistryKey key = root.OpenSubKey(path))
            {
                if (key == null)
                {
                    logger.WriteLine(root + @"\" + path + " is missing.");
                    return;
                }
                foreach (string name in key.GetValueNames())
                {
                    logger.WriteLine(root + @"\" + path + @"\" + name + " = \"" + key.GetValue(name) + "\"");
                }
            }
        }

        /// <summary>
        /// The Windows product name, such as "Windows 7 Professional".
        /// </summary>
        public static string GetOsInfo()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                object value = key == null ? null : key.GetValue("ProductName");
                return value == null ? string.Empty : value.ToString();
            }
        }

        #endregion

        #region Settings and languages

        /// <summary>
        /// The settings file in the program's own folder.
        /// </summary>
        public static string ConfigFilePathName
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml"); }
        }

        /// <summary>
        /// Throws when the file cannot be read or parsed.
        /// </summary>
        public static Settings LoadSettings(LoggerInstance logger)
        {
            logger.WriteLine("Loading " + ConfigFilePathName);
            using (FileStream stream = File.OpenRead(ConfigFilePathName))
            {
                Settings settings = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
                logger.WriteLine(settings.ToString());
                return settings;
            }
        }

        /// <summary>
        /// The languages of a Languages file; empty when it cannot be read.
        /// </summary>
        public static List<Language> LoadLanguages(string file, LoggerInstance logger)
        {
            try
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    return (List<Language>)new XmlSerializer(typeof(List<Language>), new XmlRootAttribute("Languages")).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                logger.WriteLine("Can't load languages from \"" + file + "\": " + e.Message);
                return new List<Language>();
            }
        }

        /// <summary>
        /// A decimal LCID as a culture name: "1031" gives "de-DE"; empty or unknown gives
        /// string.Empty.
        /// </summary>
        public static string ConvertLanguageCode(string code)
        {
            int lcid;
            if (!int.TryParse(code, out lcid))
            {
                return string.Empty;
            }
            try
            {
                return new CultureInfo(lcid).Name;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Fills each {Name} placeholder that names one of the installer's values (HKLM
        /// Software\Galrotro\LordeTo); others, such as {TM}, stay.
        /// </summary>
        public static string ReplacePlaceholder(LoggerInstance logger, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return Regex.Replace(text, @"\{(\w+)\}", delegate(Match m)
            {
                string name = m.Groups[1].Value;
                if (!IsRegistryValueExisting(Registry.LocalMachine, RegistyPathLordeTo, name))
                {
                    return m.Value;
                }
                return GetRegistryKeyValue(logger, Registry.LocalMachine, RegistyPathLordeTo, name);
            });
        }

        #endregion

        #region Network

        /// <summary>
        /// The page, or null when it cannot be fetched.
        /// </summary>
        public static string WebFetch(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadString(url);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True when the URL's host answers a ping within the time.
        /// </summary>
        public static bool PingUrl(LoggerInstance logger, string url, int timeoutMs)
        {
            try
            {
                string host = new Uri(url).Host;
                using (Ping ping = new Ping())
                {
                    IPStatus status = ping.Send(host, timeoutMs).Status;
                    logger.WriteLine("Ping " + host + ": " + status);
                    return status == IPStatus.Success;
                }
            }
            catch (Exception e)
            {
                logger.WriteLine("Can't ping \"" + url + "\": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Waits up to the given seconds (-1: without end) for a network connection; true once one
        /// is up.
        /// </summary>
        public static bool WaitForInternetConnection(LoggerInstance logger, int seconds)
        {
            for (int waited = 0; seconds < 0 || waited < seconds; waited++)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    return true;
                }
                Thread.Sleep(1000);
            }
            logger.WriteLine("No network connection after " + seconds + " s.");
            return false;
        }

        #endregion
    }
}
