// Stand-in for the product's installer, which on Windows writes the product's values under
// HKLM Software\Galrotro\LordeTo and finds Windows' own keys in place. Under Mono none of them
// exist: this program writes each Name=Value of its command line into that key (ProductName goes
// to Windows' HKLM SOFTWARE\Microsoft\Windows NT\CurrentVersion) and creates the Windows keys
// that the Launcher opens.
using System;
using Microsoft.Win32;

namespace Galrotro.Stubs.Installer
{
    public static class Program
    {
        private const string ProductKey = @"Software\Galrotro\LordeTo";
        private const string WindowsVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Example: Installer.exe SetupDirectory=/opt/product VF_PLMN=26202 Updating=weekly
        /// </summary>
        public static int Main(string[] args)
        {
            foreach (string arg in args)
            {
                int pos = arg.IndexOf('=');
                if (pos < 1)
                {
                    Console.Error.WriteLine("Usage: Installer.exe Name=Value ...");
                    return 1;
                }
                string name = arg.Substring(0, pos);
                string key = name == "ProductName" ? WindowsVersionKey : ProductKey;
                using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                {
                    k.SetValue(name, arg.Substring(pos + 1));
                }
            }

            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum").Close();
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}").Close();
            return 0;
        }
    }
}
