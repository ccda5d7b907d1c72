/*
 * Builds the description of each of the six fixed workstation storages from its nick name. Each
 * description gets its folder under Directories.Common.Stg and its list columns in the order they
 * are given. The copy constructor duplicates a description but shares its column objects.
 */
using System.Collections.Generic;
using System.IO;
using obveza.Tools;
using beltatra.Cfg.Helpers;
using beltatra.Stg.Properties;

namespace beltatra.Stg
{
    public class ColumnDescription
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Names, folder and list columns of one storage.
    /// </summary>
    public class StorageDescription
    {
        /// <summary>
        /// Directory is computed once, from the nick name, when the description is created, and
        /// does not follow later changes to NickName.
        /// </summary>
        public string Directory { get; set; }
        public string DefaultName { get; set; }
        public string EnglishName { get; set; }
        public string NickName { get; set; }
        /// <summary>
        /// The copy constructor adds the same ColumnDescription references, so renaming a column in
        /// a copy also renames it in the source.
        /// </summary>
        public List<ColumnDescription> ColumnDescriptions { get; } = new List<ColumnDescription>();

        // The same names as the first storage API spelled them.
        public string strName { get { return DefaultName; } set { DefaultName = value; } }
        public string strLName { get { return EnglishName; } set { EnglishName = value; } }
        public string strNickName { get { return NickName; } set { NickName = value; } }

        public StorageDescription()
        {
        }

        public StorageDescription(StorageDescription source)
        {
            Directory = source.Directory;
            DefaultName = source.DefaultName;
            EnglishName = source.EnglishName;
            NickName = source.NickName;
            ColumnDescriptions.AddRange(source.ColumnDescriptions);
        }

        /// <summary>
        /// The description of a workstation storage by its nick name, which is also its folder
        /// under Stg.
        /// </summary>
        public static StorageDescription Find(string nickName)
        {
            // The match is case-sensitive: "inp" is found, but "INP" falls through to the default
            // case and throws.
            switch (nickName)
            {
                case "inp": return Create(nickName, "Входящие документы", "Input documents", "EDType", "EDNo", "EDDate", "EDAuthor", "State", "Timestamp", "Source", "UserName");
                case "acp": return Create(nickName, "Принятые документы", "Accepted documents", "EDType", "EDNo", "EDDate", "EDAuthor", "State", "Timestamp", "PartInfo");
                case "snd": return Create(nickName, "Отправленные сообщения", "Sent messages", "MessageId", "EDType", "State", "SendTime", "Reason");
                case "rcv": return Create(nickName, "Полученные пакеты", "Received packets", "MessageId", "RefMessageId", "State", "ReceiveTime");
                case "err": return Create(nickName, "Ошибки", "Errors", "FileName", "Reason", "Timestamp");
                case "usr":
                    // The earlier user list keeps usr.rec and usr*.dat in the same folder.
                    var users = Create(nickName, "Пользователи", "Users", "Nick", "Full", "Role", "LastChange");
                    // NickName is changed after Create, so the users description keeps Directory
                    // as Stg/usr while NickName reads "users".
                    users.NickName = "users";
                    return users;
                default: throw new ObvezaApplicationException(string.Format(Resources.StorageDescriptionCantFind, nickName));
            }
        }

        /// <summary>
        /// The columns keep the order of the params, and that order becomes the order of the list
        /// columns.
        /// </summary>
        private static StorageDescription Create(string nickName, string name, string englishName, params string[] columns)
        {
            var sd = new StorageDescription
            {
                NickName = nickName,
                DefaultName = name,
                EnglishName = englishName,
                Directory = Path.Combine(Directories.Common.Stg, nickName)
            };
            foreach (var column in columns) sd.ColumnDescriptions.Add(new ColumnDescription { Name = column });
            return sd;
        }
    }
}
