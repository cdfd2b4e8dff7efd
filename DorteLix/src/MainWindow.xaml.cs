/*
 * Main window of a password list. At start it checks registration, sets the contact and version
 * labels, starts a reminder timer for trial copies, then loads saved passwords on a
 * BackgroundWorker. The worker reads all entries from the data layer and keeps those whose
 * MacAddress matches this machine. It turns them into display rows in lsuserpass, which the show,
 * copy, delete, search and CSV download handlers all read. Actions for registered copies open a
 * feature or license dialog otherwise, and closing hides the window to a system-tray icon whose
 * exit item kills the process.
 */
using DorteLix.App_Page;
using MahApps.Metro.Controls;
using DaldaVio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;

using System.Data;
using MaterialDesignThemes.Wpf;
using System.Net.Http;
using Microsoft.AspNet.SignalR.Client;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using Clipboard = System.Windows.Clipboard;
using Application = System.Windows.Application;


namespace DorteLix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// State that ShowMainWindow and ShowTools reapply when the window comes back from the
        /// tray.
        /// </summary>
        public WindowState lastWindowState;
        /// <summary>
        /// Current trial reminder window, or null before the first one; shownotiofication replaces
        /// it while it is visible.
        /// </summary>
        private App_Page.reminder rs;
        private BackgroundWorker bg;
        /// <summary>
        /// Entries for this machine as loaded, before display rows are built from them.
        /// </summary>
        public List<ClientPass> lspass = new List<ClientPass>();
        /// <summary>
        /// Display rows bound to lvUsers: the same entries with Url cut to its host and the
        /// password masked by default. bindPasswords replaces the whole list, and the handlers look
        /// rows up here by AutoID.
        /// </summary>
        private List<ClientPass> lsuserpass = new List<ClientPass>();
        DispatcherTimer popuptimer = new DispatcherTimer();

        List<chat> lschat = new List<chat>();
        /// <summary>
        /// Rows for the CSV export, rebuilt on each download.
        /// </summary>
        public List<UserDetail> lsdownload=new List<UserDetail>();

        /// <summary>
        /// Default contact number; getSoftwareConfig replaces it from the software configuration
        /// when one is returned.
        /// </summary>
        public static string phn = "1-800-555-0100";

        public static string mail = "care@vault-vendor.example";

        /// <summary>
        /// Passed to TimeSpan.FromMinutes, so 3 * 60 = 180 makes the trial reminder fire every
        /// three hours.
        /// </summary>
        private static int popuptime = 3 * 60;
        private bool _isRegistered = false;

        DataAccessLayer dl = new DataAccessLayer();
        public MainWindow()
        {
            InitializeComponent();
            // Registration decides the contact shown, the version label, the Register link and the trial timer. It
            // also gates show, copy, delete and download in the handlers below.
            if (BusinessAccessLayer.IsRegisteredVersion())
            {
                _isRegistered = true;
            }
            // Must run after _isRegistered is set, because it picks the registered or trial
            // contact, and before the labels below read phn and mail.
            getSoftwareConfig();
            lblMail.Content = mail;
            lblPhone.Content = phn;
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            if (_isRegistered)
            {
                btnRegister.Visibility = Visibility.Hidden;
                lblVersionInfo.Content = "DorteLix " + version ;
            }
            else
            {
                lblVersionInfo.Content = "DorteLix " + version + " trial";
                popuptimer.Interval = TimeSpan.FromMinutes(popuptime);
                popuptimer.Tick += popuptimer_Tick;
                popuptimer.Start();

            }
            // Loading starts last and runs on a background thread, so the window opens before the
            // list is filled.
            getPass();
        }
        private void Update_App(string str)
        {
            try
            {
                string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Process prs = new Process();
                prs.StartInfo.FileName = "DorteLixUpdate.exe";
                prs.StartInfo.Arguments = appVersion + " DorteLix "+str;
                prs.Start();
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }
        /// <summary>
        /// Each call makes a new BackgroundWorker, so a reload while one is running starts a second
        /// load instead of waiting. Every completion binds whatever lsuserpass holds at that
        /// moment.
        /// </summary>
        private void getPass()
        {
            bg = new BackgroundWorker();
            bg.DoWork += Bg_DoWork;
            bg.RunWorkerCompleted += Bg_RunWorkerCompleted;
            bg.WorkerReportsProgress = true;
            bg.RunWorkerAsync();
        }

        private void Bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Clearing ItemsSource first makes the ListView rebuild even though the same list
                // object may be assigned again. The spinner and dimming set in Bg_DoWork are
                // undone here.
                this.Dispatcher.Invoke(() =>
                {
                    lvUsers.ItemsSource = null;
                    lvUsers.ItemsSource = lsuserpass;
                    metroProgres.Visibility = Visibility.Hidden;
                    stackPasswordlist.Opacity = 1;

                });

            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }

        /// <summary>
        /// Runs on a worker thread, so UI changes go through Dispatcher.Invoke. An exception during
        /// loading is logged and leaves lsuserpass as it was, but the completion step still rebinds
        /// it.
        /// </summary>
        private void Bg_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                 

                this.Dispatcher.Invoke(() =>
                {
                    metroProgres.Visibility = Visibility.Visible;
                    stackPasswordlist.Opacity = 0.4;

                });
                // Waits about five seconds (100 × 50 ms) with the progress spinner showing before
                // loading.
                for (int i = 0; i < 100; i++)
                {
                    System.Threading.Thread.Sleep(50);
                }
                bindPasswords();
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }

        /// <summary>
        /// Reads every stored entry, keeps only those saved with this machine's MAC address, and
        /// maps each one to a display row.
        /// </summary>
        public void bindPasswords()
        {
            string mac = SystemConfiguartion.MachineMac;
            lspass = dl.clientPass();
            lspass = lspass.Where(cp => cp.MacAddress == mac).ToList();
            // Filled in a new list that replaces the shown one, so loads running at once never share rows.
            List<ClientPass> rows = new List<ClientPass>();
            if (lspass.Count != 0)
            {
                foreach (ClientPass cp in lspass)
                {
                    string[] Url = cp.Url.Split('/');
                    // Rows start masked with the EyeOffOutline icon name; WebsiteUrl asks Google's
                    // favicon service for the host's icon.
                    rows.Add(new ClientPass { AutoID = cp.AutoID, DateTime = cp.DateTime, MacAddress = cp.MacAddress, Password = cp.Password, PasswordStatus = cp.PasswordStatus, Url = Url[2], UserID = cp.UserID, UserName = cp.UserName, HidePassword = "********", HideImage = "EyeOffOutline", WebsiteUrl = "https://www.google.com/s2/favicons?domain=" + Url[2] });



                }

            }
            lsuserpass = rows;
        }

        /// <summary>
        /// Leaves the default contact in place when no configuration is returned.
        /// </summary>
        private void getSoftwareConfig()
        {
            SoftwareConfiguaration sc = SoftwareConfiguaration.softwareConfig();
            if (sc != null)
            {
                if (_isRegistered)
                {
                    phn = sc.Reg_Number;
                    mail = sc.Reg_EmailID;
                }
                else
                {
                    phn = sc.Un_Reg_Number;
                    mail = sc.Un_Reg_EmailID;
                }
            }
        }

        void popuptimer_Tick(object sender, EventArgs e)
        {
            shownotiofication();
        }
        /// <summary>
        /// Trial only. Opens a reminder if none exists yet, and closes and replaces the current one
        /// while it is visible. A hidden reminder is left as it is and not shown again.
        /// </summary>
        private void shownotiofication()
        {
            if (!_isRegistered)
            {
                string ph = phn;
                if (rs == null)
               {
                    rs = new reminder(ph);
                   rs.Show();
               }
               else
             {
                  if (rs.Visibility == Visibility.Hidden)
                 {

               }
               else if (rs.Visibility == Visibility.Visible)
                 {
                    rs.Close();
                   rs = null;
                    rs = new reminder(ph);
                 rs.Show();
               }
              }
              }
        }
        private void popupNotifier1_Click(object sender, EventArgs e)
        {
            Process.Start("http://www.vault-vendor.example/");
        }

        #region SystemTray


        private NotifyIcon _notifyIcon;
        private bool _isNotifyIcon = false;
        /// <summary>
        /// Creates the tray icon only once; _isNotifyIcon stops later closes from adding more
        /// icons. Double-click and the Open menu item both call ShowMainWindow.
        /// </summary>
        private void notifyicon()
        {
            if (!_isNotifyIcon)
            {
                _isNotifyIcon = true;
                _notifyIcon = new NotifyIcon();
                _notifyIcon.DoubleClick += (s, args) => ShowMainWindow(null, new EventArgs());
                _notifyIcon.Icon = Properties.Resources.ico;
                _notifyIcon.Visible = true;
                _notifyIcon.Text = "DorteLix";
                _notifyIcon.BalloonTipTitle = "DorteLix";
                _notifyIcon.BalloonTipText = "Find your Key Here";
                _notifyIcon.ShowBalloonTip(500);
                CreateContextMenu();
            }
        }
        /// <summary>
        /// The menu holds Open in bold, a disabled "Show Last Password" entry with no handler, and
        /// Exit.
        /// </summary>
        private void CreateContextMenu()
        {
            //Create ContextMenuStrip for notification icon and populate it with menu items
            _notifyIcon.ContextMenuStrip =
              new System.Windows.Forms.ContextMenuStrip();

           

            var Item1 = new System.Windows.Forms.ToolStripMenuItem("Open DorteLix");
            Item1.Font = new System.Drawing.Font(Item1.Font, System.Drawing.FontStyle.Bold);
            Item1.Click += new EventHandler(ShowMainWindow);
            Item1.Image = Properties.Resources.ico.ToBitmap();
            _notifyIcon.ContextMenuStrip.Items.Add(Item1);

            var Item2 = _notifyIcon.ContextMenuStrip.Items.Add("Show Last Password");
            Item2.Enabled = false;
            

            var Item3 = new System.Windows.Forms.ToolStripMenuItem("Exit DorteLix");
            Item3.Image = Properties.Resources.logout;
            Item3.Click += new System.EventHandler(ExitApplication);
            _notifyIcon.ContextMenuStrip.Items.Add(Item3);
        }
        private void ShowMainWindow(object sender, EventArgs e)
        {
            Show();
            WindowState = this.lastWindowState;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        private void ShowTools()
        {
            Show();
            WindowState = this.lastWindowState;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        /// <summary>
        /// Hides and disposes the tray icon first so it does not stay in the tray, then kills the
        /// process. The finally kills it again if anything before that threw.
        /// </summary>
        private void ExitApplication(object sender, EventArgs e)
        {
            try
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
                Process.GetCurrentProcess().Kill();
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
            finally
            {
                Process.GetCurrentProcess().Kill();
            }
        }


        #endregion
        /// <summary>
        /// For registered copies, toggles one row between masked and shown, finding it by matching
        /// its AutoID text to the icon's Uid. The icon's Kind sets the direction: EyeOutline means
        /// the password is shown, so the row is masked, and otherwise the stored password is
        /// revealed. Trial copies get the Feature dialog, with the window dimmed to 0.8 until it
        /// closes.
        /// </summary>
        private void eyematerialMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_isRegistered)
                {
                    PackIcon eye = sender as PackIcon;
                    if (eye.Kind == PackIconKind.EyeOutline)
                    {

                        ClientPass cp = lsuserpass.FirstOrDefault(d => d.AutoID.ToString() == eye.Uid);
                        if (cp != null)
                        {
                            cp.HidePassword = "********";
                            cp.HideImage = "EyeOffOutline";
                        }
                        // Setting null first makes the ListView rebuild from the same list and
                        // show the changed fields; a missing row still triggers the rebind.
                        lvUsers.ItemsSource = null;
                        lvUsers.ItemsSource = lsuserpass;


                    }
                    else
                    {
                        eye.Kind = PackIconKind.EyeOutline;
                        ClientPass cp = lsuserpass.FirstOrDefault(d => d.AutoID.ToString() == eye.Uid);
                        if (cp != null)
                        {
                            cp.HidePassword = cp.Password;
                            cp.HideImage = "EyeOutline";
                        }
                        lvUsers.ItemsSource = null;
                        lvUsers.ItemsSource = lsuserpass;
                    }
                }
                else
                {
                    Feature fe = new Feature();
                    this.Opacity = 0.8;
                    fe.ShowDialog();
                    this.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }
        /// <summary>
        /// Copies the matched row's plain password to the clipboard; if no row matches, nothing
        /// happens.
        /// </summary>
        private void copymaterialMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_isRegistered)
                {
                    PackIcon copy = sender as PackIcon;
                    ClientPass cp = lsuserpass.FirstOrDefault(d => d.AutoID.ToString() == copy.Uid);
                    if (cp != null)
                    {
                        Clipboard.SetDataObject(cp.Password);
                        MessageBox.Show("Password copied paste it anywhere");
                    }
                }
                else
                {
                    Feature fe = new Feature();
                    this.Opacity = 0.8;
                    fe.ShowDialog();
                    this.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }
        /// <summary>
        /// Deletes the entry by AutoID, then reloads the whole list in the background.
        /// </summary>
        private void deletematerialMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_isRegistered)
                {
                    PackIcon delete = sender as PackIcon;
                    ClientPass cp = lsuserpass.FirstOrDefault(d => d.AutoID.ToString() == delete.Uid);
                    if (cp != null)
                    {
                        ClientPass.DeletePassword(cp.AutoID.ToString());
                        getPass();

                    }
                }
                else
                {
                    Feature fe = new Feature();
                    this.Opacity = 0.8;
                    fe.ShowDialog();
                    this.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }


        }
        /// <summary>
        /// Filters the display rows by a case-sensitive substring of the host, since Url holds only
        /// the host here. For example, "mail" matches "mail.host" but not "Mail.host". An empty box
        /// leaves the current view unchanged; btnGetAllPassword reloads the full list. Any
        /// exception is ignored without logging.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                var searchtext = txtSearch.Text.Trim();
                if (!string.IsNullOrEmpty(searchtext))
                {
                    if (lsuserpass.Count != 0)
                    {
                        var item = lsuserpass.Where(s => s.Url.Contains(searchtext)).ToList();

                        lvUsers.ItemsSource = null;
                        lvUsers.ItemsSource = item;

                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reloads after the dialog closes, whether or not a password was added.
        /// </summary>
        private void btnAddPassWord(object sender, RoutedEventArgs e)
        {
            try
            {
                GeneratePassword generatepass = new GeneratePassword();
                generatepass.Owner = this;
                this.Opacity = 0.8;
                generatepass.ShowDialog();
                this.Opacity = 1;
                getPass();
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        private void About_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            this.Opacity = 0.8;
            about.ShowDialog();
            this.Opacity = 1;
        }
        /// <summary>
        /// Starts the updater only when the server's version string parses and is greater than this
        /// assembly's version. An unparsable or equal value reports the app as up to date.
        /// </summary>
        private void CheckForUpdate_Click(object sender, RoutedEventArgs e)
        {
            Version newVersion;
            if (Version.TryParse(DataAccessLayer.NewVersion("DorteLix"), out newVersion) && newVersion > Assembly.GetExecutingAssembly().GetName().Version)
                Update_App("False");
            else
                MessageBox.Show("This app is updated");
        }

        private void trackBilling_Click(object sender, RoutedEventArgs e)
        {
            if (_isRegistered)
            {
                subscriptionDetail subdetail = new subscriptionDetail();
                this.Opacity = 0.8;
                subdetail.ShowDialog();
                this.Opacity = 1;
            }
            else
            {
                MessageBox.Show("You Dont Have Any Billing Information With Us!");
            }
        }

        /// <summary>
        /// For registered copies, exports every display row to Password_list.csv in the Documents
        /// folder, overwriting any earlier file; Account is the host, not the full URL. Trial
        /// copies get license activation rather than the Feature dialog.
        /// </summary>
        private void Download_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
               
                    if (_isRegistered)
                    {
                        lsdownload.Clear();
                        foreach(var cp in lsuserpass)
                        {
                            UserDetail ud = new UserDetail();
                            ud.account = cp.Url;
                            ud.name = cp.UserName;
                            ud.password = cp.Password;
                            lsdownload.Add(ud);
                        }
                        // Keeps the first of any rows equal in all three fields, so two saved
                        // entries for the same host, user and password become one line.
                        lsdownload = lsdownload.GroupBy(ud => new { ud.account, ud.name, ud.password }).Select(g => g.First()).ToList();
                        if (lsdownload.Count == 0)
                        {
                            MessageBox.Show("No password Found For Download");

                        }
                        else
                        {
                            using (StreamWriter file = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Password_list.csv"))
                            {
                                file.WriteLine("Account , Name  , Password");
                                for (int i = 0; i < lsdownload.Count; i++)
                                {
                                    file.WriteLine(CsvField(lsdownload[i].account) + "," + CsvField(lsdownload[i].name) + "," + CsvField(lsdownload[i].password));

                                }
                            }
                            MessageBox.Show("Pasword_list Downloaded Successfully in Document Folder");
                        }
                    }
                    else
                    {
                        ActivateLicense al = new ActivateLicense();
                        al.Owner = this;
                        this.Opacity = 0.8;
                        al.ShowDialog();
                        this.Opacity = 1;
                    }
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }
        /// <summary>
        /// Quotes one CSV field. Null becomes "", and a leading =, +, -, @, tab or carriage return
        /// gets an apostrophe so spreadsheets read the value as text, not a formula. Inner quotes
        /// are doubled, so =1+1 gives "'=1+1" and ab"c gives "ab""c".
        /// </summary>
        private static string CsvField(string value)
        {
            string text = value ?? string.Empty;
            if (text.Length > 0 && "=+-@\t\r".IndexOf(text[0]) >= 0)
            {
                text = "'" + text;
            }
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
        /// <summary>
        /// Reloads all rows, which also clears a search filter.
        /// </summary>
        private void btnGetAllPassword(object sender, RoutedEventArgs e)
        {
            try
            {
                    getPass();
            }

            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }

        private void lblRegister_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ActivateLicense al = new ActivateLicense();
                al.Owner = this;
                this.Opacity = 0.8;
                al.ShowDialog();
                this.Opacity = 1;
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }

        private void lblHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(BusinessAccessLayer.HelpUrl);
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closing never exits: it is cancelled, the window is hidden, and the tray icon is created
        /// on first use.
        /// </summary>
        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
            notifyicon();
        }

        private void StartChat_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                Process.Start("https://www.vault-vendor.example/chat.html");

            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }

        #region SignalR Chat
        string _name;
        string _emailID;
        string _contactNumber;
        string _message;
        string _agentConnectionID;
        string _agentName;
        string _logID;
        IHubProxy proxy;

        private bool _isconnectedToAgent = false;

        private DispatcherTimer connectionTimer = new DispatcherTimer();


        #endregion SignalRChat

    }

    public class locationDetail
    {
        public string ip { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public string country { get; set; }
        public string loc { get; set; }
        public string postal { get; set; }
        public string org { get; set; }
    }
    /// <summary>
    /// One CSV export row; Download_MouseDown compares all three fields when it removes duplicates.
    /// </summary>
    public class UserDetail
    {
        public string account { get; set; }
        public string name { get; set; }
        public string password { get; set; }

    }
}
