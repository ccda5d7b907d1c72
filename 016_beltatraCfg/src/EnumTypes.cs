namespace beltatra.Cfg.EnumTypes
{
    /// <summary>The role of the workstation in the exchange. The start's names come first.</summary>
    public enum BeltatraWorkMode
    {
        Agent,
        AgentCombined,
        Participant,
        ServiceOffice,
        ServiceOfficeCombined,
        None,
        Unusable,
        ToDC,
        SAXGate,
        SAXGateFull,
        eRequest,
        eConfirm,
        Send,
        // spellings of the service-office gates
        gwmService = ServiceOffice,
        gwmFinal = ServiceOfficeCombined,
        Both = ServiceOfficeCombined
    }

    /// <summary>How documents are handled. The start's names come first.</summary>
    public enum WorkMode
    {
        Autonomous,
        AutonomousAutomaticHandling,
        AutonomousManualHandling,
        Integration,
        IntegrationAutomaticHandling,
        IntegrationManualHandling,
        Debug,
        // spellings of the gates, which pass their messages on to the exchange in this mode
        automatically = IntegrationAutomaticHandling,
        Gate = IntegrationAutomaticHandling,
        OwnFormat = IntegrationAutomaticHandling,
        wmFinal = IntegrationAutomaticHandling
    }

    public enum StorageType
    {
        File,
        LocalFile,
        Sql,
        Oracle
    }

    /// <summary>How the workstation logs in to a storage server.</summary>
    public enum StorageAuthenticationType
    {
        Windows,
        Password
    }

    public enum ConfigStage
    {
        Default,
        Installed
    }

    /// <summary>Opening of the operational day: by the operator or by the timer at midnight of the configured zone.</summary>
    public enum DayOpeningMode
    {
        Вручную,
        По_таймеру
    }

    public enum SequenceType
    {
        BELTATRA_ED,
        ED01,
        ED501CA,
        Swift,
        SwiftMx,
        RepoSwiftmtInp,
        InOutEd = BELTATRA_ED
    }
}
