/*
 * Maps one user record to and from a storage record: the attributes carry name, full name, role,
 * change time and modifier, and a separate byte blob carries the serialised UserOptions. Load
 * validates the attribute hash before building the object, then reads the options. Save and
 * GetAttributes rebuild the attributes and stamp a fresh hash into Reserved8, which CheckHash
 * later compares against. LastAccess and AskPin have no fields of their own: they live in Options,
 * so replacing Options also changes what they return.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using obveza.Logs;
using obveza.Sign;
using obveza.Tools;
using beltatra.Stg;

namespace beltatra.Usr {
    public class UserInfo {

         /// <summary>
      /// </summary> Имя пользователя
      public String UserName { get; set; }

      /// <summary>
      /// </summary> Фамилия, имя и отчество пользователя
      public String FullName { get; set; }
      /// <summary>
      /// </summary> Роль пользователя
      public UserRole Role { get; set; }

      /// <summary>
      /// </summary> Время последнего обновления записи
      public DateTime LastChange { get; internal set; }

      /// <summary>
      /// </summary> Время последнего обращения системы к записи
      public DateTime LastAccess {
         get {
            // Stored as a "yyyyMMdd:HHmmss" string under the key "LastAccess"; an absent or empty
            // value reads as DateTime.MinValue, and a malformed one makes ParseExact throw
            // FormatException.
            var s = Options[nameof(LastAccess)];
            if (string.IsNullOrEmpty(s)) return DateTime.MinValue;
            return DateTime.ParseExact(s, TIME_STAMP_FORMAT, null);
         }
         set {
            Options[nameof(LastAccess)] = value.ToString(TIME_STAMP_FORMAT);
         }
      }

      /// <summary>
      /// </summary> Имя ответственного (modificator) за запись.
      public String Modificator { get; internal set; }

      /// <summary>
      /// </summary> Идентификатор (GUID) записи.
      public String RecordID { get; private set; }

      /// <summary>
      /// Initialised before the constructor body runs, so the LastAccess setter in the constructor
      /// already has an Options object to write to.
      /// </summary>
      public UserOptions Options { get; internal set; } = new UserOptions();

      /// <summary>
      /// Base64 hash a record of the earlier user list carries.
      /// </summary>
      public String Hash { get; set; }

      public const string TIME_STAMP_FORMAT = "yyyyMMdd:HHmmss";

      /// <summary>
      /// Empty array of user
      /// </summary>
      static public readonly UserInfo[] NoUsers = new UserInfo[] { };

      /// <summary>
      /// Конструктор
      /// </summary>
      public UserInfo() {
         UserName = String.Empty;
         FullName = String.Empty;
         Role = UserRole.Undefined;
         // The LastAccess setter stores "00010101:000000", which its getter parses back to
         // MinValue.
         LastChange = LastAccess = DateTime.MinValue;
         Modificator = String.Empty;
      }

      /// <summary>
      /// Загрузка параметров пользователя
      /// </summary>
      /// <param name="attrs">Атрибуты записи</param>
      /// <param name="options">Дополнительная информация</param>
      public static UserInfo Load(StorageAttributes attrs, byte[] options) {
         var userName = attrs[StorageAttribute.Subject];
         // The hash is checked before any field is parsed, so a record whose Reserved8 does not
         // match fails with the user's name rather than with a parse error.
         if (!CheckHash(attrs)) {
            throw new ObvezaException(string.Format(Properties.Resource.beltatraUsrUserListViolationException, userName));
         }
         var usr = new UserInfo() {
            RecordID = attrs.RecId,
            UserName = userName,
            FullName = attrs[StorageAttribute.Title],
            Role = (UserRole)Convert.ToInt32(attrs[StorageAttribute.Type]),
            LastChange = DateTime.ParseExact(attrs[StorageAttribute.Tag], TIME_STAMP_FORMAT, null),
            Modificator = attrs.UserName
         };
         // With no options blob the Comment fallback below is never tried, so LastAccess stays
         // MinValue.
         if (options == null || options.Length == 0)
            return usr;
         try {
            usr.Options.Load(new MemoryStream(options));
            // Options without a LastAccess entry fall back to the Comment attribute, where the
            // time may be kept instead.
            if (usr.LastAccess == DateTime.MinValue) {
               // fallback
               var s = attrs[StorageAttribute.Comment];
               if (!string.IsNullOrEmpty(s))
                  usr.LastAccess = DateTime.ParseExact(s, TIME_STAMP_FORMAT, null);
            }
         }
         catch (ApplicationException e) {
            // Only a warning is logged here; Options keeps whatever it holds after the failed
            // Load.
            ObvezaLog.Print(LogMsgTypes.Warning, Properties.Resource.beltatraUsrUserOptionsLoadWarning,
               string.Format(Properties.Resource.beltatraUsrUserOptionsReadError, usr.UserName, e.Message));
         }
         catch (Exception e) {
            ObvezaLog.Print(LogMsgTypes.Warning, Properties.Resource.beltatraUsrUserOptionsLoadWarning,
               string.Format(Properties.Resource.beltatraUsrUserOptionsReadError, usr.UserName, e.Message));
            // For any other exception the options are discarded and replaced with an empty set.
            usr.Options = new UserOptions();
         }
         return usr;
      }

      /// <summary>
      /// The record's attributes (with their hash) and its data, the serialised options.
      /// </summary>
      internal void Save(ref StorageAttributes attrs, out byte[] data) {
         // Same result as the stream overload, copied out as a byte array.
         Save(ref attrs, out MemoryStream ms);
         data = ms.ToArray();
      }

      internal void Save(ref StorageAttributes attrs, out MemoryStream data) {
         // The incoming attributes are ignored and replaced by a freshly built set.
         attrs = GetAttributes();
         data = new MemoryStream();
         Options.Save(data);
         // Rewound so a caller reading the stream starts at the first byte.
         data.Position = 0;
      }

      /// <summary>
      /// Атрибуты записи
      /// </summary>
      /// <returns></returns>
      internal StorageAttributes GetAttributes() {
         // заполнить атрибуты
         var attrs = BeltatraStg.Storages.Users.CreateAttributes();
         attrs[StorageAttribute.Subject] = UserName;
         attrs[StorageAttribute.Title] = FullName;
         attrs[StorageAttribute.Type] = ((int)Role).ToString();
         attrs[StorageAttribute.Tag] = LastChange.ToString(TIME_STAMP_FORMAT);
         attrs.UserName = Modificator;
         // Cleared before hashing because CalcHash reads Comment; an empty value leaves last
         // access out of the hashed text.
         attrs[StorageAttribute.Comment] = string.Empty;
         attrs[StorageAttribute.Reserved8] = CalcHash(attrs);
         return attrs;
      }

      /// <summary>
      /// Вычислить хэш по определённым полям записи
      /// </summary>
      /// <param name="attrs">атрибуты записи</param>
      /// <returns>итоговый хаш</returns>
      internal static string CalcHash(StorageAttributes attrs) {
         // Name, full name and modifier are upper-cased, so changing only their letter case keeps
         // the hash.
         string userName = attrs[StorageAttribute.Subject].ToUpper();
         string fullName = attrs[StorageAttribute.Title].ToUpper();
         // Role is parsed in base 10 and reformatted as an int, so "07" and "7" hash the same.
         int role = Convert.ToInt32(attrs[StorageAttribute.Type], 10);
         string lastChange = attrs[StorageAttribute.Tag];
         string lastAccess = attrs[StorageAttribute.Comment];
         string modificator = attrs.UserName.ToUpper();
         return Convert.ToBase64String(CalcHash(userName, fullName, role, lastChange, lastAccess, modificator));
      }

      /// <summary>
      /// The hash of a record of the earlier user list, over the same fields.
      /// </summary>
      internal static byte[] CalcHash(UserInfo ui) {
         // MinValue maps to an empty string, matching a record whose Comment is empty, so both
         // overloads build the same text for the same values.
         string lastAccess = ui.LastAccess == DateTime.MinValue ? string.Empty : ui.LastAccess.ToString(TIME_STAMP_FORMAT);
         return CalcHash(ui.UserName.ToUpper(), ui.FullName.ToUpper(), (int)ui.Role, ui.LastChange.ToString(TIME_STAMP_FORMAT),
            lastAccess, ui.Modificator.ToUpper());
      }

      private static byte[] CalcHash(string userName, string fullName, int role, string lastChange, string lastAccess, string modificator) {
         var mstream = new MemoryStream();
         using (var sw = new StreamWriter(mstream)) {
            // The last-access field is left out entirely when empty, e.g. "BOB\0BOB
            // SMITH\01\0<tag>\0ADMIN" with five NUL-separated parts instead of six.
            if (string.IsNullOrEmpty(lastAccess))
               sw.Write($"{userName}\0{fullName}\0{role}\0{lastChange}\0{modificator}");
            else
               sw.Write($"{userName}\0{fullName}\0{role}\0{lastChange}\0{lastAccess}\0{modificator}");
         }
         // ToArray is read after the using block, because disposing the writer flushes its
         // buffered text into the stream.
         return HashProxy.HashMem(mstream.ToArray());
      }
      public static bool CheckHash(StorageAttributes attrs) {
         var hash = attrs[StorageAttribute.Reserved8];
         var checkHash = CalcHash(attrs);
         // An ordinal comparison of Base64 strings; a missing Reserved8 value never equals the
         // computed hash, so the check fails.
         return checkHash.Equals(hash);
      }

      private const string ASKPIN_ON = "1";
      private const string ASKPIN_OFF = "0";
      private const string ASKPIN_DEFAULT = ASKPIN_OFF;
      public bool AskPin {
         // Stored in the "Signatura" section under "AskPin"; only the value "1" reads as true, and
         // an absent entry defaults to "0".
         get => Options.Get("Signatura", this.GetType().GetProperty("AskPin").Name, ASKPIN_DEFAULT) == ASKPIN_ON;
         set => Options.Set("Signatura", this.GetType().GetProperty("AskPin").Name, value ? ASKPIN_ON : ASKPIN_OFF);
      }
   }

}
