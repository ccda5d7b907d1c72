/*
 * Maps the workstation's configuration files onto static section objects. beltatraCfg reads
 * beltatra.cfg into one typed section per key, StartupConfigMapper keeps the interface language in
 * startup.cfg, and OperatorConfigMapper keeps the operator's UIC and day in operator.cfg. The
 * loaded CfgData is kept, so sections not mapped here survive a save. beltatraCfg.Save copies
 * every section back into that data and writes it, then writes operator.cfg while
 * OperatorConfigMapper counts as loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using beltatra.Cfg.SectionMappers;

using obveza.Crypto;
using obveza.Logs;
using obveza.Tools;

namespace beltatra.Cfg.ConfigMappers
{
    /// <summary>
    /// The workstation settings, Cfg\beltatra.cfg: one section per property below ([Mode] holds
    /// Mode and BeltatraWorkMode). Sections it does not know, such as the exchange (svk-, ntf-)
    /// settings, are kept as they are when saved.
    /// </summary>
    public static class beltatraCfg
    {
        /// <summary>
        /// The credential keys looked for in every section of the file; a key a section lacks is
        /// skipped.
        /// </summary>
        private static readonly string[] CredentialKeys = { "svk-AppUser", "svk-appPsw", "svk-ProxyUser", "svk-proxyPsw", "svk-NetUser", "svk-netPsw", "ntf-user", "ntf-psw" };
        private static ModeSection modes;
        private static LogsSection logs;

        static beltatraCfg()
        {
            // Runs Load on empty data so every section property is set before any Init is called.
            Load(new CfgData());
        }

        /// <summary>Interface language ("ru", "en"), kept in startup.cfg.</summary>
        public static string Language { get; set; }

        public static CommonSection Common { get; private set; }
        public static SignatureSection Signature { get; private set; }
        public static ClientInfoSection ClientInfo { get; private set; }
        public static StoragesSection Storages { get; private set; }
        public static ProcessingSection Processing { get; private set; }
        public static InputSection Input { get; private set; }
        public static OwnSection Own { get; private set; }
        public static SwiftSection Swift { get; private set; }
        public static SwiftSection SwiftMx { get; private set; }
        public static AgentSection Agent { get; private set; }
        public static ServiceOfficeSection ServiceOffice { get; private set; }
        public static ServiceOfficeClientsSection ServiceOfficeClients { get; private set; }
        public static EnvelopeSection Envelope { get; private set; }
        public static UfebsSection Ufebs { get; private set; }
        /// <summary>
        /// The EdNoRange helper reads this section's properties by SequenceType name through
        /// reflection, so property names must match the enum names.
        /// </summary>
        internal static EdNoRangeSection EdNoRange { get; private set; }
        /// <summary>
        /// The whole loaded file, unmapped sections included; Save writes the sections into it, and
        /// PropertyWrapperCollection reads and edits it directly.
        /// </summary>
        internal static CfgData Data { get; private set; }

        public static WorkMode Mode
        {
            get { return modes.Mode; }
            set { modes.Mode = value; }
        }

        public static BeltatraWorkMode BeltatraWorkMode => modes.BeltatraWorkMode;

        public static string ModeDesc => ConfigSection.ToText(Mode);

        public static bool IsServiceOfficeWorkMode()
        {
            return BeltatraWorkMode == BeltatraWorkMode.ServiceOffice || BeltatraWorkMode == BeltatraWorkMode.ServiceOfficeCombined;
        }

        private static string FileName => Path.Combine(Directories.Common.Cfg, "beltatra.cfg");

        /// <summary>Loads beltatra.cfg; a missing file or a wrong value throws.</summary>
        public static void Init()
        {
            // Init creates new section objects, so references to the old sections held elsewhere
            // do not see the loaded values.
            Load(CfgData.Load(FileName));
        }

        /// <summary>Builds the default configuration (not saved yet); false with the reason when the Cfg folder cannot be made.</summary>
        public static bool Init(out string errorReason)
        {
            errorReason = null;
            // Failures while creating the Cfg folder or building the defaults come back through
            // errorReason instead of being thrown; nothing but the folder is written.
            try
            {
                Directory.CreateDirectory(Directories.Common.Cfg);
                Load(new CfgData());
                return true;
            }
            catch (Exception ex)
            {
                errorReason = ex.Message;
                return false;
            }
        }

        /// <summary>Writes beltatra.cfg, and operator.cfg once that is loaded.</summary>
        public static void Save()
        {
            // Each section first copies its values into Data, then the whole data, unknown
            // sections included, goes to the file.
            foreach (var section in Sections())
                section.Value.Save(Data, section.Key);
            Data.Save(FileName);
            OperatorConfigMapper.SaveLoaded();
        }

        /// <summary>Writes beltatra.cfg after its stored credentials were changed through PropertyWrapperCollection.</summary>
        public static void SaveAfterMigration()
        {
            // Writes Data as it stands, without copying the section objects into it, so credential
            // edits made through the wrappers are written while pending changes to the section
            // objects are not.
            Data.Save(FileName);
        }

        /// <summary>Keeps the operator's settings on shutdown.</summary>
        public static void Done()
        {
            // After this, Loaded is false, so a later Save skips operator.cfg until
            // OperatorConfigMapper.Init or CreateFile runs again.
            OperatorConfigMapper.SaveLoaded();
            OperatorConfigMapper.Loaded = false;
        }

        public static ObvezaLogsConfig CreateObvezaLogsConfig()
        {
            return new ObvezaLogsConfig { UseEventLog = logs.UseEventLog };
        }

        /// <summary>The stored credentials (user names and passwords of the exchange and mail sections) present in the file.</summary>
        public static PropertyWrapperCollection PropertyWrapperCollection
        {
            get
            {
                var result = new PropertyWrapperCollection();
                // Each wrapper reads and writes Data when it is called, not when it is built. For
                // example, a section holding svk-AppUser and svk-appPsw yields two wrappers, and
                // setting one changes Data for the next SaveAfterMigration.
                foreach (string section in Data.Sections.ToArray())
                    foreach (string key in CredentialKeys.Where(k => Data.Get(section, k) != null))
                        result.Add(new PropertyWrapper(() => Data.Get(section, key), value => Data.Set(section, key, value)));
                return result;
            }
        }

        private static void Load(CfgData cfgData)
        {
            // Gate input folders are preset under Root\Exg before the sections load. For example,
            // the Root C:\Beltatra gives Own.In C:\Beltatra\Exg\own\cli and
            // ServiceOffice.SwiftMx506In C:\Beltatra\Exg\iso\cli.
            string exg = Path.Combine(Directories.Root, "Exg");
            Common = new CommonSection();
            modes = new ModeSection();
            Signature = new SignatureSection();
            ClientInfo = new ClientInfoSection();
            Storages = new StoragesSection();
            Processing = new ProcessingSection();
            Input = new InputSection();
            Own = new OwnSection { In = Path.Combine(exg, "own", "cli") };
            Swift = new SwiftSection { In = Path.Combine(exg, "swift", "cli") };
            SwiftMx = new SwiftSection { In = Path.Combine(exg, "swiftmx", "cli") };
            Agent = new AgentSection { In = Path.Combine(exg, "agent", "cli") };
            ServiceOffice = new ServiceOfficeSection
            {
                OwnIn = Path.Combine(exg, "own", "clisb"),
                SwiftMtIn = Path.Combine(exg, "swift", "clisb"),
                SwiftMx506In = Path.Combine(exg, "iso", "cli"),
                SwiftMx514In = Path.Combine(exg, "swiftmx", "clisb")
            };
            ServiceOfficeClients = new ServiceOfficeClientsSection();
            Envelope = new EnvelopeSection();
            Ufebs = new UfebsSection();
            EdNoRange = new EdNoRangeSection();
            logs = new LogsSection();
            // Data is assigned only after every section has loaded. If a section throws, the
            // earlier Data stays while the section properties already hold the new objects.
            foreach (var section in Sections())
                section.Value.Load(cfgData, section.Key);
            Data = cfgData;
        }

        private static Dictionary<string, ConfigSection> Sections()
        {
            // The keys are the section names in the file. The dictionary is rebuilt on each call
            // so it refers to the section objects the latest Load created; "Mode" maps to the
            // private modes object.
            return new Dictionary<string, ConfigSection>
            {
                { "Common", Common }, { "Mode", modes }, { "Signature", Signature }, { "ClientInfo", ClientInfo },
                { "Storages", Storages }, { "Processing", Processing }, { "Input", Input }, { "Own", Own },
                { "Swift", Swift }, { "SwiftMx", SwiftMx }, { "Agent", Agent }, { "ServiceOffice", ServiceOffice },
                { "ServiceOfficeClients", ServiceOfficeClients }, { "Envelope", Envelope }, { "Ufebs", Ufebs },
                { "EdNoRange", EdNoRange }, { "Logs", logs }
            };
        }
    }

    /// <summary>Cfg\startup.cfg: [Startup] Language, read before anything is shown.</summary>
    public class StartupConfigMapper
    {
        public static StartupConfigMapper Instance { get; } = new StartupConfigMapper();

        private static string FileName => Path.Combine(Directories.Common.Cfg, "startup.cfg");

        /// <summary>Without startup.cfg the language stays unset (the system language is used).</summary>
        public void Init()
        {
            // Only Language is read. Save reloads the file before writing, so any other keys in it
            // are kept.
            if (File.Exists(FileName))
                beltatraCfg.Language = CfgData.Load(FileName).Get("Startup", "Language");
        }

        public void Save()
        {
            CfgData data = File.Exists(FileName) ? CfgData.Load(FileName) : new CfgData();
            data.Set("Startup", "Language", beltatraCfg.Language);
            data.Save(FileName);
        }
    }

    /// <summary>Cfg\Operator\operator.cfg: the operator's current UIC and operational day.</summary>
    public class OperatorConfigMapper
    {
        public static OperatorConfigMapper Instance { get; } = new OperatorConfigMapper();
        /// <summary>
        /// Start as empty sections, so ClientInfoSection.Uic and ProcessingSection.ProcessingDate
        /// work before operator.cfg is read; until then Uic is "" and ProcessingDate is
        /// DateTime.MinValue.
        /// </summary>
        public static OperatorClientInfoSection ClientInfo { get; private set; } = new OperatorClientInfoSection();
        public static OperatorProcessingSection Processing { get; private set; } = new OperatorProcessingSection();
        /// <summary>
        /// Set by Init and CreateFile and cleared by beltatraCfg.Done; beltatraCfg.Save writes
        /// operator.cfg only while this is true.
        /// </summary>
        internal static bool Loaded { get; set; }

        private static string FileName => Path.Combine(Directories.Common.Cfg, "Operator", "operator.cfg");

        public void Init()
        {
            CfgData data = CfgData.Load(FileName);
            // New section objects replace the old ones before loading, so values from an earlier
            // load do not carry over.
            ClientInfo = new OperatorClientInfoSection();
            Processing = new OperatorProcessingSection();
            ClientInfo.Load(data, "ClientInfo");
            Processing.Load(data, "Processing");
            Loaded = true;
        }

        /// <summary>Takes the UIC and day that older versions kept in beltatra.cfg where operator.cfg has none, and saves.</summary>
        public static void UseHistoricalData()
        {
            // Each value is refilled from the ClientInfo or Processing section of the loaded
            // beltatra.cfg only when it is empty, so a UIC or day already present is kept.
            // CreateFile then writes operator.cfg and marks it loaded.
            if (string.IsNullOrEmpty(ClientInfo.Uic))
                ClientInfo.Load(beltatraCfg.Data, "ClientInfo");
            if (string.IsNullOrEmpty(Processing.ProcessingDateAsString))
                Processing.Load(beltatraCfg.Data, "Processing");
            CreateFile();
        }

        /// <summary>Writes operator.cfg with the present values; later saves keep it up to date.</summary>
        public static void CreateFile()
        {
            // Built from new data, so operator.cfg ends up holding only these two sections and
            // drops anything else the old file had.
            var data = new CfgData();
            ClientInfo.Save(data, "ClientInfo");
            Processing.Save(data, "Processing");
            data.Save(FileName);
            Loaded = true;
        }

        internal static void SaveLoaded()
        {
            if (Loaded)
                CreateFile();
        }
    }
}
