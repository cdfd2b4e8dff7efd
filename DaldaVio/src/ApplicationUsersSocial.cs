/*
 * Holds one social-login record and forwards three operations to static DataAccessLayer methods
 * with no logic of its own: creating a user, replacing an access token looked up by email, and
 * listing all records.
 */
using System;
namespace DaldaVio
{
    public class ApplicationUsersSocial
    {
        public int AutoID { get; set; }
        public string Name { get; set; }
        public string EmailID { get; set; }
        public string AccessTocken { get; set; }
        public DateTime DateTime { get; set; }

        public static void NewSocialUser(String name, String email, String tocken)
        {
            DataAccessLayer.NewSocialUser(name, email, tocken);
        }
        public static void UpdateAccessTocken(String email, String accessTocken)
        {
            DataAccessLayer.UpdateAccessTocken(email, accessTocken);
        }
        public static System.Collections.Generic.List<ApplicationUsersSocial> socialUsers()
        {
            return DataAccessLayer.socialUser();
        }
    }
}
