/*
 * Base storage class whose data operations throw StorageException with E_UNSUPPORTED unless a
 * subclass overrides them, so each concrete storage supports only the operations it overrides.
 * Error codes are indexes into a table of resource texts that getErrorText reads. Change and
 * insert notifications, and update batching, all go through one shared StorageEvents object: event
 * subscriptions are stored there, and BeginUpdate and EndUpdate are passed on to it. The
 * constructors fill the storage description, and the Name and NickName properties read from it.
 */
using System;
using System.IO;
using System.Collections;
using beltatra.Cfg.ConfigMappers;
using beltatra.Stg.Properties;
using obveza.Tools;

namespace beltatra.Stg
{
  public class TStorage
  {
    #region Error codes
    new
    protected const int E_SUCCESS        = 0;  //Успешное завершение
    protected const int E_UNSUPPORTED    = 1;  //Неподдерживаемый метод
    protected const int E_WRONG_PRM      = 2;  //Неверные параметры
    protected const int E_QUEUE_IS_EMPTY = 3;  //Очередь пуста
    new
    public const int E_RECORD_NOT_FOUND = 4;//4 - Record not found
    protected const int E_KEY_VIOLATION  = 5;
    protected const int E_SELECT_ERROR   = 6;
    protected const int E_INSERT_ERROR   = 7;
    protected const int E_UPDATE_ERROR   = 8;
    protected const int E_DELETE_ERROR   = 9;
    protected const int E_HANDLE_ERROR   = 10;
    protected const int E_REFRESH_ERROR  = 11;
    new
    public const int E_SEQUENCE_ERROR    = 12;
    protected const int E_DBMS_ERROR     = 13;  //Ошибка СУБД

    // Описание ошибок
    private static string[] ErrorTexts = {
        Resources.TStorageErrorText0,
        Resources.TStorageErrorText1,
        Resources.TStorageErrorText2,
        Resources.TStorageErrorText3,
        Resources.TStorageErrorText4,
        Resources.TStorageErrorText5,
        Resources.TStorageErrorText6,
        Resources.TStorageErrorText7,
        Resources.TStorageErrorText8,
        Resources.TStorageErrorText9,
        Resources.TStorageErrorText10,
        Resources.TStorageErrorText11,
        Resources.TStorageErrorText12,
        Resources.TStorageErrorText13
      };

    public static string getErrorText(int nCode)
    {
      // Codes 0 to 13 return their table entry; any other code, for example 42, is formatted into
      // the unknown-error resource as the string "42".
      if (nCode >= 0 && nCode < ErrorTexts.Length)
        return ErrorTexts[nCode];
      else
        return string.Format(Resources.TStorageUnknownError, nCode.ToString());
    }
    #endregion

    /// <summary>
    /// Events object
    /// </summary>
    protected readonly StorageEvents Events = new StorageEvents();

    #region rtti

    /// <summary>
    /// Field initializers run before this body, so stgDesc is already the default instance here and
    /// only its nickname is set.
    /// </summary>
    protected TStorage( string strNick)
    {
      stgDesc.strNickName = strNick;
    }

    protected TStorage(StorageDescription storageDescriptor)
    {
        // Replaces the instance created by the field initializer with one built from the given
        // descriptor.
        stgDesc = new StorageDescription(storageDescriptor);
    }

    #endregion

    #region IStorage interface realisation
    /// <summary>
    /// Storage description
    /// </summary>
    protected StorageDescription stgDesc = new StorageDescription();
    public StorageDescription Description
    {
        get { return stgDesc; }
    }

    public string Name
    {
      // Returns strName when the configured language is exactly "ru" and strLName for any other
      // value.
      get{ return beltatraCfg.Language == "ru" ? stgDesc.strName : stgDesc.strLName; }
    }

    public string NickName
    {
      get{ return stgDesc.strNickName; }
    }

    public virtual StorageAttributes CreateAttributes()
    {
      // Subclasses that create attributes must override this method; the base version always
      // throws.
      throw( new StorageException( E_UNSUPPORTED));
    }

    /// <summary>
    /// Number of records in the storage
    /// </summary>
    public virtual int count
    {
      // Reports zero unless a subclass overrides it.
      get{ return 0;}
    }

    /// <summary>
    /// The base init and done do nothing, and neither one changes bInited.
    /// </summary>
    public virtual void init()
    {}

    public virtual void done()
    {}

    /// <summary>
    /// get state flag
    /// </summary>
    protected bool bInited = false;
    /// <summary>
    /// Reflects bInited, which only subclasses set, because nothing in this class assigns it after
    /// its initializer.
    /// </summary>
    public bool IsInit
    {
      get{ return bInited;}
    }

    public virtual bool exists( string key)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual string[] find( FilterAttributes attributes)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual string[] findByPartId(string partId)
    {
      throw (new StorageException(E_UNSUPPORTED));
    }

    public virtual string[] getEDDates()
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual ArrayList getEDDates(DateTime date)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual string insert( Stream data, StorageAttributes attributes)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual string insert( byte[] data, StorageAttributes attributes)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual void select( string key, out byte[] data, out StorageAttributes attributes)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual void selectAttributes( string key, out StorageAttributes attributes)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual void selectData( string key, out byte[] data)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }
    public virtual void selectFile( string key, string filename)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual void update( string key, byte[] data, StorageAttributes attributes)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual void updateAttributes( string key, StorageAttributes attributes)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual bool updateState(string key, int state)
    {
      throw (new StorageException(E_UNSUPPORTED));
    }

    public virtual void delete( string key)
    {
      throw( new StorageException( E_UNSUPPORTED));
    }

    public virtual void clear()
    {
        throw new StorageException(E_UNSUPPORTED);
    }

    /// <summary>
    /// BeginUpdate is virtual but EndUpdate is not, so an override that skips the base call leaves
    /// Events without its BeginUpdate while EndUpdate still reaches it.
    /// </summary>
    public virtual void BeginUpdate()
    {
      Events.BeginUpdate();
    }

    public void EndUpdate()
    {
      Events.EndUpdate();
    }
    #endregion

    #region IStorageForGui
    /// <summary>
    /// Handlers are stored in Events, and Events raises them, not this class.
    /// </summary>
    public event notifyEventHandler OnChanged
    {
      add{ Events.OnChanged += value;}
      remove{ Events.OnChanged -= value;}
    }
    #endregion

    #region IStorageAdapterForGates
    /// <summary>
    /// Subscriptions are passed on to the shared Events object in the same way as OnChanged.
    /// </summary>
    public event insertEventHandler OnInserted
    {
      add { Events.OnInserted += value; }
      remove { Events.OnInserted -= value; }
    }
    #endregion

    #region IStorage Members


    /// <summary>
    /// Does nothing by default, so calling it on a storage that does not override it has no effect.
    /// </summary>
    public virtual void resetStg()
    {
      //Stub for oodb
    }

    #endregion

    #region IInputStorage Members

    public virtual string getDataFilename(string key)
    {
        // This throws NotImplementedException, not StorageException, so callers that catch only
        // StorageException will not catch it.
        throw new NotImplementedException();
    }

    #endregion
  }
}
