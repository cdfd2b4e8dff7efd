/*
 * Plain holder for a URL with its user name and password.
 */
using System;

namespace  DaldaVio
{
    public class userpass
    {
        public String Url { get; set; }
        public String UserName { get; set; }
        public String Password { get; set; }
    }
}
