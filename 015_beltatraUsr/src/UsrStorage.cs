using System.Collections.Generic;
using System.IO;
using beltatra.Cfg.Helpers;
using beltatra.Stg;
using beltatra.Usr;

namespace obveza.Tools.UserStorage
{
  /// <summary>
  /// The user list: the users storage of the workstation (Stg\usr).
  /// </summary>
  public class UsrStorage
  {
    public UsrStorage(string stgDir, string userName)
    {
    }

    /// <summary>
    /// Opens the users storage, creating the workstation storages when nothing has yet.
    /// </summary>
    public void Init()
    {
      if (BeltatraStg.Storages.Users == null)
        BeltatraStg.Create(Directories.Common.Bin);
    }

    public int Count
    {
      get { return BeltatraStg.Storages.Users.Count; }
    }

    public void Add(UserInfo user)
    {
      BeltatraUsr.AddUser(user);
    }

    public void Import(IEnumerable<UserInfo> users)
    {
      foreach (var user in users)
        Add(user);
    }
  }

  /// <summary>
  /// The user list of earlier versions (Stg\usr\usr.rec), read once to carry its users over.
  /// </summary>
  public class HistoricalUsrStorage
  {
    private readonly string _fileName;
    private List<UserInfo> _users = new List<UserInfo>();

    public HistoricalUsrStorage(string stgDir)
    {
      _fileName = Path.Combine(stgDir, "usr", "usr.rec");
    }

    public void Init()
    {
      if (File.Exists(_fileName))
        _users = BeltatraUsr.LoadXml1(_fileName);
    }

    public int Count
    {
      get { return _users.Count; }
    }

    public bool CheckIntegrity()
    {
      return BeltatraUsr.checkUserIntergrity1();
    }

    public IEnumerable<UserInfo> Enumerate()
    {
      return _users;
    }
  }
}
