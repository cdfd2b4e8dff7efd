/*
 * Collects the client's application-level helpers. Licence checks compare the local licence XML
 * and this machine's MAC against the key list from DataAccessLayer, and the signed-in user is read
 * back from the login XML that ApplicationUsers writes. The class also handles window state,
 * background notifications, restart, shutdown, starting an updater and downloading the activation
 * email template. XmlLicenceFile and ApplicationUser return null when their file cannot be loaded,
 * and the checks built on them treat null as not registered or not signed in. The static dl field
 * is replaced on each licence check.
 */
using System.Linq;
using System.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net;

using ArmorSecurity;

namespace DaldaVio
{
    public class BusinessAccessLayer
    {
        public static string RegisterNowUrl = "http://www.securevault.example/register.html";

        public static string CustomWebAPIDomain
        {
            get { return "http://api.winform.securevault.example/"; }
        }

        public static string HelpUrl = "http://help.securevault.example/";

        public static string ApplicationLocation
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        public static DataAccessLayer dl;

        /// <summary>
        /// A key is accepted if this MAC is already bound to it, or if a seat is free. A seat is
        /// free on a single-seat key with no bound list, or on a multi-seat key with no list or
        /// fewer bound MACs than NumberOfPC. For example, NumberOfPC 3 with two bound MACs accepts
        /// any MAC, but with three bound it accepts only those three. An unknown key returns false.
        /// </summary>
        public static bool IsValidLicenceKey(string lk, string mac)
        {
            dl = new DataAccessLayer();
            bool islk = false;
            var licencekey = dl.LicenceKeysList().Where(lkl => lkl.LKey == lk).FirstOrDefault();
            if (licencekey != null)
            {
                if (licencekey.MacAddresses != null)
                    if (licencekey.MacAddresses.Contains(mac))
                        islk = true;

                if (licencekey.NumberOfPC == 1)
                {
                    if (licencekey.MacAddresses == null)
                    {
                        islk = true;
                    }
                }
                else if (licencekey.NumberOfPC > 1)
                {
                    if (licencekey.MacAddresses == null)
                        return true;
                    else
                    {
                        if (licencekey.MacAddresses.Count < licencekey.NumberOfPC)
                        {
                            islk = true;
                        }
                    }
                }
            }
            return islk;
        }

        public static void Notification(Form formNotification)
        {
            // ShowDialog blocks only this new thread until the form closes, so the caller keeps
            // running. The thread must be STA to host a WinForms form.
            Thread th = new Thread(() => ShowNotification(formNotification));
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }
        static void ShowNotification(Form formNotific)
        {
            formNotific.ShowDialog();
        }
        /// <summary>
        /// After the first activation, each call toggles between minimized and normal, and a
        /// maximized form is left as is. The first activation always restores the form to normal.
        /// </summary>
        public static void FormActivated(Form fm, bool isFirstTime)
        {
            if (!isFirstTime)
            {
                if (fm.WindowState == FormWindowState.Minimized)
                {
                    fm.WindowState = FormWindowState.Normal;
                }
                else if (fm.WindowState == FormWindowState.Normal)
                {
                    fm.WindowState = FormWindowState.Minimized;
                }
            }
            else
            {
                fm.WindowState = FormWindowState.Normal;
            }
        }

        public static void checkForUpdate(string productName, string version, bool isSilentUpdate)
        {
            try
            {
                // Any failure to start the updater is swallowed, so the caller gets no sign that
                // no update check ran.
                Process ArmorUpdate = new Process();
                ArmorUpdate.StartInfo.FileName = "DorteLixUpdate.exe";
                // The values are joined with single spaces and no quoting, so a version or product
                // name that contains a space arrives as several arguments.
                ArmorUpdate.StartInfo.Arguments = version + " " + productName + " " + isSilentUpdate.ToString();
                ArmorUpdate.Start();
            }
            catch (Exception) { }
        }

        public static List<string> GetMacAddress(string macString)
        {
            // An empty string gives a one-element list holding an empty string, and null throws.
            return macString.Split(',').ToList();
        }

        public static LicenceXmlDocumnet XmlLicenceFile()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the loader does not fetch external DTDs or entities that the file
            // references.
            doc.XmlResolver = null;
            try
            {
                doc.Load(LicenceKeys.LicenceFile);
            }
            catch
            {
                return null;
            }
            LicenceXmlDocumnet lxml = new LicenceXmlDocumnet();
            // Only the root's direct children are read. Unknown elements are ignored, missing ones
            // keep their defaults, and a repeated element overwrites the earlier value.
            foreach (XmlNode xnode in doc.DocumentElement.ChildNodes)
            {
                if (xnode.Name == "Registered")
                {
                    lxml.Registered = xnode.InnerText;
                }
                else if (xnode.Name == "key")
                {
                    lxml.key = xnode.InnerText;
                }
                else if (xnode.Name == "RegisteredDate")
                {
                    lxml.RegisteredDate = xnode.InnerText;
                }
                else if (xnode.Name == "Validity")
                {
                    // int.Parse throws on non-numeric text, and that exception is not caught here.
                    lxml.Validity = int.Parse(xnode.InnerText);
                }
            }
            return lxml;
        }

        public static ApplicationUsers ApplicationUser()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(ApplicationUsers.LoggedInFile);
            }
            catch
            {
                return null;
            }
            ApplicationUsers apuser = new ApplicationUsers();
            foreach (XmlNode xnode in doc.DocumentElement.ChildNodes)
            {
                // UserName is stored in EmailID, and PassWord is passed through
                // CriptoGraphy.Decrypt.
                if (xnode.Name == "UserName")
                {
                    apuser.EmailID = xnode.InnerText;
                }
                else if (xnode.Name == "PassWord")
                {
                    apuser.Password = ArmorSecurity.CriptoGraphy.Decrypt(xnode.InnerText);
                }
                else if (xnode.Name == "FullName")
                {
                    apuser.FullName = xnode.InnerText;
                }
            }
            return apuser;
        }

        public static bool IsAuthonticated()
        {
            bool isAuthonticated = false;
            ApplicationUsers au = ApplicationUser();
            // Being signed in only means the login file loads as XML. Its contents are not
            // checked.
            if (au != null)
            {
                isAuthonticated = true;
            }
            return isAuthonticated;
        }
        public static bool IsRegisteredVersion()
        {
            bool isIsRegistered = false;
            try
            {
                LicenceXmlDocumnet lxd = XmlLicenceFile();

                if (lxd != null)
                {
                    DateTime date1 = Convert.ToDateTime(lxd.RegisteredDate);
                    DateTime dateNow = DateTime.Now;
                    int validity = lxd.Validity;
                    // Elapsed days are truncated: 30.9 days counts as 30 and passes when Validity
                    // is 30, but 31 days fails. The key must also still be in the data layer's
                    // list.
                    int daysLeft = (int)(dateNow - date1).TotalDays;
                    dl = new DataAccessLayer();
                    var licencekey = dl.LicenceKeysList().Where(lkl => lkl.LKey == lxd.key).FirstOrDefault();
                    if (licencekey != null)
                    {
                        if (daysLeft <= validity)
                        {
                            isIsRegistered = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any failure, including a bad date, a bad Validity value or a data-layer error,
                // is logged and reported as not registered.
                DataAccessLayer.ErrorLogger(Ex);
            }
            return isIsRegistered;
        }
        /// <summary>
        /// Returns 0 when there is no licence file or when the elapsed days exceed Validity. There
        /// is no try block here, so parse errors propagate to the caller.
        /// </summary>
        public static int registrationdaysLeft()
        {
            int daysLeft = 0;
            LicenceXmlDocumnet lxd = XmlLicenceFile();

            if (lxd != null)
            {
                DateTime date1 = Convert.ToDateTime(lxd.RegisteredDate);
                DateTime dateNow = DateTime.Now;
                int validity = lxd.Validity;
                int elapsedDays = (int)(dateNow - date1).TotalDays;
                if (elapsedDays <= validity)
                {
                    daysLeft = (int)(dateNow - date1).TotalDays;
                }
            }
            return daysLeft;
        }
        public static void resetnew()
        {
            ProcessStartInfo Info = new ProcessStartInfo();
            // ping -n 2 delays cmd by about a second before it relaunches the executable, which
            // gives this instance time to exit first. The path is quoted so folders with spaces
            // work.
            Info.Arguments = "/C ping 127.0.0.1 -n 2 && \"" + Application.ExecutablePath + "\"";
            Info.WindowStyle = ProcessWindowStyle.Hidden;
            Info.CreateNoWindow = true;
            Info.FileName = "cmd.exe";
            Process.Start(Info);
            Application.Exit();
        }

        public static void RestartApplication()
        {
            // The new instance starts before this one shuts down, so both run briefly at the same
            // time.
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = Application.ExecutablePath;
            myProcess.Start();

            ShutDownApplication();
        }
        public static void ShutDownApplication()
        {
            Thread th = new Thread(ShutDown);
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }

        static void ShutDown()
        {
            try
            {
                Process currentProcess = Process.GetProcessById(Process.GetCurrentProcess().Id);
                currentProcess.Kill();
            }
            finally
            {
                Application.Exit();
            }
        }

        public static string MacAddress()
        {
            string macAddresses = string.Empty;

            // Only the first interface in enumeration order whose status is Up is used. Its
            // address comes out as hex digits with no separators, and the result is empty when no
            // interface is Up.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    macAddresses += nic.GetPhysicalAddress().ToString();
                    break;
                }
            }
            return macAddresses;
        }

        public static string System32Folder = Environment.GetFolderPath(Environment.SpecialFolder.System);

        public static string PopulateActivationEmailBody(string fn, string url)
        {
            string body = string.Empty;
            // The template is downloaded synchronously on every call, and network errors propagate
            // to the caller.
            WebRequest myWebRequest = WebRequest.Create(CustomWebAPIDomain + "EmailTemplate/activate-account-template.html");
            WebResponse myWebResponse = myWebRequest.GetResponse();
            using (StreamReader reader = new StreamReader(myWebResponse.GetResponseStream()))
            {
                body = reader.ReadToEnd();
            }
            body = body.Replace("{CustFullName}", fn);
            body = body.Replace("{activationUrl}", url);
            return body;
        }
    }
}
