using System;
using System.Linq;
using System.Xml.Serialization;

using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.EnumTypes;

using obveza.Tools;

namespace beltatra.Cfg.SectionMappers
{
    public class CommonSection : ConfigSection
    {
        public string EncryptionKeyBaseHash { get; set; } = "";
        public ConfigStage Stage { get; set; }
        public string InstallMachineName { get; set; } = "";
        public string Version { get; set; } = "";
    }

    internal class ModeSection : ConfigSection
    {
        public WorkMode Mode { get; set; }
        public BeltatraWorkMode BeltatraWorkMode { get; set; } = BeltatraWorkMode.Participant;
    }

    public class SignatureSection : ConfigSection
    {
        /// <summary>Key-usage OIDs of which the signing key must have one; empty means no check.</summary>
        public string[] KaSignOids { get; set; } = new string[0];
        /// <summary>Days before expiry from which the certificate and the key are warned about.</summary>
        public int CertCheckPeriod { get; set; } = 30;
        public int KeyCheckPeriod { get; set; } = 30;
    }

    public class ClientInfoSection : ConfigSection
    {
        /// <summary>"UIC#Name" entries.</summary>
        public string[] ClientList { get; set; } = new string[0];

        /// <summary>The operator's current UIC, kept in operator.cfg.</summary>
        [XmlIgnore]
        public string Uic
        {
            get { return OperatorConfigMapper.ClientInfo.Uic; }
            set { OperatorConfigMapper.ClientInfo.Uic = value; }
        }
    }

    public class StoragesSection : ConfigSection
    {
        public StorageType StorageType { get; set; }
        public bool DelayLoad { get; set; }
        public string Server { get; set; } = "";
        public string Database { get; set; } = "";
        public StorageAuthenticationType Authentication { get; set; }
    }

    public class ProcessingSection : ConfigSection
    {
        public bool UseManualInput { get; set; }
        public bool UseTransTime { get; set; }
        public bool UseDuplicateCheck { get; set; } = true;
        public bool UseLogicalCheckInp { get; set; }
        public bool UseLogicalCheckGate { get; set; }
        public DayOpeningMode DayOpeningMode { get; set; }
        /// <summary>Days added to the UTC date when the timer opens a new day.</summary>
        public int DaysShifting { get; set; }
        /// <summary>TimeZoneInfo id whose midnight opens the new day.</summary>
        public string AutoDayOpeningTimeZone { get; set; } = "UTC";

        /// <summary>The operational day (dd.MM.yyyy), kept in operator.cfg.</summary>
        public string ProcessingDateAsString => OperatorConfigMapper.Processing.ProcessingDateAsString;

        /// <summary>The operational day; DateTime.MinValue while none is set.</summary>
        [XmlIgnore]
        public DateTime ProcessingDate
        {
            get { return string.IsNullOrEmpty(ProcessingDateAsString) ? DateTime.MinValue : Input.StrToDate(ProcessingDateAsString); }
            set { OperatorConfigMapper.Processing.ProcessingDateAsString = value.ToString("dd.MM.yyyy"); }
        }
    }

    /// <summary>Which documents the operator may create in the Send work mode.</summary>
    public class InputSection : ConfigSection
    {
        public bool IsEd501Enabled { get; set; } = true;
        public bool IsEd503Enabled { get; set; } = true;
        public bool IsEd504Enabled { get; set; } = true;
        public bool IsEd506Enabled { get; set; } = true;
        public bool IsEd509Enabled { get; set; } = true;
        public bool IsEd512Enabled { get; set; } = true;
        public bool IsEd513Enabled { get; set; } = true;
        public bool IsEd514Enabled { get; set; } = true;
        public bool IsEd540Enabled { get; set; } = true;
        public bool IsEd542Enabled { get; set; } = true;
        public bool IsEd573Enabled { get; set; } = true;
        public bool IsEd599Enabled { get; set; } = true;
    }

    /// <summary>An input folder of a gate.</summary>
    public abstract class GateInputSection : ConfigSection
    {
        public string In { get; set; } = "";
        public bool InEnabled { get; set; }
    }

    public class AgentSection : GateInputSection
    {
        public bool Validate { get; set; } = true;
    }

    public class OwnSection : GateInputSection
    {
        /// <summary>Largest size in bytes, checked when SizeCheck is on.</summary>
        public long Size { get; set; } = 10485760;
        public bool SizeCheck { get; set; } = true;
    }

    /// <summary>SWIFT MT (Swift) and MX (SwiftMx) input; Renum is read for MT only.</summary>
    public class SwiftSection : OwnSection
    {
        /// <summary>Largest number of messages in one document, checked when CountCheck is on.</summary>
        public int Count { get; set; } = 100;
        public bool CountCheck { get; set; } = true;
        /// <summary>Renumber the messages from the "swift" sequence.</summary>
        public bool Renum { get; set; }
        /// <summary>Seconds between scans of the input folder.</summary>
        public int RefreshInterval { get; set; } = 60;
        public bool SendNotification { get; set; }
    }

    public class ServiceOfficeSection : ConfigSection
    {
        public string OwnIn { get; set; } = "";
        public bool OwnEnabled { get; set; }
        public string SwiftMtIn { get; set; } = "";
        public bool SwiftMtEnabled { get; set; }
        public string SwiftMx506In { get; set; } = "";
        public bool SwiftMx506Enabled { get; set; }
        public string SwiftMx514In { get; set; } = "";
        public bool SwiftMx514Enabled { get; set; }
    }

    public class ServiceOfficeClientsSection : ConfigSection
    {
        /// <summary>"SWIFTBIC#UIC#WorkplaceNumber" entries.</summary>
        public string[] Clients { get; set; } = new string[0];

        /// <summary>The client with this BIC, or null.</summary>
        public ServiceOfficeClientInfo GetClientInfoBySwiftBic(string swiftBic)
        {
            string[] client = Clients.Select(c => c.Split('#')).FirstOrDefault(c => c.Length == 3 && string.Equals(c[0], swiftBic, StringComparison.OrdinalIgnoreCase));
            return client == null ? null : new ServiceOfficeClientInfo { UIC = client[1], WorkplaceNumber = client[2] };
        }
    }

    public class EnvelopeSection : ConfigSection
    {
        /// <summary>Address the agent gate puts on its envelopes.</summary>
        public string To { get; set; } = "";
    }

    public class UfebsSection : ConfigSection
    {
        public long Ed506MaxSize { get; set; } = 10485760;
        public long Ed513MaxSize { get; set; } = 10485760;
    }

    /// <summary>"min-max" per sequence, read by EdNoRange.</summary>
    internal class EdNoRangeSection : ConfigSection
    {
        public string BELTATRA_ED { get; set; } = "1-999999999";
        public string ED01 { get; set; } = "1-999999999";
        public string ED501CA { get; set; } = "1-999999999";
        public string Swift { get; set; } = "1-999999999";
        public string SwiftMx { get; set; } = "1-999999999";
        public string RepoSwiftmtInp { get; set; } = "1-999999999";
    }

    internal class LogsSection : ConfigSection
    {
        /// <summary>Also write the journal to the system event log.</summary>
        public bool UseEventLog { get; set; }
    }

    public class OperatorClientInfoSection : ConfigSection
    {
        public string Uic { get; set; } = "";
    }

    public class OperatorProcessingSection : ConfigSection
    {
        public string ProcessingDateAsString { get; set; } = "";
    }
}

namespace beltatra.Cfg
{
    /// <summary>A client served by the service office.</summary>
    public class ServiceOfficeClientInfo
    {
        public string UIC { get; set; }
        public string WorkplaceNumber { get; set; }
    }
}
