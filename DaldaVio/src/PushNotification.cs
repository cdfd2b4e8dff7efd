/*
 * Reads scheduled messages from tblScheduledMessages and raises onNewMessage with the full list
 * whenever SQL Server query notification reports a change. GetMessages attaches a one-shot
 * SqlDependency to its query before running it. dep_OnChange reloads through GetMessages, which
 * subscribes again, so the chain continues after each handled change. MarkRead records delivery by
 * appending this machine's MAC to the comma-separated MDeleveredTos column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;

namespace DaldaVio
{
    public class PushNotification
    {
        /// <summary>
        /// The constructor, finalizer, reads and updates all use this value, so SqlDependency
        /// starts and stops on the same connection string.
        /// </summary>
        private static readonly string CS = ArmorSecurity.ConnectionStrings.CS;



        public int AutoID { get; set; }
        public string MHeader { get; set; }
        public string MBody { get; set; }
        public string MReadMoreLink { get; set; }
        public List<string> MDeleveredTos { get; set; }
        public DateTime MDateTime { get; set; }


        public PushNotification()
        {
            // This runs for every instance, including each one that GetMessages builds per row.
            SqlDependency.Start(PushNotification.CS);
        }

        /// <summary>
        /// Stops the listener when the garbage collector finalizes the instance, which happens at
        /// no fixed time.
        /// </summary>
        ~PushNotification()
        {
            SqlDependency.Stop(PushNotification.CS);
        }
        public delegate void onNewMessageDel(List<PushNotification> messages);
        public event onNewMessageDel onNewMessage;
        public List<PushNotification> GetMessages()
        {
            List<PushNotification> messages = new List<PushNotification>();
            using (SqlConnection conn = new SqlConnection(PushNotification.CS))
            {
                SqlCommand cmd = new SqlCommand(@"SELECT [AutoID]
      ,[MHeader]
      ,[MBody]
      ,[MReadMoreLink]
      ,[MDeleveredTos]
      ,[MDateTime]
  FROM [dbo].[tblScheduledMessages]", conn);
                // The dependency must be bound before ExecuteReader runs; it fires at most once
                // and then needs a fresh query to register again.
                SqlDependency dep = new SqlDependency(cmd);
                dep.OnChange += new OnChangeEventHandler(dep_OnChange);
                conn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PushNotification message = new PushNotification();
                        message.AutoID = Convert.ToInt32(reader["AutoID"]);
                        message.MBody = reader["MBody"].ToString();
                        message.MDateTime = Convert.ToDateTime(reader["MDateTime"]);
                        // A NULL column becomes a null list, and "A,B" becomes a two-item list of
                        // "A" and "B".
                        message.MDeleveredTos = reader["MDeleveredTos"] == DBNull.Value ? null : GetList(reader["MDeleveredTos"].ToString());
                        message.MHeader = reader["MHeader"].ToString();
                        message.MReadMoreLink = reader["MReadMoreLink"].ToString();
                        messages.Add(message);
                    }
                }
                return messages;
            }
        }

        public static void MarkRead(PushNotification message)
        {
            using (SqlConnection conn = new SqlConnection(PushNotification.CS))
            {
                // A non-null list belongs to the message, so the MAC is added to it in place;
                // calling twice stores the MAC twice.
                List<string> deliveredTos = message.MDeleveredTos ?? new List<string>();
                deliveredTos.Add(GetMacAddress());
                SqlCommand cmd = new SqlCommand("update tblScheduledMessages set MDeleveredTos=@deliveredTos where AutoID=@autoID", conn);
                // Example: an existing "A1" plus MAC "B2" is written back as "A1,B2".
                cmd.Parameters.AddWithValue("@deliveredTos", string.Join(",", deliveredTos));
                cmd.Parameters.AddWithValue("@autoID", message.AutoID);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        private List<string> GetList(string str)
        {
            return str.Split(new Char[] { ',' }).ToList();
        }
        private void dep_OnChange(object sender, SqlNotificationEventArgs e)
        {
            // Any notification type, including subscription errors, triggers a full reload.
            if (onNewMessage != null)
            {
                onNewMessage(GetMessages());
            }
        }

        /// <summary>
        /// Takes the first Ethernet adapter that is up and returns its address as unseparated hex
        /// digits, or an empty string if there is none.
        /// </summary>
        public static string GetMacAddress()
        {
            String mac = "";
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet && nic.OperationalStatus == OperationalStatus.Up)
                {
                    mac += nic.GetPhysicalAddress().ToString();
                    break;
                }
            }

            return mac;
        }



    }
}
