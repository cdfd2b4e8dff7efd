/*
 * Returns the configured connection string named CS, read anew on each access.
 */
using System.Configuration;

namespace ArmorSecurity
{
    public class ConnectionStrings
    {
        public static string CS
        {
            get { return ConfigurationManager.ConnectionStrings["CS"].ConnectionString; }
        }
    }
}
