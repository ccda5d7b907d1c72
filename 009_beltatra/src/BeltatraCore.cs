/*
 * Starts the desktop program and shuts it down. Main takes one of four paths: first-time setup
 * while an install marker file exists, journal repair for the "logrecovery" argument, a normal
 * start with no argument, or a usage message for any other argument. A normal start runs Init
 * through twelve splash stages that open the hashed log, check the start conditions, load
 * beltatra.cfg and the key file, and identify the user and role. For operators Init then starts
 * the signature, storages, schemas, dictionaries and gate, and RunMainForm loads the role's form
 * assembly by reflection. Done releases these subsystems once, and the static fields carry the
 * splash, user storage, gate type and done flag between the methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using beltatra.MELNEMEX;
using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.Constants;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.XmlValidation;
using beltatra.Common.UI;
using beltatra.Common.UI.ExtendedControls;
using beltatra.Mon;
using beltatra.Oper;
using beltatra.Properties;
using beltatra.Stg;
using beltatra.Usr;

using obveza.Logs;
using obveza.Logs.Platform;
using obveza.Crypto;
using obveza.Print;
using obveza.Sign;
using obveza.Tools;
using obveza.Tools.UserStorage;
using obveza.Tools.UserTools;

namespace beltatra
{
    public static class BeltatraCore
    {
        private const string APP_NAME = "BELTATRA";

        /// <summary>
        /// Claims the single running instance in Init through TryToRegister; Done releases it with
        /// Unregister as its last subsystem step.
        /// </summary>
        private static SingleApplicationRegistrator _applicationRegistrator = new SingleApplicationRegistrator();
        /// <summary>
        /// Created and shown by Init, and closed in Init's finally block, so it exists only while
        /// Init runs.
        /// </summary>
        private static SplashWnd  splash = null;

        /// <summary>
        /// Filled by Init or procLogRecovery, then handed to BeltatraUsr.Init.
        /// </summary>
        private static UsrStorage _userStorage;

        /// <summary>
        /// Cached by GateStart after the beltatraGate assembly loads. While it stays null, GateStop
        /// does nothing, so a start that never reached the gate stage stops cleanly.
        /// </summary>
        private static Type beltatraGateType = null;

        /// <summary>
        /// Set by the first Done call. Later calls from Main or from the session-end event return
        /// at once.
        /// </summary>
        private static bool _isDone;

        /// <summary>
        /// The native call fills WinApiSystemInfo. isWin64 reads only the processor architecture
        /// field from the result.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern void GetSystemInfo(out WinApiSystemInfo sysInfo);

        /// <summary>
        /// Sequential layout, so the fields are passed to GetSystemInfo in the order they are
        /// declared.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WinApiSystemInfo
        {
            internal ushort wProcessorArchitecture;
            internal ushort wReserved;
            internal uint dwPageSize;
            internal ulong lpMinimumApplicationAddress;
            internal ulong lpMaximumApplicationAddress;
            internal uint dwActiveProcessorMask;
            internal uint dwNumberOfProcessors;
            internal uint dwProcessorType;
            internal uint dwAllocationGranularity;
            internal ushort wProcessorLevel;
            internal ushort wProcessorRevision;
        };

        /// <summary>
        /// Имя системного пользователя
        /// </summary>
        public static string SystemUser
        {
            get { return UserTools.CurrentUserName; }
        }

        /// <summary>
        /// Путь к выполняемому файлу
        /// </summary>
        public static string ExecutablePath
        {
            get { return Application.ExecutablePath; }
        }

        /// <summary>
        /// Версия выполняемого файла
        /// </summary>
        public static string ExecutableVersion
        {
            get { return Application.ProductVersion; }
        }

        /// <summary>
        /// Дата и время выполняемого файла
        /// </summary>
        public static string ExecutableDateTime
        {
            // Shows the executable's last write time as day, month, year, hour and minute. For
            // example, a file written at 9:05 on the 3rd of May shows as 03.05.yyyy 09:05.
            get { return File.GetLastWriteTime(Application.ExecutablePath).ToString("dd.MM.yyyy HH:mm"); }
        }

        /// <summary>
        /// Maps the configured language to a culture: "ru" gives ru-RU, "en" gives en-US, and any
        /// other value falls back to the system culture. The culture is set as the default for
        /// threads created later and on the current thread, so resources load in that language from
        /// here on.
        /// </summary>
        private static void SetAppCulture()
        {
            CultureInfo culture;

            switch (beltatraCfg.Language)
            {
                case "ru":
                    culture = new CultureInfo("ru-RU");
                    break;
                case "en":
                    culture = new CultureInfo("en-US");
                    break;
                default:
                    culture = LanguageTools.GetSystemCulture();
                    break;
            }

            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                Thread.CurrentThread.Name = APP_NAME;

                // The argument is lower-cased, so LogRecovery and LOGRECOVERY both choose the
                // repair path.
                string param = args.Length > 0 ? args[0].ToLower() : null;

                Application.EnableVisualStyles();

                // Shutdown at the end of the Windows session also goes through Done. The _isDone
                // flag keeps this from running twice when Main also reaches Done.
                Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;

                beltatra.Common.UI.ExtendedControls.GradientPanel.CreateFonts();

                string strBinDir = Path.GetDirectoryName(Application.ExecutablePath);

                // Startup settings and the culture are read from startup.cfg only when there is no
                // install marker. On the install path, procInstall sets the culture from the
                // language stored in the marker.
                var needInstallFile = new NeedInstallFile(strBinDir);
                NeedInstallFile installFile = needInstallFile;

                if (!installFile.Exists)
                {
                    StartupConfigMapper.Instance.Init();

                    string errMsg = string.Format(Resource.beltatraCoreLogConfigurationDefined, "startup.cfg");
                    ObvezaLog.Print(LogMsgTypes.Info, ACTION, errMsg);

                    SetAppCulture();
                }

                if (installFile.Exists)
                {
                    string language = installFile.ReadLanguage();
                    procInstall(strBinDir, language, installFile);
                }
                else if (param == "logrecovery")
                {
                    // procLogRecovery closes what it opened itself.
                    procLogRecovery(strBinDir);
                    return;
                }
                else if (param == null)
                {
                    // param is always null here, because this branch runs only when no argument
                    // was given.
                    RunWithRole(param);

                    // Logged after the main form's Run returns or Init fails, so this marks the
                    // end of the session in the journal.
                    ObvezaLog.Print(LogMsgTypes.Info, Resource.beltatraCoreActionExecution, Resource.beltatraCoreApplicationClosing);
                }
                else
                {
                    MsgBox.Show(Resource.beltatraCoreOevInstallCommand, Resource.beltatraCoreLaunchParamsCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    return;
                }

                // Reached after setup or after a normal session. The repair path and the
                // unknown-argument path return before this point, so Done does not run for them.
                Done();
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, Resource.beltatraCoreActionExecution, false);
            }
        }

        /// <summary>
        /// Opens the role's main form only if Init succeeded. Init has already shown its own errors
        /// and returns false on failure, so nothing more happens in that case.
        /// </summary>
        private static void RunWithRole(string parameter)
        {
            if (Init(parameter))
            {
                try
                {
                    RunMainForm(BeltatraUsr.Role);
                }
                catch (Exception ex)
                {
                    ErrorBox.Show(ex, true);
                }
            }
        }

        private static void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            Done();
        }

        /// <summary>
        /// Writes five info entries, each prefixed with the launch action text: PC, memory and disk
        /// details, then the executable path, then the version with the file time.
        /// </summary>
        private static void printMyInfo()
        {
            ObvezaLog.PrintArgs(LogMsgTypes.Info, ACTION, Resource.beltatraCoreActionLaunchApp + ". " + ComputerInformation.GetPCInfoForLog());
            ObvezaLog.PrintArgs(LogMsgTypes.Info, ACTION, Resource.beltatraCoreActionLaunchApp + ". " + ComputerInformation.GetRamInfoForLog());
            ObvezaLog.PrintArgs(LogMsgTypes.Info, ACTION, Resource.beltatraCoreActionLaunchApp + ". " + ComputerInformation.GetHDDInfoForLog());
            ObvezaLog.PrintArgs(LogMsgTypes.Info, ACTION, Resource.beltatraCoreActionLaunchApp + ". " + Resource.beltatraCoreActionInfoStringExecutionFile, ExecutablePath);
            ObvezaLog.PrintArgs(LogMsgTypes.Info, ACTION, Resource.beltatraCoreActionLaunchApp + ". " + Resource.beltatraCoreActionInfoStringVersion, ExecutableVersion, ExecutableDateTime);
        }

        /// <summary>
        /// Gives the display text for the configured work mode. Any value not listed returns an
        /// empty string, so the log line that uses it just ends after its label.
        /// </summary>
        private static string GetBeltatraModeDescription()
        {
            switch (beltatraCfg.BeltatraWorkMode)
            {
                case BeltatraWorkMode.Agent:
                    return Resource.beltatraCoreBeltatraModeAgent;
                case BeltatraWorkMode.AgentCombined:
                    return Resource.beltatraCoreBeltatraModeAgentCombined;
                case BeltatraWorkMode.Participant:
                    return Resource.beltatraCoreBeltatraModeParticipant;
                case BeltatraWorkMode.ServiceOffice:
                    return Resource.beltatraCoreBeltatraModeServiceOffice;
                case BeltatraWorkMode.ServiceOfficeCombined:
                    return Resource.beltatraCoreBeltatraModeServiceOfficeCombined;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Runs the startup stages in a fixed order and moves the splash index i forward once per
        /// stage. Any exception marks the current stage as failed, shows the error and returns
        /// false. The splash is closed in every case.
        /// </summary>
        private static bool Init(string arg)
        {
            string action = Resource.beltatraCoreActionInitialization;

            splash = new SplashWnd();

            // Twelve entries, one per stage. The index i, counted from 0 to 11, must match this
            // order; the last stage is entered without incrementing i.
            string[] splashStagesInfo = new string[12];

            splashStagesInfo[0] = Resource.beltatraCoreProtocolOpening;
            splashStagesInfo[1] = Resource.beltatraCoreExecutionConditionsChecking;
            splashStagesInfo[2] = Resource.beltatraCoreSoftwareIntegrityControl;
            splashStagesInfo[3] = Resource.beltatraCoreConfigurationLoading;
            splashStagesInfo[4] = Resource.beltatraCoreDefiningUserProfile;
            splashStagesInfo[5] = Resource.beltatraCoreCryptoSystemInitializing;
            splashStagesInfo[6] = Resource.beltatraCoreMakeED997;
            splashStagesInfo[7] = Resource.beltatraCoreDocStorageOpening;
            splashStagesInfo[8] = Resource.beltatraCoreXMLSchemasLoading;
            splashStagesInfo[9] = Resource.beltatraCoreNSILoading;
            splashStagesInfo[10] = Resource.beltatraCoreGateSubsystemStarting;
            splashStagesInfo[11] = Resource.beltatraCoreUserInterfaceCreating;

            splash.SetStages(splashStagesInfo);
            splash.Show();

            try
            {
                int i = 0;

                splash.EnterStage(i);
                i++;

                // Set before the journal opens, and cleared after the signature stage for every
                // role except the journal editor.
                LogHash.IsMELNEMEXRecoveryState = true;

                // Init returns an exception instead of throwing it. The decision is deferred, so
                // the journal editor can still log in while other roles are stopped later.
                Exception initJournalException = ObvezaLog.Init(new HashedMainLogsDirectory(Directories.Common.Log), "beltatra", "ARM OBVEZA BELTATRA");

                if (initJournalException == null)
                {
                    // An error-hash file left from an earlier run marks the log as damaged, even
                    // when ObvezaLog.Init itself succeeded.
                    bool hashedFilesChanged = ErrorHashFile.exists();
                    if (hashedFilesChanged)
                    {
                        initJournalException = new Exception(Resource.beltatraCoreDamagedFilesDetectedException);
                    }
                }
                printMyInfo();

                ObvezaLog.Print(LogMsgTypes.Info, action, Resource.beltatraCoreLogProtocolSuccessfullyOpened);

                splash.LeaveStage((StageState)StageState.Success);

                splash.EnterStage(i);
                i++;

                _applicationRegistrator.TryToRegister("beltatra");

                // A normal start refuses an OS administrator account, while procInstall requires
                // one.
                if (UserTools.IsAdmin())
                    throw new ObvezaApplicationException(Resource.beltatraCorePerformedNotByAdminOS);

                string strBinDir = Directories.Common.Bin.ToLower();
                string strStartPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location.ToLower());

                // The compare is case-insensitive, so the program starts only from the configured
                // Bin directory, for example C:\BELTATRA\Bin matches c:\beltatra\bin.
                if (string.Compare(strBinDir, strStartPath, true) != 0)
                    throw new ObvezaApplicationException(Resource.beltatraCoreWrongRootFolderException);

                splash.LeaveStage((StageState)StageState.Success);

                splash.EnterStage(i); i++;

                // Called with false here. procInstall calls the same check with true during setup.
                SoftwareCheck.Check(false);
                ObvezaLog.Print(LogMsgTypes.Info, action, Resource.beltatraCoreLogApplicationHealthVerified);

                splash.LeaveStage((StageState)StageState.Success);

                splash.EnterStage(i); i++;

                if (!Directories.IsFileExists(Directories.Common.Cfg, "beltatra.cfg"))
                    throw new ObvezaApplicationException(
                        string.Format(Resource.beltatraCoreConfFileNotFoundException, "beltatra.cfg"));

                // Both configurations must load before the working mode can be logged and the
                // system log settings built from beltatraCfg.
                beltatraCfg.Init();
                OperatorConfigMapper.Instance.Init();
                ObvezaLog.Print(LogMsgTypes.Info, action, string.Format(Resource.beltatraCoreLogConfigurationDefined, "beltatra.cfg"));

                ObvezaLog.PrintArgs(LogMsgTypes.Info, action, Resource.beltatraCoreLogWorkingMode, beltatraCfg.ModeDesc);

                action = Resource.beltatraCoreActionInitialization;

                ObvezaLog.initSystemLogs(beltatraCfg.CreateObvezaLogsConfig());
                splash.LeaveStage((StageState)StageState.Success);

                // The key file is loaded before its hash is compared with the value stored in
                // beltatra.cfg, so the configuration must already be loaded at this point.
                AesCryptography.Init(CfgConstants.IdFileFullPath);
                AesCryptography.CheckHash(CfgConstants.IdFileFullPath, beltatraCfg.Common.EncryptionKeyBaseHash);

                // Records whether the OS is 64-bit for the print component, using the check in
                // isWin64.
                PrintConfig.Isx64 = isWin64();

                BeltatraStg.Create(Directories.Common.Bin);

                splash.EnterStage(i); i++;

                // Storages are created for the Bin directory before the user list can be read from
                // the Stg directory.
                _userStorage = new UsrStorage(Directories.Common.Stg, BeltatraUsr.UserName);
                _userStorage.Init();

                // An empty user list stops the start before any role is chosen. The same check
                // appears in procLogRecovery.
                if (_userStorage.Count == 0)
                {
                    throw new ObvezaException(Resource.UserListIsEmptyException);
                }

                // Role, user details and options come from this point on. The checks that follow
                // reject a damaged list, a user who is not in the list, and a user with no role.
                BeltatraUsr.Init(_userStorage);

                if (!BeltatraUsr.CheckUsersIntegrity())
                {
                    throw new ObvezaApplicationException(Resource.badUserList);
                }

                if (BeltatraUsr.CurrentUserInfo == null)
                    throw new ObvezaApplicationException(
                        string.Format(Resource.badUserName, BeltatraUsr.UserName));

                if (BeltatraUsr.Role == UserRole.None)
                    throw new ObvezaApplicationException(
                        string.Format(Resource.beltatraCoreUserRoleNotDefinedException, BeltatraUsr.UserName));

                ObvezaLog.PrintArgs(LogMsgTypes.Info, action, Resource.beltatraCoreLogUserProfileDefined,
                                 BeltatraUsr.UserName, BeltatraUsr.CurrentUserInfo.FullName, UserTools.GetUserRoleName(BeltatraUsr.Role));

                if (BeltatraUsr.Role == UserRole.Operator)
                {
                    // Shadow storages are created only for the operator role.
                    BeltatraStg.CreateShadowStorages();
                }

                // Tracing is turned on only when the user's option LogParams/Tracing is exactly
                // "1". The default is "0".
                ObvezaLog.UseTrace = BeltatraUsr.Options.Get("LogParams", "Tracing", "0") == "1";

                splash.LeaveStage((StageState)StageState.Success);

                // The journal editor role (MELNEMEX) skips signature, checks, storages, schemas,
                // dictionaries and the gate. It passes through with only three splash stages, even
                // if the log is damaged, so that it can reach the repair tools.
                if (BeltatraUsr.Role != UserRole.AuthorizedBeltatraJournalEditor)
                {
                    // For every role except the journal editor, a damaged or failed journal goes
                    // to the else branch below and ends the start with an error.
                    if (initJournalException == null)
                    {
                        splash.EnterStage(i); i++;

                        if (BeltatraUsr.Role == UserRole.Operator)
                        {
                            // Only operators load the signature. The key-usage and expiry checks
                            // below read the loaded certificate.
                            SignStart();

                            foreach (string s in ObvezaSign.Sign.Description)
                                ObvezaLog.Print(LogMsgTypes.Info, action, s);

                            List<string> errors = new List<string>();

                            // The certificate's regulation key usage must equal one of these two
                            // values, compared without regard to case. Any other value is logged
                            // and stops the start.
                            if (String.Compare(ObvezaSign.Sign.UserCertInfo.ReglamentKeyUsage, 
                                    "1.3.6.1.4.1.3670.4.20.20", true) != 0 
                                && String.Compare(ObvezaSign.Sign.UserCertInfo.ReglamentKeyUsage,
                                    "1.3.6.1.5.5.7.3.1.200.20", true) != 0)
                            {
                                ObvezaLog.Print(LogMsgTypes.Error, action, string.Format(Resource.beltatraCoreKeyUsageReglamOID, ObvezaSign.Sign.UserCertInfo.ReglamentKeyUsage));
                                throw new ObvezaApplicationException(Resource.beltatraCoreInvalidKeyUsageReglamOIDException);
                            }

                            // Checked only when both the configured list and the certificate's key
                            // usages are non-empty. It fails when Comparator.FindAny finds no
                            // match between them.
                            if (beltatraCfg.Signature.KaSignOids != null
                                    && beltatraCfg.Signature.KaSignOids.Length != 0
                                    && ObvezaSign.Sign.UserCertInfo.KeyUsage != null 
                                    && ObvezaSign.Sign.UserCertInfo.KeyUsage.Length != 0
                                    && !Comparator.FindAny(beltatraCfg.Signature.KaSignOids, ObvezaSign.Sign.UserCertInfo.KeyUsage))
                            {
                                ObvezaLog.Print(LogMsgTypes.Error, action, string.Format(Resource.beltatraCoreLoadedKeyOID, strcat(ObvezaSign.Sign.UserCertInfo.KeyUsage)));
                                throw new ObvezaApplicationException(Resource.beltatraCoreInvalidLoadedKeyOIDException);
                            }

                            // A period of zero or less turns off that check.
                            int timeGapCert = beltatraCfg.Signature.CertCheckPeriod;
                            int timeGapKey = beltatraCfg.Signature.KeyCheckPeriod;

                            string timerError = null;

                            if (timeGapCert > 0)
                            {
                                DateTime certTime = GetSignCertTime();

                                // Whole days left until expiry. For example, with 5 days left and
                                // a period of 30, 5 < 30 adds a warning. Both warnings are joined
                                // into one message, and it only warns; the start goes on.
                                var days = (certTime - DateTime.Today).Days;
                                if (days < timeGapCert)
                                {
                                    timerError = string.Format(Resource.beltatraCoreLogUserCertificateIsWarning,
                                                               certTime.ToString("dd.MM.yyyy HH:mm"));
                                }
                            }

                            if (timeGapKey > 0)
                            {
                                DateTime keyTime = GetSignKeyTime();

                                var days = (keyTime - DateTime.Today).Days;
                                if (days < timeGapKey)
                                {
                                    // If the certificate check added nothing, timerError is still
                                    // null here. Concatenating with null leaves just the key
                                    // warning.
                                    timerError += string.Format(Resource.beltatraCoreLogUserKeyWarning,
                                                                keyTime.ToString("dd.MM.yyyy HH:mm"));
                                }
                            }

                            if (timerError != null)
                            {
                                ObvezaLog.Print(LogMsgTypes.Warning, action, timerError);

                                MsgBox.Show(timerError, Resource.beltatraCoreTimeIsOverCaption, MessageBoxButtons.OK,MessageBoxIcon.Warning);
                            }

                            splash.LeaveStage((StageState)StageState.Success);
                        }
                        else
                        {
                            splash.LeaveStage((StageState)StageState.Skip);
                        }

                        // Cleared after the signature stage, and again after the gate stage.
                        LogHash.IsMELNEMEXRecoveryState = false;
                        splash.EnterStage(i); i++;

                        if (BeltatraUsr.Role == UserRole.Operator)
                        {
                            // Operators need at least one client entry in the configuration.
                            if(!(beltatraCfg.ClientInfo.ClientList.Length > 0)){
                                throw new ObvezaApplicationException(Resource.uicIsNullOrEmptyException);
                            }

                            if (String.IsNullOrEmpty(OperatorConfigMapper.ClientInfo.Uic))
                            {
                                // When no UIC is configured, the first ten characters of the first
                                // client entry are used.
                                OperatorConfigMapper.ClientInfo.Uic = beltatraCfg.ClientInfo.ClientList[0].Substring(0, 10);
                            }

                            // checkARM returns null when the workstation is intact. Otherwise it
                            // returns an error text, which is raised after the stage closes as
                            // successful.
                            string msgError = OperForm.checkARM();

                            splash.LeaveStage((StageState)StageState.Success);

                            if (msgError != null)
                                throw new ObvezaApplicationException(string.Format(Resource.armDamaged, msgError));

                            ObvezaLog.Print(LogMsgTypes.Info, action, Resource.beltatraCoreLogApplicationHealthVerified);
                        }
                        else
                            splash.LeaveStage((StageState)StageState.Skip);

                        splash.EnterStage(i); i++;

                        // With DelayLoad set, the storages are not opened here and the stage shows
                        // as skipped.
                        if (!beltatraCfg.Storages.DelayLoad)
                        {
                            if (BeltatraUsr.Role != UserRole.AuthorizedBeltatraJournalEditor)
                            {
                                BeltatraStg.InitDocumentStg();
                                BeltatraStg.InitMessageStg();
                            }

                            BeltatraStg.InitErrorStg();

                            string strDocStgType = Resource.beltatraCoreMessStorageTypeUnknown;

                            // Picks the storage description for the log. File and LocalFile both
                            // report the Stg directory, and any other type keeps the "unknown"
                            // text.
                            if (beltatraCfg.Storages.StorageType == StorageType.File ||
                                beltatraCfg.Storages.StorageType == StorageType.LocalFile)
                            {
                                strDocStgType = String.Format(Resource.beltatraCoreMessStorageTypeFile, Directories.Common.Stg);
                            }
                            else if (beltatraCfg.Storages.StorageType == StorageType.Sql)
                            {
                                strDocStgType = Resource.beltatraCoreMessStorageTypeMsSql;
                            }
                            else if (beltatraCfg.Storages.StorageType == StorageType.Oracle)
                            {
                                strDocStgType = Resource.beltatraCoreMessStorageTypeOracle;
                            }

                            ObvezaLog.PrintArgs(LogMsgTypes.Info, action, Resource.beltatraCoreLogMessStorageInitialized, strDocStgType);

                            splash.LeaveStage((StageState)StageState.Success);
                        }
                        else
                        {
                            ObvezaLog.Print(LogMsgTypes.Info, action, Resource.beltatraCoreLogMessStorageInitLater);
                            splash.LeaveStage((StageState)StageState.Skip);
                        }

                        splash.EnterStage(i); i++;

                        // Three validators are loaded in turn, and each logs how many schemas it
                        // loaded.
                        XmlValidators.InitUfebsValidator();
                        ObvezaLog.PrintArgs(LogMsgTypes.Info, action, Resource.beltatraCoreLogSchemasLoaded, XmlValidators.UfebsValidator.SchemaCount);

                        XmlValidators.InitIsoValidator();
                        ObvezaLog.PrintArgs(LogMsgTypes.Info, action, Resource.beltatraCoreLogSchemasLoaded, XmlValidators.IsoValidator.SchemaCount);

                        XmlValidators.InitTslcValidator();
                        ObvezaLog.PrintArgs(LogMsgTypes.Info, action, Resource.beltatraCoreLogSchemasLoaded, XmlValidators.TslcValidator.SchemaCount);

                        splash.LeaveStage((StageState)StageState.Success);

                        splash.EnterStage(i); i++;

                        bool haveStgOperation = false;

                        if (BeltatraUsr.Role == UserRole.Operator)
                        {
                            // The sequence uses the UIC settled at the previous stage. A failed
                            // SWIFT dictionary load is only logged and does not stop the start.
                            beltatra.Cfg.BeltatraSeq.Init(OperatorConfigMapper.ClientInfo.Uic);
                            if (SwiftBic.Instance.Init())
                                ObvezaLog.Print(LogMsgTypes.Info, action, $"{Resource.beltatraCoreLogSWIFTDictionaryInitialized} <{SwiftBic.Instance.itemCountSWIFT}>");
                            else
                                ObvezaLog.Print(LogMsgTypes.Info, action,Resource.beltatraCoreLogSWIFTDictionaryInitializeError);

                            if (beltatraCfg.IsServiceOfficeWorkMode())
                            {
                                if (ServiceOfficeSwiftBic.Instance.Init())
                                    ObvezaLog.Print(LogMsgTypes.Info, action, $"{Resource.beltatraCoreLogSWIFTDictionaryInitialized} <{ServiceOfficeSwiftBic.Instance.itemCountSWIFT}>");
                                else
                                    ObvezaLog.Print(LogMsgTypes.Info, action,Resource.beltatraCoreLogSWIFTDictionaryInitializeError);
                            }
                            haveStgOperation = true;
                        }

                        splash.LeaveStage(haveStgOperation ? StageState.Success : StageState.Skip);

                        splash.EnterStage(i); i++;

                        if (BeltatraUsr.Role == UserRole.Operator)
                        {
                            // Normalizes the work mode for operators. Autonomous and Integration
                            // become their automatic forms with manual input off. Both manual
                            // forms become IntegrationAutomaticHandling with manual input on. Any
                            // other mode keeps its value.
                            switch (beltatraCfg.Mode)
                            {
                                case WorkMode.Autonomous: beltatraCfg.Mode = WorkMode.AutonomousAutomaticHandling;
                                    beltatraCfg.Processing.UseManualInput = false;
                                    break;
                                case WorkMode.Integration: beltatraCfg.Mode = WorkMode.IntegrationAutomaticHandling;
                                    beltatraCfg.Processing.UseManualInput = false;
                                    break;
                                case WorkMode.AutonomousManualHandling:
                                case WorkMode.IntegrationManualHandling:
                                    beltatraCfg.Mode = WorkMode.IntegrationAutomaticHandling;
                                    beltatraCfg.Processing.UseManualInput = true;
                                    break;
                            }

                            // Agent mode always turns manual input off, even after the manual
                            // cases above.
                            if (beltatraCfg.BeltatraWorkMode == BeltatraWorkMode.Agent)
                            {
                                beltatraCfg.Processing.UseManualInput = false;
                            }

                            ObvezaLog.Print(LogMsgTypes.Info, action,
                                         Resource.beltatraCoreUseManualInput + (beltatraCfg.Processing.UseManualInput ? Resource.beltatraCommAnswerYes : Resource.beltatraCommAnswerNo));
                            ObvezaLog.Print(LogMsgTypes.Info, action, Resource.beltatraCoreBeltatraMode + GetBeltatraModeDescription());
                            ObvezaLog.Print(LogMsgTypes.Info, action,
                                         string.Format(Resource.beltatraCoreLogTransformWorldTime,
                                                       (beltatraCfg.Processing.UseTransTime
                                                            ? Resource.beltatraCoreChoiseDoIt : Resource.beltatraCoreChoiseDontDoIt)));
                            ObvezaLog.Print(LogMsgTypes.Info, action,
                                         string.Format(Resource.beltatraCoreCheckDuplication,
                                                       (beltatraCfg.Processing.UseDuplicateCheck
                                                            ? Resource.beltatraCoreChoiseDoIt : Resource.beltatraCoreChoiseDontDoIt)));
                            ObvezaLog.Print(LogMsgTypes.Info, action,
                                         string.Format(Resource.beltatraCoreInputLogicControl,
                                                       (beltatraCfg.Processing.UseLogicalCheckInp
                                                            ? Resource.beltatraCoreChoiseDoIt : Resource.beltatraCoreChoiseDontDoIt)));
                            ObvezaLog.Print(LogMsgTypes.Info, action,
                                         string.Format(Resource.beltatraCoreHandlingLogicControl,
                                                       (beltatraCfg.Processing.UseLogicalCheckGate
                                                            ? Resource.beltatraCoreChoiseDoIt : Resource.beltatraCoreChoiseDontDoIt)));

                            // Logical checks need an operation date. If none is set, only warnings
                            // are logged and the start goes on.
                            if (beltatraCfg.Processing.UseLogicalCheckGate || beltatraCfg.Processing.UseLogicalCheckInp)
                            {
                                if (String.IsNullOrEmpty(OperatorConfigMapper.Processing.ProcessingDateAsString))
                                {
                                    ObvezaLog.Print(LogMsgTypes.Info, action, Resource.beltatraCoreLogOperDateRequired);
                                    ObvezaLog.Print(LogMsgTypes.Warning, action, Resource.beltatraCoreLogOperDateIsNotControlled);
                                }
                            }

                            // Loads the gate assembly and calls its Init. Exceptions from inside
                            // the gate reach the catch block below unwrapped.
                            GateStart();

                            ObvezaLog.Print(LogMsgTypes.Info, action, Resource.beltatraCoreLogGateInitialized);

                            splash.LeaveStage((StageState)StageState.Success);
                        }
                        else
                        {
                            splash.LeaveStage((StageState)StageState.Skip);
                        }

                        LogHash.IsMELNEMEXRecoveryState = false;

                        // The last stage, creating the interface, has no work here. It is marked
                        // successful before the form is opened.
                        splash.EnterStage(i);

                        splash.LeaveStage((StageState)StageState.Success);

                        ObvezaLog.Print(LogMsgTypes.Info, action, Resource.beltatraCoreApplicationInitializedSuccessfully);
                    }
                    else
                    {
                        ObvezaLog.Print(LogMsgTypes.Error, Resource.beltatraCoreActionInitialization,
                            Resource.beltatraCorePrtclInitErrorException + ": " + initJournalException.ToString());
                        throw new ObvezaApplicationException(Resource.beltatraCorePrtclInitErrorException, initJournalException);
                    }
                }
                else
                {
                    // The journal editor keeps the recovery state on, skips the signature and
                    // check stages, and passes the stage at index 2 as successful. Only a damaged
                    // journal is reported, and it does not stop the start.
                    LogHash.IsMELNEMEXRecoveryState = true;

                    splash.EnterStage(i); i++;
                    splash.LeaveStage((StageState)StageState.Skip);

                    splash.EnterStage(i); i++;
                    splash.LeaveStage((StageState)StageState.Skip);

                    splash.EnterStage(i);
                    splash.LeaveStage((StageState)StageState.Success);

                    ObvezaLog.Print(LogMsgTypes.Info, Resource.beltatraCoreActionInitialization, Resource.beltatraCoreApplicationInitializedSuccessfully);

                    if (initJournalException != null)
                    {
                        ErrorBox.Show(initJournalException, Resource.beltatraCoreErrorRepairLogFiles, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Marks whichever stage was entered last as failed before the error box appears.
                splash.LeaveStage(StageState.Fail);
                ApplicationState.Name = Resource.beltatraCoreActionInitialization;
                ErrorBox.Show(ex, true);
                return false;
            }
            finally
            {
                splash.Close();
            }
            return true;
        }

        /// <summary>
        /// Joins the key usages for the log message. For example, {"a", "b"} becomes "a; b".
        /// </summary>
        private static string strcat(string[] keyUsage)
        {
            return String.Join("; ", keyUsage);
        }

        /// <summary>
        /// Handed to BeltatraStg.Done so that each item it closes advances the shared progress bar.
        /// </summary>
        private static void procDoneStep(object sender, EventArgs e)
        {
            WaitBox.Step();
        }

        private static void Done()
        {
            // The end of the session and the end of Main both come here; the first one shuts down.
            if (_isDone)
                return;
            _isDone = true;
            EventHandler stepHandler = procDoneStep;

            // 22 is the total number of progress steps. It covers the steps below and the per-item
            // steps that BeltatraStg.Done reports through stepHandler.
            WaitBox.Show(Resource.beltatraCoreLogApplicationClosing, 22);
            // Shutdown order: views, gate, signature, users, storages, configuration, then the
            // journal and the instance registration. Errors from users, configuration and journal
            // are shown but do not stop the steps after them. GateStop and SignStop catch their
            // own errors.
            DocView.Done();
            MsgView.Done();
            RcvView.Done();

            WaitBox.Step();
            GateStop();

            WaitBox.Step();
            SignStop();

            WaitBox.Step();

            try
            {
                BeltatraUsr.Done();
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, true);
            }

            WaitBox.Step();
            BeltatraStg.Done(stepHandler);

            WaitBox.Step();
            try
            {
                beltatraCfg.Done();
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, true);
            }

            WaitBox.Step();

            // Logged before ObvezaLog.Done so that the closing entry still reaches the journal.
            ObvezaLog.Print(LogMsgTypes.Info, Resource.beltatraCoreLogClosing, Resource.beltatraCoreLogProtocolClosed);
            try
            {
                ObvezaLog.Done();
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, true);
            }
            WaitBox.Step();
            _applicationRegistrator.Unregister();
            WaitBox.Close();
        }

        /// <summary>
        /// Chooses the form assembly and class for the role, sets the application state name, loads
        /// the assembly by name and calls the class's public static Run with no arguments. Run
        /// blocks until the form closes.
        /// </summary>
        private static void RunMainForm(UserRole role)
        {
            string assemblyName = "";
            string roleFormPath = "";

            switch (role)
            {
                case UserRole.Administrator:
                    assemblyName = "beltatraAdmin";
                    roleFormPath = "beltatra.MELNEMEX.AdminForm";

                    ApplicationState.Name = Resource.beltatraCoreUserRoleAdmin;

                    break;

                case UserRole.AuthorizedBeltatraJournalEditor:
                    assemblyName = "beltatraMELNEMEX";
                    roleFormPath = "beltatra.MELNEMEX.MELNEMEXForm";

                    ApplicationState.Name = Resource.beltatraCoreUserRoleMELNEMEX;

                    break;
                case UserRole.Operator:
                    assemblyName = "beltatraOper";
                    roleFormPath = "beltatra.Oper.OperForm";

                    ApplicationState.Name = Resource.beltatraCoreUserRoleOperator;

                    break;

                default:
                    // A role of None is rejected with the user's name in the message.
                    if (BeltatraUsr.Role == UserRole.None)
                        throw new ObvezaApplicationException(string.Format(Resource.beltatraCoreUnknownUserRoleException, BeltatraUsr.UserName));

                    break;
            }

            Assembly assembly = Assembly.Load(new AssemblyName(assemblyName));
            // Passing true makes a missing class throw instead of returning null.
            Type type = assembly.GetType(roleFormPath, true);

            BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod;
            type.InvokeMember("Run", flags, null, null, null);
        }

        /// <summary>
        /// Loads beltatraGate once and keeps the type for GateStop. Calls made through InvokeMember
        /// wrap the gate's own exceptions in an outer exception, so the inner one is rethrown when
        /// present.
        /// </summary>
        private static void GateStart()
        {
            if (beltatraGateType == null)
            {
                Assembly assembly = Assembly.Load("beltatraGate");
                beltatraGateType = assembly.GetType("beltatra.Gate.BeltatraGate", true);
            }

            try
            {
                BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod;
                beltatraGateType.InvokeMember("Init", flags, null, null, null);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    throw ex.InnerException;
                else
                    throw;
            }
        }

        /// <summary>
        /// Calls the gate's Done only if GateStart loaded the type. Any error is shown, and
        /// shutdown continues.
        /// </summary>
        private static void GateStop()
        {
            try
            {
                if (beltatraGateType != null)
                {
                    BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod;
                    beltatraGateType.InvokeMember("Done", flags, null, null, null);
                }
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, true);
            }
        }

        private static void SignStart()
        {
            ObvezaSign.Init(true);
        }

        /// <summary>
        /// The "signature unloaded" entry is logged only when ObvezaSign.Done succeeds. Failures
        /// are shown, and shutdown continues.
        /// </summary>
        private static void SignStop()
        {
            try
            {
                ObvezaSign.Done();
                ObvezaLog.Print(LogMsgTypes.Info, Resource.beltatraCoreLogClosing, Resource.beltatraCoreSignatureUnloaded);
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, true);
            }
        }

        private static DateTime GetSignCertTime()
        {
            return ObvezaSign.Sign.TimeCert;
        }

        private static DateTime GetSignKeyTime()
        {
            return ObvezaSign.Sign.TimeKey;
        }

        /// <summary>
        /// Repairs the journal outside a normal start. It runs on the non-administrator account of
        /// a journal editor and loads the configuration and user list. If CheckLog finds damage, it
        /// archives the log folders, clears them, opens a new journal and moves the crash report
        /// into it. Errors are written to the recovery log and shown.
        /// </summary>
        public static void procLogRecovery(string strBinDir)
        {
            // Progress marker for cleanup in the finally block: 1 means the configuration is
            // loaded, 2 means users are loaded, and 3 means the new journal is open. For example,
            // a failure inside CheckLog leaves i = 2, so users and configuration are released but
            // the journal is not.
            int i = 0;

            try
            {
                WaitBox.Show(Resource.beltatraCoreActionPrtclRepair);
                ObvezaLog.PrintLogRecovery(Resource.beltatraCoreActionInfoStringExecutionFile + ". " + Resource.beltatraCoreActionPrtclRepair,
                                        ExecutablePath, ExecutableVersion, ExecutableDateTime, SystemUser);

                WaitBox.Show(Resource.beltatraCoreLogProtocolFileRepairInProcess + ". " +
                    string.Format(Resource.beltatraCoreLogUserRightsChecking, SystemUser));

                // Like a normal start, the repair refuses an OS administrator account.
                if (UserTools.IsAdmin())
                {
                    ObvezaLog.PrintLogRecovery(Resource.beltatraCoreActionPrtclRepair + " " + Resource.beltatraCoreLogPerformedByAdmin);
                    throw new ObvezaApplicationException(Resource.beltatraCoreActionPrtclRepair + " " + Resource.beltatraCoreLogCanPerformOnlyMELNEMEX);
                }

                WaitBox.Show(Resource.beltatraCoreActionPrtclRepair + ". " + Resource.beltatraCoreLogReadingConfiguration);
                beltatraCfg.Init();
                i = 1;
                ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogConfInitComplete);

                // Points the journal at the log directory for recovery. CheckLog reads
                // ObvezaLog.MainLogsDirectory as a HashedMainLogsDirectory.
                ObvezaLog.initLogRecovery(new HashedMainLogsDirectory(Directories.Common.Log));

                WaitBox.Show(Resource.beltatraCoreActionPrtclRepair + ". " + Resource.beltatraCoreLogSoftwareChecking);

                WaitBox.Show(Resource.beltatraCoreActionPrtclRepair + ". " + Resource.beltatraCoreLogPersonalCheckingProcess);
                BeltatraStg.Create(Directories.Common.Bin);

                _userStorage = new UsrStorage(Directories.Common.Stg, BeltatraUsr.UserName);
                _userStorage.Init();

                if (_userStorage.Count == 0)
                {
                    throw new ObvezaException(Resource.UserListIsEmptyException);
                }

                BeltatraUsr.Init(_userStorage);
                i = 2;
                ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogPersonalStorageInitialized);

                // Only the journal editor role may run the repair.
                if (BeltatraUsr.Role != UserRole.AuthorizedBeltatraJournalEditor)
                    throw new ObvezaApplicationException(string.Format(Resource.beltatraCoreUserIsNotMELNEMEXException, SystemUser));

                ObvezaLog.PrintLogRecovery(string.Format(Resource.beltatraCoreLogUserIsMELNEMEX, SystemUser));

                if (CheckLog())
                {
                    // Answering anything but Yes ends the repair as failed.
                    if (MsgBox.Show(string.Format(Resource.beltatraCorePrtclRepairQuestion, ObvezaLog.LastCrashLogFileName), Resource.beltatraCoreActionPrtclRepair,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        throw new ObvezaApplicationException(Resource.beltatraCoreLogProtocolRepairFailed);
                    }

                    DirectoryInfo melnemexCurLogDir = new DirectoryInfo(Directories.Common.Log);

                    // If the log root folder is missing, it is only recreated and the user is told
                    // to set access rights. There is nothing to archive in that case.
                    if (!melnemexCurLogDir.Exists)
                    {
                        ObvezaLog.PrintLogRecovery(string.Format(Resource.beltatraCoreLogRootFolderIsMissing, melnemexCurLogDir.FullName));
                        melnemexCurLogDir.Create();

                        MsgBox.Show(string.Format(Resource.beltatraCoreLogUserPrivrlegiesMustBeSet, melnemexCurLogDir.FullName),
                            Resource.beltatraCoreActionPrtclRepair, MessageBoxButtons.OK, MessageBoxIcon.Information);

                        ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogRootFolderRecreated);
                    }
                    else
                    {
                        // Folders with eight-character names are treated as date folders. They are
                        // archived and later deleted.
                        DirectoryInfo[] dirs = melnemexCurLogDir.GetDirectories("????????");

                        var dlg = new BackupLogDialog {DatesEnabled = false, Dir = BeltatraUsr.Options["Melnemex\\LogBackup\\Directory"], DoClear = true, DoClearEnabled = false};

                        if (dlg.ShowDialog() != DialogResult.OK)
                        {
                            throw new ObvezaApplicationException(Resource.beltatraCoreProtocolHealthNotRepairedException);
                        }

                        string dir = dlg.Dir;

                        BeltatraUsr.Options["Melnemex\\LogBackup\\Directory"] = dir;

                        // Archive name: kbrsLOG, the current time as yyyyMMddHHmmss, "by", the OS
                        // user name, then .zip.
                        string zipFileName = Path.Combine(dir, "kbrsLOG" + DateTime.Now.ToString("yyyyMMddHHmmss") + "by" + SystemUser + ".zip");

                        // The backup folder must lie under the parent of the current directory.
                        // For example, with current directory C:\BELTATRA\Bin, the folder must
                        // start with C:\BELTATRA.
                        if (!Path.GetFullPath(dir).StartsWith(Directory.GetParent(Directory.GetCurrentDirectory()).FullName))
                        {
                            throw new ObvezaApplicationException(Resource.beltatraCoreProtocolHealthNotRepairedExceptionWrongDirectory);
                        }

                        try
                        {
                            using (UarmZip zip = new UarmZip(zipFileName))
                            {
                                // The main hash file goes to the archive root. Each date folder's
                                // hash file and log files go into a folder of the same name.
                                zip.WriteFile(MainLogsHashFile.FileName, "", "");
                                foreach (DirectoryInfo di in dirs)
                                {
                                    HashedDateLogsDirectory logDateDir = new HashedDateLogsDirectory(di.Name);

                                    zip.WriteFile(logDateDir.HashName, "", "/" + logDateDir.FolderName);

                                    try
                                    {
                                        string[] files = logDateDir.GetLogFiles(false);

                                        WaitBox.Show(Resource.beltatraCoreActionPrtclRepair + ". " +
                                                     String.Format(Resource.beltatraCoreLogCompessionInProgress, logDateDir.FolderName), files.Length);

                                        foreach (string file in files)
                                        {
                                            WaitBox.Step();
                                            zip.WriteFile(file, "", "/" + logDateDir.FolderName);
                                        }
                                    }
                                    catch (Exception ex2)
                                    {
                                        ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogProtocolCompessionFails, logDateDir.FolderName, ex2.ToString());
                                        // The message box offers only OK, so any compression error
                                        // for a folder cancels the whole repair.
                                        if (MsgBox.Show(ex2.Message, Resource.beltatraCoreActionPrtclRepair, MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                                        {
                                            throw new ObvezaApplicationException(Resource.beltatraCoreCompessionCancelledByUserException);
                                        }

                                    }
                                }

                                ErrorHashFile[] errorHashFiles = ErrorHashFile.getAll();
                                if (errorHashFiles.Length > 0)
                                {
                                    WaitBox.Show(Resource.beltatraCoreActionPrtclRepair + ". " +
                                                 String.Format(Resource.beltatraCoreLogCompessionInProgress, melnemexCurLogDir.Name), errorHashFiles.Length);

                                    foreach (ErrorHashFile hashFile in errorHashFiles)
                                    {
                                        WaitBox.Step();
                                        zip.WriteFile(hashFile.FullFileName, "", "/" + melnemexCurLogDir.Name);
                                    }
                                }
                            }
                            ObvezaLog.PrintLogRecovery(string.Format(Resource.beltatraCoreLogProtocolCompressed, zipFileName));
                            MsgBox.Show(string.Format(Resource.beltatraCoreLogProtocolCompressed, zipFileName), Resource.beltatraCoreActionPrtclRepair, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch (Exception)
                        {
                            // A partial archive is deleted and the error is passed up. The log
                            // folders below are deleted only after the archive was written in
                            // full.
                            if (File.Exists(zipFileName))
                            {
                                File.Delete(zipFileName);
                            }

                            throw;
                        }

                        foreach (DirectoryInfo di in dirs)
                            if (di.Exists)
                                di.Delete(true);

                        // Only files that FileOperations.touchFile can open with no sharing are
                        // deleted. Files still held open stay in place.
                        foreach (FileInfo fi in melnemexCurLogDir.GetFiles())
                            if (FileOperations.touchFile(fi.ToString(), true, FileShare.None, 10))
                                fi.Delete();
                    }

                    MsgBox.Show(Resource.beltatraCoreLogProtocolRepairComplete, Resource.beltatraCoreActionPrtclRepair, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                WaitBox.Show(Resource.beltatraCoreActionPrtclRepair + ". " + Resource.beltatraCoreLogNewJournalOpening);
                LogHash.IsMELNEMEXRecoveryState = true;
                // The new journal opens in recovery state, which is cleared right after.
                ObvezaLog.Init(new HashedMainLogsDirectory(Directories.Common.Log), "beltatra", "ARM OBVEZA BELTATRA");
                i = 3;
                LogHash.IsMELNEMEXRecoveryState = false;

                WaitBox.Show(Resource.beltatraCoreActionPrtclRepair + ". " + Resource.beltatraCoreLoggingEvents);
                if (File.Exists(ObvezaLog.LastCrashLogFileName))
                {
                    // The crash report is read as Windows-1251 text. Each line is copied into the
                    // new journal, and the file is then deleted.
                    string[] lines = File.ReadAllLines(ObvezaLog.LastCrashLogFileName, Encoding.GetEncoding(1251));

                    foreach (string line in lines)
                        ObvezaLog.Print(LogMsgTypes.Info, Resource.beltatraCoreLogReportCaption, line);

                    File.Delete(ObvezaLog.LastCrashLogFileName);
                }
                else
                {
                    ObvezaLog.PrintFileName(LogMsgTypes.Error, Resource.beltatraCoreActionPrtclRepair, ObvezaLog.LastCrashLogFileName, Resource.beltatraCoreLogReportFileNotFound, ObvezaLog.LastCrashLogFileName);
                }

                ObvezaLog.Print(LogMsgTypes.Info, Resource.beltatraCoreActionPrtclRepair, Resource.beltatraCoreLogProtocolRepairComplete);
                ObvezaLog.Print(LogMsgTypes.Info, Resource.beltatraCoreActionPrtclRepair, Resource.beltatraCoreLogClosing);
            }
            catch (Exception ex)
            {
                ObvezaLog.PrintLogRecovery(ex.ToString());
                string fullMsg;
                string whatToDo;
                ErrorBox.ParseException(ex, out fullMsg, out whatToDo);
                ErrorBox.Show(string.Empty, string.Format(Resource.beltatraCoreLogProtocolRepairError, fullMsg, ObvezaLog.LastCrashLogFileName), whatToDo, LogMsgTypes.Error, false);
            }
            finally
            {
                // Cleanup depends on the progress marker i, and releases users, then the journal,
                // then the configuration.
                if (i >= 2)
                    BeltatraUsr.Done();

                if (i >= 3)
                    ObvezaLog.Done();

                if (i >= 1)
                    beltatraCfg.Done();

                WaitBox.Close();
            }
        }

        /// <summary>
        /// Returns true when the journal needs repair. That covers a missing main hash file,
        /// missing date folders, daily hash files or log files, or any exception, including a
        /// failed LogWriter.Check. It shows a success message only when it returns false.
        /// </summary>
        public static bool CheckLog()
        {
            try
            {
                int logRecordCounter = 0;
                int missingFolderCounter = 0;
                int missingFileCounter = 0;

                WaitBox.Show(Resource.beltatraCoreLogProtocolHealthChecking);

                if (!File.Exists(MainLogsHashFile.FileName))
                {
                    ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogPrtclDescrFileNotFound, MainLogsHashFile.FileName);
                    return true;
                }

                foreach (LogsCounter logsCounter in
                    ((HashedMainLogsDirectory)ObvezaLog.MainLogsDirectory).GetDateRecordCounters())
                {
                    HashedDateLogsDirectory dateLogsDir = logsCounter.Directory;
                    if (!dateLogsDir.IsFolderExists())
                    {
                        ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogFolderNotFound, logsCounter.Date, logsCounter.Value);
                        // A missing date folder adds that date's full record count. For example, a
                        // date with 4 records makes the counter 4.
                        missingFolderCounter += logsCounter.Value;
                        continue;
                    }

                    if (!File.Exists(dateLogsDir.HashName))
                    {
                        ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogDailyFileNotFound, dateLogsDir.FolderName);
                        missingFileCounter++;
                        continue;
                    }

                    // Walks the file names listed in the daily hash file, not the files on disk,
                    // so each file that is listed but absent is counted as missing.
                    string[] files = dateLogsDir.GetLogFilesFromHash();
                    WaitBox.Show(String.Format(Resource.beltatraCoreLogDailyProtocolHealthChecking, logsCounter.Date), files.Length);

                    foreach (string file in files)
                    {
                        logRecordCounter++;
                        WaitBox.Step();

                        string fileName = Path.Combine(Directories.Common.Log, logsCounter.Date, file);

                        if (!File.Exists(fileName))
                        {
                            ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogProtocolFileMissing, fileName);
                            // Missing files inside a folder share the folder counter, and either
                            // counter being non-zero makes the result true.
                            missingFolderCounter++;
                        }
                        else if (String.Compare(fileName, ObvezaLog.LogFileName, true) != 0) //File is not open
                        {
                            try
                            {
                                LogWriter.Check(fileName);
                            }
                            catch (Exception ex)
                            {
                                ObvezaLog.PrintLogRecovery(ex.Message);
                                throw;
                            }
                        }
                    }
                }

                bool result = (missingFileCounter != 0) || (missingFolderCounter != 0);
                string info = Resource.beltatraCoreLogHealthCheckResultInfo;

                ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogProtocolHealthCheck + ": " + string.Format(info, logRecordCounter, missingFileCounter, missingFolderCounter));

                if (!result)
                {
                    MsgBox.Show(Resource.beltatraCoreLogProtocolHealthCheckingSuccess,
                        Resource.beltatraCoreActionPrtclRepair, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                return result;
            }
            catch (Exception ex)
            {
                ObvezaLog.PrintLogRecovery(Resource.beltatraCoreLogProtocolHealthCheckingError, ex.ToString());

                return true;
            }
            finally
            {
                WaitBox.Close();
            }
        }

        /// <summary>
        /// A processor architecture of 0, the x86 value in the Windows API, means 32-bit. Any other
        /// value, such as 9 for x64, counts as 64-bit. If the native call fails, the result is
        /// false.
        /// </summary>
        private static bool isWin64()
        {
            try
            {
                WinApiSystemInfo info;
                GetSystemInfo(out info);
                return (info.wProcessorArchitecture != 0);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private static string ACTION
        {
            get { return Resource.beltatraCoreActionConfiguring; }
        }

        /// <summary>
        /// Logs the start folder and opens the Hlp\beltatraReadme.htm file next to it through the
        /// shell. For example, C:\X\Bin\app.exe opens C:\X\Hlp\beltatraReadme.htm. A missing file
        /// is skipped, and an error opening it is only logged.
        /// </summary>
        public static void Install(string assemblypath)
        {
            string binDir = Path.GetDirectoryName(assemblypath);

            ObvezaLog.PrintArgs(LogMsgTypes.Info, ACTION, Resource.beltatraCoreLogLaunchFromFolder, binDir);

            string htmlPath = Path.Combine(Path.Combine(Path.GetDirectoryName(binDir),
                "Hlp"), "beltatraReadme.htm");

            try
            {
                if (File.Exists(htmlPath))
                {
                    Process.Start(htmlPath);
                }
            }
            catch (Exception ex)
            {
                ObvezaLog.PrintArgs(LogMsgTypes.Error, ACTION, Resource.beltatraCoreLogHtmlOpeningError, ex.Message);
            }
        }

        private static bool IsLocalStart(string startPath)
        {
            Boolean result = true;

            try
            {
                // The drive of the start path must be a fixed local drive. If DriveInfo fails, as
                // for a network share, the error is shown and the start is treated as remote.
                DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(startPath));

                result = driveInfo.DriveType == DriveType.Fixed;
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// First-time setup runs while the install marker file exists. It requires an administrator
        /// account and a local drive, loads or creates beltatra.cfg, sets up the encryption key,
        /// encrypts stored credentials, and fills the user list. The marker is deleted only after
        /// operator.cfg also succeeds, so an unfinished setup runs again on the next start.
        /// </summary>
        internal static void procInstall(string strBinDir, string language, NeedInstallFile installFile)
        {
            try
            {
                // An empty language from the marker opens the choice dialog. OK selects "en", and
                // any other result selects "ru-RU".
                if (language == String.Empty)
                {
                    ChooseLanguageDialog dlg = new ChooseLanguageDialog();
                    language = dlg.ShowDialog() == DialogResult.OK ? "en" : "ru-RU";
                }
                                
                CultureInfo culture = new CultureInfo(language);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;

                // The chosen language is written to startup.cfg before the administrator and
                // local-drive checks, so it is kept even if they fail.
                UpdateStartupLanguageOption(culture);

                if (!UserTools.IsAdmin())
                {
                    throw new ObvezaApplicationException(Resource.beltatraCorePerformedByAdminOS);
                }

                if (!IsLocalStart(Path.GetPathRoot(strBinDir)))
                {
                    throw new ObvezaApplicationException(Resource.beltatraCoreRemoteLaunchException);
                }

                // Registers the event source and opens the journal in recovery state. A failure
                // here is shown, but setup continues.
                try
                {
                    LogEvent.Install(applicationName: "ARM OBVEZA BELTATRA");

                    LogHash.IsMELNEMEXRecoveryState = true;
                    ObvezaLog.Init(
                            new HashedMainLogsDirectory(Directories.Common.Log),
                            "beltatra",
                            "ARM OBVEZA BELTATRA"
                        );
                    LogHash.IsMELNEMEXRecoveryState = false;
                }
                catch (Exception ex)
                {
                    string fullMsg;
                    string whatToDo;
                    ErrorBox.ParseException(ex, out fullMsg, out whatToDo);
                    ErrorBox.Show("procInstall", string.Format(Resource.beltatraCoreLogJournalInitError, fullMsg, ObvezaLog.LastCrashLogFileName), whatToDo, LogMsgTypes.Error, false);
                }

                printMyInfo();

                SoftwareCheck.Check(true);
                ObvezaLog.Print(LogMsgTypes.Info, ACTION, Resource.beltatraCoreLogApplicationHealthVerified);

                // Without a configuration the setup stops here and keeps the marker, so it runs
                // again on the next start.
                if (!InitCfg(out bool isBeltatraConfigExist))
                {
                    return;
                }

                ObvezaLog.initSystemLogs(beltatraCfg.CreateObvezaLogsConfig());

                // Sets up the key file against the hash stored in the configuration. The hash
                // actually in use is then written back and saved, so a normal start's CheckHash
                // matches.
                bool isNewKeyGenerated = AesCryptography.InitForInstallation(
                    CfgConstants.IdFileFullPath,
                    beltatraCfg.Common.EncryptionKeyBaseHash
                );

                beltatraCfg.Common.EncryptionKeyBaseHash =  AesCryptography.EncryptionKeyBaseHashCode;

                beltatraCfg.Save();

                // A newly generated key means values stored under an earlier key must be entered
                // again.
                if (isNewKeyGenerated)
                {
                    MessageBox.Show(Resource.ReEnterConfigCredentials);
                }

                // When EncryptData reports a change, the migrated configuration is saved and the
                // user is told.
                if (CryptoHelper.EncryptData(beltatraCfg.PropertyWrapperCollection))
                {
                    beltatraCfg.SaveAfterMigration();
                    ObvezaLog.Print(LogMsgTypes.Info, ACTION, Resource.CredentialsEncrypted);
                    MsgBox.Show(Resource.CredentialsEncrypted);
                }

                // The configuration becomes Installed, with this machine's name, only when the
                // user list ends up non-empty. If it stays empty, setup still continues to
                // operator.cfg.
                if (ConfigureWindowsUsers(GuiFillUsers))
                {
                    beltatraCfg.Common.Stage = ConfigStage.Installed;
                    beltatraCfg.Common.InstallMachineName = Environment.MachineName;
                    beltatraCfg.Save();

                    MsgBox.Show(Resource.beltatraCoreLogConfiguringCompletedSuccessfully, Resource.beltatraCoreActionConfiguring, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ObvezaLog.Print(LogMsgTypes.Info, ACTION, Resource.beltatraCoreLogConfiguringCompletedSuccessfully);
                }

                if (!InitOperatorCfg())
                {
                    return;
                }

                ObvezaLog.Print(LogMsgTypes.Info, ACTION, Resource.beltatraCoreFinished);

                installFile.DeleteNeedInstallFile();
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, true);
            }
            finally
            {
                // BeltatraStg.Done is called with no step handler because no progress window is
                // open during setup.
                BeltatraStg.Done(null);
            }
        }

        /// <summary>
        /// Инициализация конфигурационного файла
        /// </summary>
        private static bool InitCfg(out bool isBeltatraConfigExist)
        {
            isBeltatraConfigExist = Directories.IsFileExists(Directories.Common.Cfg, "beltatra.cfg");
            // An existing beltatra.cfg is loaded as it is, and its stage and version are not
            // changed.
            if (isBeltatraConfigExist)
            {
                beltatraCfg.Init();
                ShowAndLogInfoMessage(Resource.beltatraCoreLogConfigurationDefined, "beltatra.cfg");
                return true;
            }

            // With no beltatra.cfg present, Init(out) builds a default configuration, marked Default
            // and stamped with the running version. A null or empty error reason is not shown.
            if (beltatraCfg.Init(out string errorReason))
            {
                ShowAndLogInfoMessage(Resource.beltatraCoreLogConfigurationLoaded, "beltatra.cfg");
                beltatraCfg.Common.Stage = ConfigStage.Default;
                beltatraCfg.Common.Version = Application.ProductVersion;

                return true;
            }

            if (!string.IsNullOrEmpty(errorReason))
            {
                ShowAndLogErrorMessage(errorReason, "beltatra.cfg");
            }

            return false;
        }
        
        /// <summary>
        /// Инициализация конфигурационного файла участника
        /// </summary>
        private static bool InitOperatorCfg()
        {
            bool isOperatorConfigExist = Directories.IsFileExists(
                Path.Combine(Directories.Common.Cfg, "Operator"),
                "operator.cfg"
            );

            // An existing operator.cfg is loaded and then has UseHistoricalData applied. Otherwise
            // a new file is created, and a failure is shown, logged, and returns false.
            if (isOperatorConfigExist)
            {
                OperatorConfigMapper.Instance.Init();
                OperatorConfigMapper.UseHistoricalData();
                ShowAndLogInfoMessage(Resource.beltatraCoreLogConfigurationDefined, "operator.cfg");
                return true;
            }

            try
            {
                OperatorConfigMapper.CreateFile();
                return true;
            }
            catch (Exception ex)
            {
                MsgBox.Show(
                    string.Format(Resource.beltatraCoreLogConfReadError, "operator.cfg", ex.Message),
                    Resource.beltatraCoreActionConfiguring,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                ObvezaLog.Print(LogMsgTypes.Error, ACTION, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Formats the configuration read error with the file name and reason, then both shows it
        /// and logs it as an error.
        /// </summary>
        private static void ShowAndLogErrorMessage(string errorReason, string configName)
        {
            var msg = string.Format(Resource.beltatraCoreLogConfReadError, configName, errorReason);
            
            MsgBox.Show(
                msg,
                Resource.beltatraCoreActionConfiguring,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
                
            ObvezaLog.Print(LogMsgTypes.Error, ACTION, msg);
        }

        /// <summary>
        /// Formats the template with the file name, logs it as info, then shows it with the
        /// configuring caption.
        /// </summary>
        private static void ShowAndLogInfoMessage(string messageTemplate, string configName)
        {
            var msg = string.Format(messageTemplate, configName);

            ObvezaLog.Print(LogMsgTypes.Info, ACTION, msg);
            MsgBox.Show(msg, ACTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Обновляет опцию выбранного языка в файле конфигурации
        /// </summary>
        /// <param name="cultureInfo">Объект для работы с культурным контекстом</param>
        private static void UpdateStartupLanguageOption(CultureInfo cultureInfo)
        {
            // Any culture name starting with "ru" saves "ru". Everything else, including "en",
            // saves "en".
            beltatraCfg.Language = cultureInfo.Name.StartsWith("ru") ? "ru" : "en";
            StartupConfigMapper.Instance.Save();
        }

        /// <summary>
        /// Prepares the user list for setup. It moves old usr*.dat preference files into
        /// usr\Preferences without replacing files already there, imports historical users if the
        /// list is empty, and asks the dialog only if it is still empty. Returns whether any users
        /// exist.
        /// </summary>
        private static bool ConfigureWindowsUsers(Func<IReadOnlyList<UserInfo>> fillUsers)
        {
            UsrStorage userStorage = new UsrStorage(Directories.Common.Stg, BeltatraUsr.UserName);
            ObvezaLog.PrintArgs(LogMsgTypes.Info, ACTION, Resource.beltatraCoreLogReadUserListFromStorage, beltatraCfg.Storages.StorageType.ToString());
            userStorage.Init();

            string preferencesFolder = Path.Combine(Directories.Common.Stg, "usr", "Preferences");
            Directory.CreateDirectory(preferencesFolder);
            foreach (string oldFile in Directory.GetFiles(Path.Combine(Directories.Common.Stg, "usr"), "usr*.dat"))
            {
                string newFile = Path.Combine(preferencesFolder, Path.GetFileName(oldFile));
                // A file already present in Preferences wins, and the old copy stays in usr.
                if (!File.Exists(newFile)) File.Move(oldFile, newFile);
            }

            MigrateUsers(userStorage);
            if (userStorage.Count == 0)
            {
                IReadOnlyList<UserInfo> guiFillUsers = fillUsers();
                if (guiFillUsers.Count != 0)
                {
                    ObvezaLog.PrintArgs(
                        LogMsgTypes.Info,
                        ACTION,
                        Resource.beltatraCoreLogSaveUserListIntoStorage,
                        beltatraCfg.Storages.StorageType.ToString());
                    foreach (UserInfo userInfo in guiFillUsers) userStorage.Add(userInfo);
                }
            }

            return userStorage.Count != 0;
        }

        /// <summary>
        /// Runs only for an empty list. A historical list that fails its integrity check stops
        /// setup with an error instead of importing partial users.
        /// </summary>
        private static void MigrateUsers(UsrStorage userStorage)
        {
            if (userStorage.Count != 0) return;

            HistoricalUsrStorage historicalUserStorage = new HistoricalUsrStorage(Directories.Common.Stg);
            historicalUserStorage.Init();

            if (historicalUserStorage.Count != 0)
            {
                if (!historicalUserStorage.CheckIntegrity()) throw new ObvezaException(Resource.badUserList);

                IEnumerable<UserInfo> historicalUserList = historicalUserStorage.Enumerate();
                userStorage.Import(historicalUserList);
            }
        }

        /// <summary>
        /// Opens the storage and user dialog seeded from the configuration, with cancel disabled.
        /// On OK the storage settings are copied back. The dialog's users are returned only if the
        /// storage type changed or the dialog reports a change; otherwise the result is
        /// UserInfo.NoUsers.
        /// </summary>
        private static IReadOnlyList<UserInfo> GuiFillUsers()
        {
            InstallDialog dlg = new InstallDialog {
                StgType = beltatraCfg.Storages.StorageType,
                DelayLoad = beltatraCfg.Storages.DelayLoad,
                Server = beltatraCfg.Storages.Server,
                Base = beltatraCfg.Storages.Database,
                AuthType = beltatraCfg.Storages.Authentication,
                    CanselEnabled = false
            };

            ObvezaLog.Print(LogMsgTypes.Info, ACTION, Resource.beltatraCoreLogLaunchInstallDialog);

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                ObvezaLog.Print(LogMsgTypes.Info, ACTION, Resource.beltatraCoreLogFinishInstallDialog);

                bool stgTypeChanged = beltatraCfg.Storages.StorageType != dlg.StgType;
                beltatraCfg.Storages.StorageType = dlg.StgType;
                beltatraCfg.Storages.DelayLoad = dlg.DelayLoad;
                beltatraCfg.Storages.Server = dlg.Server;
                beltatraCfg.Storages.Database = dlg.Base;
                beltatraCfg.Storages.Authentication = dlg.AuthType;

                if (stgTypeChanged || dlg.Modified)
                {
                    return dlg.Users;
                }
            }
            else
            {
                // If the dialog is not confirmed, the configuration keeps its values and no users
                // are returned.
                ObvezaLog.Print(LogMsgTypes.Warning, ACTION, Resource.beltatraCoreLogInstallationAbandoned);
            }

            return UserInfo.NoUsers;
        }
    }
}
