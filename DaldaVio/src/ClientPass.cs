/*
 * Represents one saved website credential and supports three operations: listing only Active
 * credentials, deleting one by its AutoID string, and inserting one built from a userpass entry.
 * Each insert is tagged with this machine's MAC. It is attributed to the user in the login file,
 * or to the MAC itself when that file cannot be loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace DaldaVio
{
    public class ClientPass
    {
        public int AutoID { get; set; }
        public string UserID { get; set; }
        public string MacAddress { get; set; }
        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string HidePassword { get; set; }
        public string HideImage { get; set; }
        public string WebsiteUrl { get; set; }
        public DateTime DateTime { get; set; }
        public PasswordStatus PasswordStatus { get; set; }

        public static List<ClientPass> GetAllClientPass()
        {
            DataAccessLayer dl = new DataAccessLayer();
            return dl.clientPass().Where(cp => cp.PasswordStatus == PasswordStatus.Active).ToList();
        }

        public static void DeletePassword(string clientPassAutoID)
        {
            DataAccessLayer dl = new DataAccessLayer();
            dl.DeletePassword(clientPassAutoID);
        }

        public static void InsertNewPassword(userpass fd)
        {
            ApplicationUsers apUser = BusinessAccessLayer.ApplicationUser();
            if (apUser != null)
            {
                // Only five properties are set. AutoID, DateTime, the hide fields and
                // PasswordStatus reach InsertClientPass with their type defaults.
                ClientPass clientPass = new ClientPass()
                {
                    MacAddress = SystemConfiguartion.MachineMac,
                    Password = fd.Password,
                    Url = fd.Url,
                    UserID = apUser.EmailID,
                    UserName = fd.UserName
                };
                DataAccessLayer dl = new DataAccessLayer();
                dl.InsertClientPass(clientPass);
            }
            else
            {
                // When no one is signed in, the MAC also serves as the user ID, so the entry still
                // belongs to this machine.
                ClientPass clientPass = new ClientPass()
                {
                    MacAddress = SystemConfiguartion.MachineMac,
                    Password = fd.Password,
                    Url = fd.Url,
                    UserID = SystemConfiguartion.MachineMac,
                    UserName = fd.UserName
                };
                DataAccessLayer dl = new DataAccessLayer();
                dl.InsertClientPass(clientPass);
            }
        }
    }
}
