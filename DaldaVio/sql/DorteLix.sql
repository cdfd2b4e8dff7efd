-- The DorteLix database: the tables and stored procedures that DataAccessLayer and PushNotification use.

CREATE TABLE tblClientPass (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    UserID nvarchar(256),
    MacAddress nvarchar(64),
    Url nvarchar(max),
    UserName nvarchar(256),
    Password nvarchar(max),
    DateTime datetime,
    PasswordStatus int
);

CREATE TABLE tblApplicationUsers (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    UserID nvarchar(256),
    MacAddressess nvarchar(max),
    EmailID nvarchar(256),
    FullName nvarchar(256),
    Password nvarchar(max),
    CurrentStatus int,
    DateTime datetime,
    Status int
);

CREATE TABLE tblApplicationUsersSocial (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(256),
    EmailID nvarchar(256),
    AccessTocken nvarchar(max),
    DateTime datetime
);

CREATE TABLE tblAppError (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    Message nvarchar(max),
    StackTrace nvarchar(max),
    DateTime datetime
);

CREATE TABLE tblApplicationUpdate (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    ApplicationName nvarchar(128),
    Version nvarchar(32),
    UpdateUrl nvarchar(max)
);

CREATE TABLE tblSavedMailItemToSend (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    EmailID nvarchar(256),
    Subject nvarchar(256),
    FullName nvarchar(256),
    Url nvarchar(max),
    DateTime datetime,
    IsSent bit,
    SentDateTime datetime
);

CREATE TABLE tblInstallUnInstall (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    MachineName nvarchar(256),
    MachineMac nvarchar(64),
    MachineOS nvarchar(256),
    InstallDateTime datetime,
    UnInstallDateTime datetime
);

CREATE TABLE tblLicenceKeys (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    LKey nvarchar(128),
    NumberOfPC int,
    MacAddresses nvarchar(max),
    Validity int,
    RDate datetime,
    Aff nvarchar(128)
);

CREATE TABLE tblLicenseKeysuser (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    LKey nvarchar(128),
    Name nvarchar(256),
    NumberOfPC int,
    MacAddresses nvarchar(max),
    Validity int,
    RDate datetime,
    Email nvarchar(256),
    Aff nvarchar(128)
);

CREATE TABLE tblRegisteredCustomer (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    FullName nvarchar(256),
    EmailID nvarchar(256),
    MacAddress nvarchar(64),
    LKey nvarchar(128),
    DateTime datetime
);

CREATE TABLE tblSoftwareConfiguaration (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    Reg_Number nvarchar(64),
    Un_Reg_Number nvarchar(64),
    Reg_EmailID nvarchar(256),
    Un_Reg_EmailID nvarchar(256),
    InstallUrl nvarchar(max),
    UnInstallUrl nvarchar(max)
);

CREATE TABLE tblSMTPEmailClient (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    ServerName nvarchar(128),
    EmailID nvarchar(256),
    Password nvarchar(max),
    Host nvarchar(256),
    Port int,
    DateTime datetime
);

CREATE TABLE tblScheduledMessages (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    MHeader nvarchar(256),
    MBody nvarchar(max),
    MReadMoreLink nvarchar(max),
    MDeleveredTos nvarchar(max),
    MDateTime datetime
);

INSERT INTO tblSoftwareConfiguaration (Reg_Number, Un_Reg_Number, Reg_EmailID, Un_Reg_EmailID)
VALUES ('1-800-555-0100', '1-800-555-0100', 'care@vault-vendor.example', 'care@vault-vendor.example');

-- The mail server stand-in (stubs/Smtp), with its password as CriptoGraphy cipher text under the Key of the config files.
INSERT INTO tblSMTPEmailClient (ServerName, EmailID, Password, Host, Port, DateTime)
VALUES ('DorteLix', 'care@vault-vendor.example', '5O0jY7NE62WKVdNMrWDJ/A==', '127.0.0.1', 2525, getdate());
GO

CREATE PROCEDURE insertClientPass @userID nvarchar(256), @mac nvarchar(64), @url nvarchar(max), @user nvarchar(256), @pass nvarchar(max)
AS
BEGIN
    INSERT INTO tblClientPass (UserID, MacAddress, Url, UserName, Password, DateTime, PasswordStatus)
    VALUES (@userID, @mac, @url, @user, @pass, getdate(), 1);
    SELECT Password, Url, UserName FROM tblClientPass WHERE AutoID = SCOPE_IDENTITY();
END
GO

CREATE PROCEDURE NewApplicationUser @userid nvarchar(256), @mac nvarchar(64), @fullName nvarchar(256), @pass nvarchar(max)
AS
BEGIN
    INSERT INTO tblApplicationUsers (UserID, MacAddressess, EmailID, FullName, Password, CurrentStatus, DateTime, Status)
    SELECT @userid, @mac, @userid, @fullName, @pass, 2, getdate(), 0
    WHERE NOT EXISTS (SELECT 1 FROM tblApplicationUsers WHERE UserID = @userid);
    SELECT CASE WHEN @@ROWCOUNT = 1 THEN 'Please Verify your Email Address.' ELSE 'This Email Address is already registered.' END;
END
GO

CREATE PROCEDURE RegisterLicence @lk nvarchar(128), @mac nvarchar(64), @email nvarchar(256), @fName nvarchar(256)
AS
BEGIN
    INSERT INTO tblRegisteredCustomer (FullName, EmailID, MacAddress, LKey, DateTime)
    VALUES (@fName, @email, @mac, @lk, getdate());
    UPDATE tblLicenceKeys
    SET MacAddresses = CASE WHEN MacAddresses IS NULL OR MacAddresses = '' THEN @mac ELSE CONCAT(MacAddresses, ',', @mac) END
    WHERE LKey = @lk;
END
GO
