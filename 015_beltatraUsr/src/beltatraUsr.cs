/*
 * Manages user accounts held as records in the shared Users storage, each with attributes carrying
 * the user name and a hash and optional data carrying the user's options. Init looks up the
 * signed-in Windows user by name and caches that record as CurrentUserInfo; Role, Options and Done
 * depend on that cache, so Init should run first and Done last. The add, update, role and delete
 * methods all find records through the same case-insensitive name scan in SelectUser. Separate
 * checks compare each stored hash with the record's attributes, both for current storage and for
 * an older XML record file.
 */
using obveza.Logs;
using obveza.Tools;
using obveza.Tools.UserStorage;
using beltatra.Cfg;
using beltatra.Cfg.Helpers;
using beltatra.Stg;
using beltatra.Usr.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace beltatra.Usr
{
  public static class BeltatraUsr
  {
    // attributes
    public static string UserName
    { get { return System.Environment.UserName; } }

    private static UserInfo _currentUserInfo;
    public static UserInfo CurrentUserInfo { get { return _currentUserInfo; } private set { _currentUserInfo = value; } }

    /// <summary>
    /// With no signed-in record, for example when Init found no matching name, every caller is
    /// treated as Guest.
    /// </summary>
    public static UserRole Role
    { get { if (CurrentUserInfo == null) return UserRole.Guest; else return CurrentUserInfo.Role; } }
    /// <summary>
    /// Unlike Role, this has no null check, so it needs a successful Init first.
    /// </summary>
    public static UserOptions Options
    { get { return CurrentUserInfo.Options; } }

    // commands
    public static List<string> Init (bool bPermitEmpty)
    {
      // user empty?
      if (!bPermitEmpty && (BeltatraStg.Storages.Users.Count == 0))
      {
        // When bPermitEmpty is false, an empty account list stops initialisation here, before any
        // lookup or hash check runs.
        throw new ObvezaException(Resource.beltatraUsrUserListIsEmtyException);
      }

      // init current user
      CurrentUserInfo = SelectUser(UserName);

      // check all users account to be changed unauthorized
      return checkUserIntegrity();
    }

    /// <summary>
    /// Signs in the current Windows user from the opened user list.
    /// </summary>
    public static void Init(UsrStorage userStorage)
    {
      CurrentUserInfo = SelectUser(UserName);
    }

    /// <summary>
    /// True when no account's stored hash differs from its attributes.
    /// </summary>
    public static bool CheckUsersIntegrity()
    {
      // An empty list of mismatched names means every account passed, so true.
      return checkUserIntegrity().Count == 0;
    }

    public static void Done()
    {
      // save current parameters
      if (CurrentUserInfo != null)
      {
        var ui = SelectUser(UserName);
        // Without a signed-in record, or once the record was deleted in the meantime, Done does
        // nothing.
        if (ui == null)
          return;
        // Fresh attributes are filled by Save from the reloaded record, so values stored by others
        // are kept and only LastAccess and Options come from this session.
        var attr = BeltatraStg.Storages.Users.CreateAttributes();

        // change user info
        ui.LastAccess = System.DateTime.Now;
        ui.Options = CurrentUserInfo.Options;
        ui.Save(ref attr, out byte[] data);

        // write to storage
        BeltatraStg.Storages.Users.Update(ui.RecordID, data, attr);
      }
    }

    /// <summary>
    /// Each "user" element gives one entry with only name, full name and role set, so dates,
    /// Modificator and hash keep their defaults and nothing is written to storage.
    /// </summary>
    public static UserInfo[] Import(string filename)
    {
      var users = new List<UserInfo>();
      using (var fs = File.OpenRead(filename))
      {
        var xml = new XmlTextReader(fs);
        // With no resolver, external entities and DTDs referenced by the file are not fetched.
        xml.XmlResolver = null;
        while (xml.Read())
        {
          if ((xml.NodeType == XmlNodeType.Element) && (xml.LocalName == "user"))
          {
            var username = xml.GetAttribute("username");
            var fullname = xml.GetAttribute("fullname");
            // The role is read as a base-10 integer, so role="2" gives UserRole value 2; a missing
            // attribute yields 0, and non-numeric text throws FormatException.
            var role = (UserRole)Convert.ToInt32(xml.GetAttribute("role"), 10);
            users.Add(new UserInfo { UserName = username, FullName = fullname, Role = role });
          }
        }
      }
      return users.ToArray();
    }

    // users
    public static bool IsCurrent(string username)
    {
      // Both sides are upper-cased, so "jdoe" and "JDOE" count as the same user; a null username
      // throws.
      return username.ToUpper() == BeltatraUsr.UserName.ToUpper();
    }

    public static bool AddUser(UserInfo ui)
    {
      // A name already present, compared without regard to case, makes this return false and
      // leaves storage untouched.
      if (SelectUser(ui.UserName) == null)
      {
        var attr = BeltatraStg.Storages.Users.CreateAttributes();

        // change user info
        ui.LastChange = System.DateTime.Now;
        // The signed-in Windows user is recorded as the author of the change.
        ui.Modificator = UserName;
        ui.Save(ref attr, out MemoryStream ms);

        // write to storage
        BeltatraStg.Storages.Users.Insert(ms, attr);
        return true;
      }
      return false;
    }

    public static void DelUser(string strUserName)
    {
      var ui = SelectUser(strUserName);
      if (ui != null)
        BeltatraStg.Storages.Users.Delete(ui.RecordID);
    }

    public static void UpdUser(UserInfo ui)
    {
      // Options data is not loaded, because only attributes are written back below.
      var objUser = SelectUser(ui.UserName, false);
      if (objUser != null)
      {
        objUser.FullName = ui.FullName;
        objUser.Role = ui.Role;
        objUser.LastChange = System.DateTime.Now;
        objUser.Modificator = UserName;

        var attr = BeltatraStg.Storages.Users.CreateAttributes();
        objUser.Save(ref attr, out byte[] data);

        // write to storage
        BeltatraStg.Storages.Users.UpdateAttributes(objUser.RecordID, attr);
      }
    }

    public static void SetUserRole(string strUserName, UserRole role)
    {
      var objUser = SelectUser(strUserName, false);
      if (objUser != null)
      {
        var attr = BeltatraStg.Storages.Users.CreateAttributes();

        // change user info
        objUser.LastChange = System.DateTime.Now;
        objUser.Modificator = UserName;
        objUser.Role = role;
        objUser.Save(ref attr, out byte[] data);

        // write to storage
        BeltatraStg.Storages.Users.UpdateAttributes(objUser.RecordID, attr);
      }
    }

    public static UserInfo GetUser(string strUserName)
    {
      return SelectUser(strUserName, true);
    }

    public static UserInfo GetUser(string strUserName, bool withOptions)
    {
      return SelectUser(strUserName, withOptions);
    }

    public static UserInfo[] GetUsers(bool withOptionsFlag = true)
    {
      return SelectUsers(withOptionsFlag);
    }

    private static UserInfo[] SelectUsers(bool withOptionsFlag)
    {
      // Find(null) gives every record ID, and each record is read by a separate call inside the
      // loop.
      var ee = BeltatraStg.Storages.Users.Find(null);

      var result = new List<UserInfo>(ee.Length);
      foreach (var uid in ee)
      {
        StorageAttributes attr = null;
        byte[] data = null;
        // Without options the data stays null, so UserInfo.Load gets attributes only.
        if (withOptionsFlag)
        {
          if (BeltatraStg.Storages.Users.Select(uid, out byte[] bData, out attr))
            data = bData;
        }
        else
        {
          BeltatraStg.Storages.Users.SelectAttributes(uid, out attr);
        }

        var ui = UserInfo.Load(attr, data);
        result.Add(ui);
      }
      return result.ToArray();
    }

    private static UserInfo SelectUser(string strUserName)
    {
      return SelectUser(strUserName, true);
    }

    /// <summary>
    /// Scans all records and returns the first whose BELTATRA_USERNAME equals strUserName after
    /// upper-casing; Select then reloads the attributes together with the data, replacing sa.
    /// </summary>
    private static UserInfo SelectUser(string strUserName, bool withOptionsFlag)
    {
      foreach (var uid in BeltatraStg.Storages.Users.Find(null))
      {
        BeltatraStg.Storages.Users.SelectAttributes(uid, out StorageAttributes sa);
        if (sa[StorageAttribute.BELTATRA_USERNAME].ToUpper() == strUserName.ToUpper())
        {
          byte[] data = null;
          if (withOptionsFlag && BeltatraStg.Storages.Users.Select(uid, out byte[] retData, out sa))
            data = retData;

          return UserInfo.Load(sa, data);
        }
      }
      return null;
    }

    /// <summary>
    /// Collects the upper-cased names of accounts whose attributes fail UserInfo.CheckHash; Init
    /// returns this list to its caller.
    /// </summary>
    public static List<string> checkUserIntegrity()
    {
      var result = new List<string>();
      var ee = BeltatraStg.Storages.Users.Find(null);
      foreach (var uid in ee)
      {
        BeltatraStg.Storages.Users.SelectAttributes(uid, out StorageAttributes sa);
        if (!UserInfo.CheckHash(sa))
          result.Add(sa[StorageAttribute.BELTATRA_USERNAME].ToUpper());
      }
      return result;
    }

    /// <summary>
    /// Reads "Record" elements from the older XML format, filling absent attributes with defaults;
    /// a missing date becomes "00010101:000000", which parses to midnight on 1 January of year 1.
    /// </summary>
    internal static List<UserInfo> LoadXml1(string filename)
    {
      var users = new List<UserInfo>();
      try
      {
        using (var fs = File.OpenRead(filename))
        {
          var xml = new XmlTextReader(fs);
          xml.XmlResolver = null;
          while (xml.Read())
          {
            if ((xml.NodeType == XmlNodeType.Element) && (xml.LocalName == "Record"))
            {
              var ui = new UserInfo
              {
                UserName = xml.GetAttribute("NICKNAME") ?? "",
                FullName = xml.GetAttribute("FULLNAME") ?? "",
                Role = (UserRole)Convert.ToInt32(xml.GetAttribute("ROLE") ?? "0", 10),
                LastChange = System.DateTime.ParseExact(xml.GetAttribute("LASTCHANGE") ?? "00010101:000000", "yyyyMMdd:HHmmss", null),
                LastAccess = System.DateTime.ParseExact(xml.GetAttribute("LASTACCESS") ?? "00010101:000000", "yyyyMMdd:HHmmss", null),
                Modificator = xml.GetAttribute("USERNAME") ?? "",
                Hash = xml.GetAttribute("HASH") ?? ""
              };
              users.Add(ui);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any read or parse error is logged and the records gathered before it are still returned.
        ObvezaLog.Print(LogMsgTypes.Error, Resource.beltatraUsrCheckingUserAccount, ex.Message);
      }
      return users;
    }

    public static bool checkUserIntergrity1()
    {
      var result = true;
      // The record file lives in the "usr" folder under the common storage directory.
      var lstLegacy = LoadXml1(Path.Combine(Path.Combine(Directories.Common.Stg, "usr"), "usr.rec"));
      // An empty list, including a missing or unreadable file, since LoadXml1 catches those
      // errors, gives false.
      if (lstLegacy.Count == 0)
      { return false; }

      foreach (var ui in lstLegacy)
      {
        // Every record is checked even after a mismatch; invalid Base64 in HASH throws
        // FormatException, which is not caught here.
        var hash = Convert.FromBase64String(ui.Hash);
        if (!Comparator.CompareHash(UserInfo.CalcHash(ui), hash))
          result = false;
      }
      return result;
    }
  }
}
