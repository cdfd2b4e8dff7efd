/*
 * Reports the machine's OS product name, machine name and a MAC address, each computed again on
 * every property read. LicenceKeys uses MachineMac as the machine identity.
 */
using Microsoft.Win32;
using System;
using System.Net.NetworkInformation;


namespace DaldaVio
{
    public class SystemConfiguartion
    {
        public static string MachineOS
        {
            get
            {
                return GetOSFriendlyName();
            }
        }

        public static string MachineName
        {
            get
            {
                return Environment.MachineName;
            }
        }
        public static string MachineMac
        {
            get
            {
                return LocalMac();
            }
        }


        /// <summary>
        /// Takes the first adapter that is up, of any type and in the order the system lists them.
        /// Its value can therefore differ from PushNotification.GetMacAddress, which accepts only
        /// Ethernet adapters.
        /// </summary>
        private static string LocalMac()
        {
            string localMac = string.Empty;
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    localMac += adapter.GetPhysicalAddress().ToString();
                    break;
                }
            }

            return localMac;
        }
        /// <summary>
        /// Tries the Wow6432Node key first and falls back to the plain key. If both are absent, the
        /// result is just "OS Name: ".
        /// </summary>
        private static string GetOSFriendlyName()
        {
            OperatingSystem OS = Environment.OSVersion;
            String productName = @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion";
            RegistryKey rk = Registry.LocalMachine;
            RegistryKey rkSoftName = rk.OpenSubKey(productName);
            if (rkSoftName == null)
                rkSoftName = rk.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            using (rkSoftName)
                return string.Format("OS Name: {0}", rkSoftName == null ? null : rkSoftName.GetValue("ProductName"));


        }
    }
}
