/*
 * Holds one registered customer (name, email, MAC, licence key and time) and loads the full list
 * through a new DataAccessLayer on each call.
 */
using System;
using System.Collections.Generic;

namespace DaldaVio
{
    public class RegisteredCustomer
    {
        public int AutoID { get; set; }
        public string FullName { get; set; }
        public string EmailID { get; set; }
        public string MacAddress { get; set; }
        public string LKey { get; set; }
        public DateTime DateTime { get; set; }

        public static List<RegisteredCustomer> AllRegisteredCustomers()
        {
            DataAccessLayer dl = new DataAccessLayer();
            return dl.RegisteredCustomers();
        }
    }
}
