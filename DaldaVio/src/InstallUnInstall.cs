/*
 * Holds one install record per machine (name, MAC, OS and times) and loads every stored record
 * through a new DataAccessLayer.
 */
using System;
using System.Collections.Generic;

namespace DaldaVio
{
    public class InstallUnInstall
    {
        public int AutoID { get; set; }
        public string MachineName { get; set; }
        public string MachineMac { get; set; }
        public string MachineOS { get; set; }
        public DateTime InstallDateTime { get; set; }
        /// <summary>
        /// Nullable, so a record can exist without an uninstall time.
        /// </summary>
        public DateTime? UnInstallDateTime { get; set; }

        public static List<InstallUnInstall> GetAllInstallUnInstall()
        {
            DataAccessLayer dl = new DataAccessLayer();
          return dl.GetAllInstallUnInstall();
        }
    }
}
