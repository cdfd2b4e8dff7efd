/*
 * Holds the Reg_ and Un_Reg_ numbers and email IDs plus the install and uninstall URLs.
 * softwareConfig fetches a fresh copy from DataAccessLayer on each call.
 */
namespace DaldaVio
{
    public class SoftwareConfiguaration
    {
        public int AutoID { get; set; }
        public string Reg_Number { get; set; }
        public string Un_Reg_Number { get; set; }
        public string Reg_EmailID { get; set; }
        public string Un_Reg_EmailID { get; set; }
        public string InstallUrl { get; set; }
        public string UnInstallUrl { get; set; }

        public static SoftwareConfiguaration softwareConfig()
        {
            DataAccessLayer dl = new DataAccessLayer();
            return dl.softwareConfiguaration();
        }
    }
}
