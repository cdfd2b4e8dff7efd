/*
 * Checks, records and registers licence keys against rows read through DataAccessLayer.
 * IsValidLicenceKey decides whether this machine's MAC may use a key. RegisterLicenceKey first
 * writes an XML licence file beside the executable, with the key's Validity copied from its
 * database row, and then asks DataAccessLayer to record the registration.
 * SystemConfiguartion.MachineMac supplies the machine identity for both the check and the
 * registration.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace DaldaVio
{
    public class LicenceKeys
    {
        public int AutoID { get; set; }
        public string LKey { get; set; }
        public int NumberOfPC { get; set; }
        public List<string> MacAddresses { get; set; }
        public int Validity { get; set; }
        public DateTime? RDate { get; set; }
        public string Aff { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }




        /// <summary>
        /// The path is the running executable's folder plus licenceFile.xml, and each write
        /// replaces the file.
        /// </summary>
        public static string LicenceFile = Path.GetDirectoryName(Application.ExecutablePath) + "\\licenceFile.xml";
        /// <summary>
        /// Builds an ArmorLicence root with Registered, RegisteredDate, key and Validity children.
        /// The date is the current local time in the current culture's format.
        /// </summary>
        public static void WriteLicenceFileToSystem(string lk)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode rootNode = xmlDoc.CreateElement("ArmorLicence");
            xmlDoc.AppendChild(rootNode);
            XmlNode r = xmlDoc.CreateElement("Registered");
            r.InnerText = "true";
            rootNode.AppendChild(r);
            XmlNode rDate = xmlDoc.CreateElement("RegisteredDate");
            rDate.InnerText = DateTime.Now.ToString();
            rootNode.AppendChild(rDate);
            XmlNode key = xmlDoc.CreateElement("key");
            key.InnerText = lk;
            rootNode.AppendChild(key);
            XmlNode vaidity = xmlDoc.CreateElement("Validity");
            DataAccessLayer dl = new DataAccessLayer();
            // Validity comes from the first database row whose LKey equals lk.
            int valid = dl.LicenceKeysList().Where(k => k.LKey == lk).FirstOrDefault().Validity;
            vaidity.InnerText = valid.ToString();
            rootNode.AppendChild(vaidity);
            xmlDoc.Save(LicenceFile);
           
        }

        public static bool RegisterLicenceKey(string lk)
        {
            // The file is saved before the database call, so it is on disk whatever
            // RegisterLicence returns.
            WriteLicenceFileToSystem(lk);
            DataAccessLayer dl = new DataAccessLayer();
            return dl.RegisterLicence(lk, SystemConfiguartion.MachineMac, SystemConfiguartion.MachineMac, SystemConfiguartion.MachineMac);
        }
        /// <summary>
        /// An unknown key gives false. Example: with NumberOfPC 3, two MACs stored and this MAC
        /// absent, 2 &lt; 3 gives true; with three stored it needs a match.
        /// </summary>
        public static Boolean IsValidLicenceKey(string lk)
        {
           Boolean isValid = false;
           
           DataAccessLayer dl = new DataAccessLayer();
           LicenceKeys licenceKey = dl.LicenceKeysList().Where(lkl => lkl.LKey == lk).FirstOrDefault();
            if (licenceKey != null)
            {
                // A stored MAC equal to this machine's makes the key valid whatever NumberOfPC
                // holds.
                if (licenceKey.MacAddresses!=null)
                    if (licenceKey.MacAddresses.Contains(SystemConfiguartion.MachineMac))
                        isValid = true;
                if (licenceKey.NumberOfPC == 1)
                {
                    if (licenceKey.MacAddresses == null)
                    {
                        isValid = true;
                    }
                   
                }
                else if (licenceKey.NumberOfPC > 1)
                {
                   

                    // A multi-PC key with no MACs recorded yet returns true at once.
                    if (licenceKey.MacAddresses == null)
                        return isValid = true;
                    else if (licenceKey.MacAddresses.Count < licenceKey.NumberOfPC)
                    {
                        isValid = true;
                    }
                   
                }
            }
            return isValid;
        }
    }
}
