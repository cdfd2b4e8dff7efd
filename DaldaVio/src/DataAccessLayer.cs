/*
 * Reads and writes SQL Server tables for social users, error logs, update URLs, licence keys,
 * software configuration, customers, stored client passwords, application users and SMTP settings.
 * Each method opens its own SqlConnection from the shared static connection string CS and builds a
 * parameterised command or stored-procedure call. It opens the connection through
 * openSqlConnection, then either maps reader rows to model objects or returns a flag from the row
 * count. Passwords and tokens go through ArmorSecurity.CriptoGraphy.Encrypt on the way in and
 * Decrypt on the way out, and MAC address columns are turned into collections by
 * BusinessAccessLayer.GetMacAddress. The licence methods chain: RegisterLicenceClient and
 * GetmailDetail read through LicenceKeysList and LicenceKeysListSubscription, and they send
 * failures to ErrorLogger instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DaldaVio
{
    public class DataAccessLayer
    {
        /// <summary>
        /// Read once when the class is first used; every method builds a new connection from it, so
        /// no connection object is shared between calls.
        /// </summary>
        static string CS = ArmorSecurity.ConnectionStrings.CS;

        #region =====================Methods=====================

        /// <summary>
        /// Open SQL Connection
        /// </summary>
        /// <param name="cn">SQL connection object</param>
        public static void openSqlConnection(SqlConnection cn)
        {
            // Loops until the state reports Open, so an already open connection skips the loop; an
            // Open that throws leaves the loop and passes the exception to the caller.
            while (cn.State != ConnectionState.Open)
            {
                cn.Open();
            }
        }

        /// <summary>
        /// update users access token
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="accessTocken">social users tocken</param>
        public static void UpdateAccessTocken(string email, string accessTocken)
        {
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // Every row with this EmailID gets the new token, and nothing changes if the email
                // is absent; the token is stored encrypted and socialUser decrypts it when
                // reading.
                SqlCommand cmd = new SqlCommand("update tblApplicationUsersSocial set AccessTocken=@tocken where EmailID=@email", cn);
                cmd.Parameters.AddWithValue("@tocken", ArmorSecurity.CriptoGraphy.Encrypt(accessTocken));
                cmd.Parameters.AddWithValue("@email", email);
                openSqlConnection(cn);
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Add New social User
        /// </summary>
        /// <param name="name">full name</param>
        /// <param name="email">user email</param>
        /// <param name="tocken">user tocken</param>
        public static void NewSocialUser(string name, string email, string tocken)
        {
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // Positional insert with no column list, so the three parameters and getdate()
                // have to line up with the table's insertable columns in order; the database clock
                // supplies the date that socialUser reads back as DateTime.
                SqlCommand cmd = new SqlCommand("insert into tblApplicationUsersSocial values(@name,@email,@tocken,getdate())", cn);
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@email", email);
                cmd.Parameters.AddWithValue("@tocken", ArmorSecurity.CriptoGraphy.Encrypt(tocken));
                openSqlConnection(cn);
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// get all social users
        /// </summary>
        /// <returns>aocial users list</returns>
        public static List<ApplicationUsersSocial> socialUser()
        {
            List<ApplicationUsersSocial> listOfSU = new List<ApplicationUsersSocial>();
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // select * is read by column name below, so extra columns are ignored, but a
                // renamed or missing column throws when indexed.
                SqlCommand cmd = new SqlCommand("select * from tblApplicationUsersSocial", cn);
                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // Each row becomes one object, with the token decrypted back to the form
                        // given to NewSocialUser or UpdateAccessTocken; a DBNull in AutoID or
                        // DateTime throws during conversion.
                        ApplicationUsersSocial temp = new ApplicationUsersSocial()
                        {
                            AutoID = Convert.ToInt32(rd["AutoID"]),
                            AccessTocken = ArmorSecurity.CriptoGraphy.Decrypt(rd["AccessTocken"].ToString()),
                            DateTime = Convert.ToDateTime(rd["DateTime"]),
                            EmailID = rd["EmailID"].ToString(),
                            Name = rd["Name"].ToString()
                        };
                        listOfSU.Add(temp);
                    }
                }
                cn.Close();
            }
            return listOfSU;
        }

        #region ============================logger=============================

        /// <summary>
        /// error logging if technical difficulties
        /// </summary>
        /// <param name="ex">system exception</param>
        public static void ErrorLogger(Exception ex)
        {
            // Called from catch blocks here and in other classes; it has no catch of its own, so a
            // database failure here escapes to whoever was handling the original exception.
            using (SqlConnection cn = new SqlConnection(CS))
            {
                SqlCommand cmd = new SqlCommand("insert into tblAppError values(@message,@statck,getdate())", cn);
                cmd.Parameters.AddWithValue("@message", ex.Message);
                cmd.Parameters.AddWithValue("@statck", ex.StackTrace);
                openSqlConnection(cn);
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        #endregion

        #region ============================application update url list=============================

        /// <summary>
        /// all application list of update urls
        /// </summary>
        /// <param name="productName">product name</param>
        /// <returns>returns list of updated urls</returns>
        public static List<string> ListOFUpdateUrls(string productName)
        {
            List<string> urls = new List<string>();
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // Returns every URL row for the product in reader order; an unknown product gives
                // an empty list, not null.
                SqlCommand cmd = new SqlCommand("select UpdateUrl from tblApplicationUpdate where ApplicationName=@productName", cn);
                cmd.Parameters.AddWithValue("@productName", productName);
                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        urls.Add(rd["UpdateUrl"].ToString());
                    }
                }
                cn.Close();
            }
            return urls;
        }

        /// <summary>
        /// new version
        /// </summary>
        public static string NewVersion(string productName)
        {
            string version = "";

            using (SqlConnection cn = new SqlConnection(CS))
            {
                // Ordering by AutoID descending picks the row with the highest AutoID for that
                // product.
                SqlCommand cmd = new SqlCommand("select top 1 Version from tblApplicationUpdate where ApplicationName=@productName order by AutoID desc", cn);
                cmd.Parameters.AddWithValue("@productName", productName);
                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    // Because of top 1 this runs at most once; with no matching row, version stays
                    // the empty string.
                    while (rd.Read())
                    {
                        version = rd["Version"].ToString();
                    }
                }
                cn.Close();
            }

            return version;
        }

        #endregion

        /// <summary>
        /// save failed email so that we can retry again for sending it
        /// </summary>
        public void SaveFailedEmail(string emailID, string subject, string fullName, string url)
        {
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // No column list, so the literal 0 and NULL fill the last two columns of the table
                // in its declared order after the four parameters and the current date.
                SqlCommand cmd = new SqlCommand("insert into tblSavedMailItemToSend " +
                                                "values(@email,@sub,@fn,@url,getdate(),0,NULL);", cn);
                cmd.Parameters.AddWithValue("@email", emailID);
                cmd.Parameters.AddWithValue("@sub", subject);
                cmd.Parameters.AddWithValue("@fn", fullName);
                cmd.Parameters.AddWithValue("@url", url);
                openSqlConnection(cn);
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// The three-part table name fixes the database to DorteLix, whatever default database the
        /// connection string names.
        /// </summary>
        public List<InstallUnInstall> GetAllInstallUnInstall()
        {
            List<InstallUnInstall> iUnI = new List<InstallUnInstall>();

            using (SqlConnection cn = new SqlConnection(CS))
            {
                SqlCommand cmd = new SqlCommand("SELECT [AutoID],[MachineName],[MachineMac],[MachineOS],[InstallDateTime],[UnInstallDateTime] "
                                                + "FROM [DorteLix].[dbo].[tblInstallUnInstall]", cn);
                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // UnInstallDateTime becomes null when the column is DBNull;
                        // InstallDateTime has no such check, so a DBNull there throws during
                        // conversion.
                        InstallUnInstall iui = new InstallUnInstall()
                        {
                            AutoID = Convert.ToInt32(rd["AutoID"]),
                            InstallDateTime = Convert.ToDateTime(rd["InstallDateTime"]),
                            MachineMac = rd["MachineMac"].ToString(),
                            MachineName = rd["MachineName"].ToString(),
                            MachineOS = rd["MachineOS"].ToString(),
                            UnInstallDateTime = (rd["UnInstallDateTime"] == DBNull.Value) ? (DateTime?)null : Convert.ToDateTime(rd["UnInstallDateTime"])
                        };

                        iUnI.Add(iui);
                    }
                }
                cn.Close();
            }

            return iUnI;
        }

        #region ==============================license=====================================

        /// <summary>
        /// Register licence key in database
        /// </summary>
        /// <param name="lk">Licence Key to be registered</param>
        /// <param name="Name">Name of Customer</param>
        /// <param name="Email">Email ID of Customer</param>
        public static void RegisterLicenceClient(string lk, string Name, string Email)
        {
            // The lookup and the insert are both inside the try, so any failure is only logged
            // through ErrorLogger, and the caller gets no signal that nothing was inserted.
            try
            {
                // LicenceKeysList is an instance method, so this static method needs an instance;
                // the whole tblLicenceKeys table is loaded and filtered in memory.
                DataAccessLayer dal = new DataAccessLayer();

                //get the licence key object from the database
                LicenceKeys lkGet = dal.LicenceKeysList().Where(lkl => lkl.LKey == lk).FirstOrDefault();

                //Get the primary key
                string lkey = lkGet.LKey;
                //Get Number of PC
                int NumberOfPC = lkGet.NumberOfPC;
                //a list of comma seperated Mac Addresses
                string MacAddresses = "";
                //Validate from the day of generating the key
                int validity;
                DateTime RDate;
                //GEt the affiliate id if the key is generated from the affiliate source
                string affid;

                // Joins the MACs with commas, e.g. [A, B, C] becomes A,B,C, and an empty list
                // leaves an empty string. If no key matched, lkGet is null and the property reads
                // above already threw into the catch. A key with null MacAddresses makes this
                // foreach throw.
                foreach (string mac in lkGet.MacAddresses)
                {
                    if (string.IsNullOrEmpty(MacAddresses))
                    {
                        MacAddresses = mac;
                    }
                    else
                    {
                        MacAddresses = MacAddresses + "," + mac;
                    }
                }
                validity = lkGet.Validity;
                // RDate is nullable on the key; when it is null, Convert.ToDateTime on the null
                // object yields DateTime.MinValue rather than throwing.
                RDate = Convert.ToDateTime(lkGet.RDate);
                affid = lkGet.Aff;

                using (SqlConnection cn = new SqlConnection(CS))
                {
                    // Eight positional values in the table's column order; the using block
                    // disposes the connection, which also closes it.
                    SqlCommand cmd = new SqlCommand("insert into tblLicenseKeysuser values(@license,@Name,@NumberOfPC,@MacAddresses,@Validity,@RDate,@Email,@Aff)", cn);
                    cmd.Parameters.AddWithValue("@license", lkey);
                    cmd.Parameters.AddWithValue("@Name", Name);
                    cmd.Parameters.AddWithValue("@NumberOfPC", NumberOfPC);
                    cmd.Parameters.AddWithValue("@MacAddresses", MacAddresses);
                    cmd.Parameters.AddWithValue("@Validity", validity);
                    cmd.Parameters.AddWithValue("@RDate", RDate);
                    cmd.Parameters.AddWithValue("@Email", Email);
                    cmd.Parameters.AddWithValue("@Aff", affid);
                    openSqlConnection(cn);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger(ex);
            }
        }

        /// <summary>
        /// return the subscription details from database
        /// </summary>
        /// <param name="mac">mac address of the client</param>
        /// <returns>returns the details of the subscription as a list and in this case the count is single item</returns>
        public static List<LicenceKeys> GetmailDetail(string mac)
        {
            //the temporary storage of the licence objects in list format
            List<LicenceKeys> listOfLK = new List<LicenceKeys>();

            try
            {
                DataAccessLayer dal = new DataAccessLayer();
                // If no subscription contains the MAC, FirstOrDefault yields null and the list
                // holds one null item. If any row's MacAddresses is null the filter throws, the
                // catch logs it, and an empty list is returned.
                listOfLK.Add(dal.LicenceKeysListSubscription().Where(lk => lk.MacAddresses.Contains(mac)).FirstOrDefault());
            }
            catch (Exception ex)
            {
                ErrorLogger(ex);
            }

            return listOfLK;
        }

        /// <summary>
        /// get all customers subscription list
        /// </summary>
        /// <returns>Returns all the customers with subscription</returns>
        public List<LicenceKeys> LicenceKeysListSubscription()
        {
            List<LicenceKeys> listOfLK = new List<LicenceKeys>();
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // Loads every subscription row; callers such as GetmailDetail filter the result in
                // memory.
                SqlCommand cmd = new SqlCommand("select * from tblLicenseKeysuser", cn);
                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // Same mapping as LicenceKeysList plus FullName (from the Name column) and
                        // Email. Null MacAddresses and RDate columns become null properties
                        // instead of throwing.
                        LicenceKeys temp = new LicenceKeys()
                        {
                            AutoID = Convert.ToInt32(rd["AutoID"]),
                            LKey = rd["LKey"].ToString(),
                            MacAddresses = (rd["MacAddresses"] == DBNull.Value) ? null : BusinessAccessLayer.GetMacAddress(rd["MacAddresses"].ToString()),
                            NumberOfPC = Convert.ToInt32(rd["NumberOfPC"]),
                            Validity = Convert.ToInt32(rd["Validity"]),
                            RDate = (rd["RDate"] == DBNull.Value) ? (DateTime?)null : Convert.ToDateTime(rd["RDate"]),
                            Aff = rd["Aff"].ToString(),
                            FullName = rd["Name"].ToString(),
                            Email = rd["Email"].ToString()
                        };

                        listOfLK.Add(temp);
                    }
                }
                cn.Close();
            }

            return listOfLK;
        }

        /// <summary>
        /// all the licence keys available in the database, generally here we have stored admin license keys
        /// </summary>
        public List<LicenceKeys> LicenceKeysList()
        {
            List<LicenceKeys> listOfLK = new List<LicenceKeys>();
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // Rows are mapped like LicenceKeysListSubscription but without name and email,
                // which keep their default values.
                SqlCommand cmd = new SqlCommand("select * from tblLicenceKeys", cn);
                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        LicenceKeys temp = new LicenceKeys()
                        {
                            AutoID = Convert.ToInt32(rd["AutoID"]),
                            LKey = rd["LKey"].ToString(),
                            MacAddresses = (rd["MacAddresses"] == DBNull.Value) ? null : BusinessAccessLayer.GetMacAddress(rd["MacAddresses"].ToString()),
                            NumberOfPC = Convert.ToInt32(rd["NumberOfPC"]),
                            Validity = Convert.ToInt32(rd["Validity"]),
                            RDate = (rd["RDate"] == DBNull.Value) ? (DateTime?)null : Convert.ToDateTime(rd["RDate"]),
                            Aff = rd["Aff"].ToString()
                        };

                        listOfLK.Add(temp);
                    }
                }
                cn.Close();
            }

            return listOfLK;
        }

        #endregion

        #region ===============================software configuartion=======================

        /// <summary>
        /// Returns one object filled from the table. Each row overwrites the same fields, so with
        /// several rows the last one read wins, and with none the caller gets a default-initialised
        /// object.
        /// </summary>
        public SoftwareConfiguaration softwareConfiguaration()
        {
            SoftwareConfiguaration obj = new SoftwareConfiguaration();
            using (SqlConnection cn = new SqlConnection(CS))
            {
                SqlCommand cmd = new SqlCommand("SELECT [AutoID],[Reg_Number],[Un_Reg_Number],[Reg_EmailID],[Un_Reg_EmailID],[InstallUrl],[UnInstallUrl] "
                                                + " FROM [tblSoftwareConfiguaration]", cn);

                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        obj.AutoID = Convert.ToInt32(rd["AutoID"]);
                        obj.InstallUrl = rd["InstallUrl"].ToString();
                        obj.Reg_EmailID = rd["Reg_EmailID"].ToString();
                        obj.Reg_Number = rd["Reg_Number"].ToString();
                        obj.UnInstallUrl = rd["UnInstallUrl"].ToString();
                        obj.Un_Reg_EmailID = rd["Un_Reg_EmailID"].ToString();
                        obj.Un_Reg_Number = rd["Un_Reg_Number"].ToString();
                    }
                }
                cn.Close();
            }

            return obj;
        }

        public bool UpdateConfiguaration(SoftwareConfiguaration sc)
        {
            bool status = false;
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // The statement has no where clause, so every row of tblSoftwareConfiguaration
                // receives these six values.
                SqlCommand cmd = new SqlCommand("update tblSoftwareConfiguaration set Reg_Number=@regNumber,Un_Reg_Number=@unRegNum,Reg_EmailID=@regEmail,"
                    + "Un_Reg_EmailID=@unRegEmailID,InstallUrl=@installUrl,UnInstallUrl=@unInstallUrl", cn);
                cmd.Parameters.AddWithValue("@regNumber", sc.Reg_Number);
                cmd.Parameters.AddWithValue("@unRegNum", sc.Un_Reg_Number);
                cmd.Parameters.AddWithValue("@regEmail", sc.Reg_EmailID);
                cmd.Parameters.AddWithValue("@unRegEmailID", sc.Un_Reg_EmailID);
                cmd.Parameters.AddWithValue("@installUrl", sc.InstallUrl);
                cmd.Parameters.AddWithValue("@unInstallUrl", sc.UnInstallUrl);
                openSqlConnection(cn);
                // Convert.ToBoolean maps the affected-row count: 0 (empty table) gives false, and
                // any other count such as 1 or 3 gives true.
                status = Convert.ToBoolean(cmd.ExecuteNonQuery());
                cn.Close();
            }
            return status;
        }

        #endregion

        public List<RegisteredCustomer> RegisteredCustomers()
        {
            List<RegisteredCustomer> regC = new List<RegisteredCustomer>();
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // Reads all registered customers; text columns turn DBNull into an empty string
                // through ToString, while DBNull in AutoID or DateTime throws.
                SqlCommand cmd = new SqlCommand("SELECT [AutoID],[FullName],[EmailID],[MacAddress],[LKey],[DateTime] "
                                               + " FROM [dbo].[tblRegisteredCustomer]", cn);
                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        RegisteredCustomer temp = new RegisteredCustomer()
                        {
                            AutoID = Convert.ToInt32(rd["AutoID"]),
                            DateTime = Convert.ToDateTime(rd["DateTime"]),
                            EmailID = rd["EmailID"].ToString(),
                            FullName = rd["FullName"].ToString(),
                            LKey = rd["LKey"].ToString(),
                            MacAddress = rd["MacAddress"].ToString(),
                        };

                        regC.Add(temp);
                    }
                }
                cn.Close();
            }

            return regC;
        }

        /// <summary>
        /// Call stored procedure RegisterLicence
        /// </summary>
        public bool RegisterLicence(string lk, string mac, string email, string fullname)
        {
            bool status = false;
            //Instantiate the connection
            using (SqlConnection cn = new SqlConnection(CS))
            {

                //instantiate the command object with cmdText and cn object
                SqlCommand cmd = new SqlCommand("RegisterLicence", cn);
                // Runs the stored procedure with the four values bound by parameter name.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@lk", lk);
                cmd.Parameters.AddWithValue("@mac", mac);
                cmd.Parameters.AddWithValue("@email", email);
                cmd.Parameters.AddWithValue("@fName", fullname);
                openSqlConnection(cn);
                // The flag comes from the reported row count: 0 gives false, while a positive
                // count, or the -1 reported when the procedure turns row counting off, gives true.
                status = Convert.ToBoolean(cmd.ExecuteNonQuery());
                cn.Close();
            }

            return status;
        }

        public List<ClientPass> clientPass()
        {
            List<ClientPass> clientPass = new List<ClientPass>();
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // Only rows with PasswordStatus 1 are returned, so rows set to 0 by DeletePassword
                // drop out of this list.
                SqlCommand cmd = new SqlCommand("SELECT [PasswordStatus],[AutoID],[UserID],[MacAddress],[Url],[UserName],[Password],[DateTime] "
                                            + "FROM [DorteLix].[dbo].[tblClientPass] Where [PasswordStatus] = 1", cn);
                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // Passwords are decrypted for the caller. The PasswordStatus cast unboxes
                        // the column value directly, so its stored type has to match the enum's
                        // underlying type, or an InvalidCastException is thrown.
                        ClientPass temp = new ClientPass()
                        {
                            Password = ArmorSecurity.CriptoGraphy.Decrypt(rd["Password"].ToString()),
                            Url = rd["Url"].ToString(),
                            UserName = rd["UserName"].ToString(),
                            AutoID = Convert.ToInt32(rd["AutoID"]),
                            DateTime = Convert.ToDateTime(rd["DateTime"]),
                            MacAddress = rd["MacAddress"].ToString(),
                            UserID = rd["UserID"].ToString(),
                            PasswordStatus = (PasswordStatus)rd["PasswordStatus"]
                        };

                        clientPass.Add(temp);
                    }
                }
                cn.Close();
            }

            return clientPass;
        }

        /// <summary>
        /// Call stored procedure insertClientPass
        /// </summary>
        public userpass InsertClientPass(ClientPass cp)
        {
            userpass AppUser = new userpass();
            //Instantiate the connection
            using (SqlConnection cn = new SqlConnection(CS))
            {
                //instantiate the command object with cmdText and cn object
                SqlCommand cmd = new SqlCommand("insertClientPass", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@userID", cp.UserID);
                cmd.Parameters.AddWithValue("@mac", cp.MacAddress);
                cmd.Parameters.AddWithValue("@url", cp.Url);
                cmd.Parameters.AddWithValue("@user", cp.UserName);
                // Only the password is encrypted before the procedure receives it; the other
                // fields go as given.
                cmd.Parameters.AddWithValue("@pass", ArmorSecurity.CriptoGraphy.Encrypt(cp.Password));

                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    // Each row the procedure returns overwrites the same three fields, so the last
                    // row wins. The Password read back is not decrypted, and with no rows the
                    // fields keep their defaults.
                    while (rd.Read())
                    {
                        AppUser.Password = rd["Password"].ToString();
                        AppUser.Url = rd["Url"].ToString();
                        AppUser.UserName = rd["UserName"].ToString();
                    }
                }
                cn.Close();
            }

            return AppUser;
        }

        /// <summary>
        /// Delete pasword by client id
        /// </summary>
        public void DeletePassword(string clientPassAutoID)
        {
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // The row is kept, but setting PasswordStatus to 0 hides it from clientPass.
                SqlCommand cmd = new SqlCommand("update tblClientPass set PasswordStatus=0 where AutoID=@autoID", cn);
                // A non-numeric id makes Convert.ToInt32 throw FormatException before the
                // connection is opened.
                cmd.Parameters.AddWithValue("@autoID", Convert.ToInt32(clientPassAutoID));
                openSqlConnection(cn);
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        public List<ApplicationUsers> ApplicationUsers()
        {
            List<ApplicationUsers> appUserList = new List<ApplicationUsers>();
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // Only users with Status 1 are loaded.
                SqlCommand cmd = new SqlCommand("select * from tblApplicationUsers where Status=1", cn);
                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // The password is decrypted and the MAC column is split into a collection.
                        // CurrentStatus and Status are unboxing casts that need the column types
                        // to match the enums' underlying types.
                        ApplicationUsers appUser = new ApplicationUsers()
                        {
                            AutoID = Convert.ToInt32(rd["AutoID"]),
                            CurrentStatus = (UserCurrentStatus)rd["CurrentStatus"],
                            DateTime = Convert.ToDateTime(rd["DateTime"]),
                            EmailID = rd["EmailID"].ToString(),
                            FullName = rd["FullName"].ToString(),
                            MacAddressess = BusinessAccessLayer.GetMacAddress(rd["MacAddressess"].ToString()),
                            Password = ArmorSecurity.CriptoGraphy.Decrypt(rd["Password"].ToString()),
                            Status = (UserStatus)rd["Status"],
                            UserID = rd["UserID"].ToString()
                        };

                        appUserList.Add(appUser);
                    }
                }
                cn.Close();
            }

            return appUserList;
        }

        public bool UpdateUserProfile(string email, string FullName, string pass)
        {
            bool status = false;
            using (SqlConnection cn = new SqlConnection(CS))
            {
                // The email argument is matched against UserID, not EmailID; the password is
                // stored encrypted.
                SqlCommand cmd = new SqlCommand("update tblApplicationUsers set FullName=@fullName,Password=@pass where UserID=@emailID", cn);
                cmd.Parameters.AddWithValue("@fullName", FullName);
                cmd.Parameters.AddWithValue("@pass", ArmorSecurity.CriptoGraphy.Encrypt(pass));
                cmd.Parameters.AddWithValue("@emailID", email);
                openSqlConnection(cn);
                // Returns true when at least one row was updated, and false when no user has that
                // UserID.
                status = Convert.ToBoolean(cmd.ExecuteNonQuery());
                cn.Close();
            }

            return status;
        }

        public string NewApplicatication(ApplicationUsers apUser)
        {
            string result = "";
            using (SqlConnection cn = new SqlConnection(CS))
            {
                //instantiate the command object with cmdText and cn object
                SqlCommand cmd = new SqlCommand("NewApplicationUser", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@userid", apUser.UserID);
                // Only the first MAC address in the user's collection is sent to the procedure.
                cmd.Parameters.AddWithValue("@mac", apUser.MacAddressess.FirstOrDefault().ToString());
                cmd.Parameters.AddWithValue("@fullName", apUser.FullName);
                cmd.Parameters.AddWithValue("@pass", ArmorSecurity.CriptoGraphy.Encrypt(apUser.Password));
                openSqlConnection(cn);
                // The result is the first column of the first row the procedure returns; if it
                // returns no rows, ExecuteScalar gives null and ToString throws.
                result = cmd.ExecuteScalar().ToString();
                cn.Close();
            }

            return result;
        }

        #region ==================================SMTP Config=================================

        public List<SMTPEmailClient> SMTPClients()
        {
            List<SMTPEmailClient> smtpClients = new List<SMTPEmailClient>();
            using (SqlConnection cn = new SqlConnection(CS))
            {
                SqlCommand cmd = new SqlCommand("SELECT [AutoID],[ServerName],[EmailID],[Password],[Host],[Port],[DateTime] "
                                                + " FROM [dbo].[tblSMTPEmailClient]", cn);

                openSqlConnection(cn);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // The SMTP password is decrypted for use. Port, AutoID and DateTime are
                        // converted directly, so a DBNull in any of them throws.
                        SMTPEmailClient smtpTemp = new SMTPEmailClient()
                        {
                            AutoID = Convert.ToInt32(rd["AutoID"]),
                            DateTime = Convert.ToDateTime(rd["DateTime"]),
                            EmailID = rd["EmailID"].ToString(),
                            Host = rd["Host"].ToString(),
                            Password = ArmorSecurity.CriptoGraphy.Decrypt(rd["Password"].ToString()),
                            Port = Convert.ToInt32(rd["Port"]),
                            ServerName = rd["ServerName"].ToString()
                        };

                        smtpClients.Add(smtpTemp);
                    }
                }
                cn.Close();
            }

            return smtpClients;
        }

        #endregion
        #endregion
    }
}
