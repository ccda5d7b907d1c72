namespace _beltatraSetup.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources_en {

        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_en() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("_beltatraSetup.Properties.Resources.en", typeof(Resources_en).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string adminGroup {
            get {
                return ResourceManager.GetString("adminGroup", resourceCulture);
            }
        }

        internal static string adminNeeded {
            get {
                return ResourceManager.GetString("adminNeeded", resourceCulture);
            }
        }

        internal static string melnemexGroup {
            get {
                return ResourceManager.GetString("melnemexGroup", resourceCulture);
            }
        }

        internal static string groupAlreadyExists {
            get {
                return ResourceManager.GetString("groupAlreadyExists", resourceCulture);
            }
        }

        internal static string groupCreated {
            get {
                return ResourceManager.GetString("groupCreated", resourceCulture);
            }
        }

        internal static string operGroup {
            get {
                return ResourceManager.GetString("operGroup", resourceCulture);
            }
        }

        internal static string beltatraBadDirectoryName {
            get {
                return ResourceManager.GetString("beltatraBadDirectoryName", resourceCulture);
            }
        }

        internal static string beltatraBadExecutableFileName {
            get {
                return ResourceManager.GetString("beltatraBadExecutableFileName", resourceCulture);
            }
        }

        internal static string beltatraBadInstallDirectoryName {
            get {
                return ResourceManager.GetString("beltatraBadInstallDirectoryName", resourceCulture);
            }
        }

        internal static string beltatraCreatingDirectories {
            get {
                return ResourceManager.GetString("beltatraCreatingDirectories", resourceCulture);
            }
        }

        internal static string beltatraCreatingGroups {
            get {
                return ResourceManager.GetString("beltatraCreatingGroups", resourceCulture);
            }
        }

        internal static string beltatraInitializing {
            get {
                return ResourceManager.GetString("beltatraInitializing", resourceCulture);
            }
        }

        internal static string beltatraSetRights {
            get {
                return ResourceManager.GetString("beltatraSetRights", resourceCulture);
            }
        }

        internal static string beltatraSetupAWSBRFMSAdmin {
            get {
                return ResourceManager.GetString("beltatraSetupAWSBRFMSAdmin", resourceCulture);
            }
        }

        internal static string beltatraSetupAWSBRFMSAIB {
            get {
                return ResourceManager.GetString("beltatraSetupAWSBRFMSAIB", resourceCulture);
            }
        }

        internal static string beltatraSetupAWSBRFMSOper {
            get {
                return ResourceManager.GetString("beltatraSetupAWSBRFMSOper", resourceCulture);
            }
        }

        internal static string beltatraSetupBtnCancelClose {
            get {
                return ResourceManager.GetString("beltatraSetupBtnCancelClose", resourceCulture);
            }
        }

        internal static string beltatraSetupBtnCancelEscape {
            get {
                return ResourceManager.GetString("beltatraSetupBtnCancelEscape", resourceCulture);
            }
        }

        internal static string beltatraSetupChooseTargetDir {
            get {
                return ResourceManager.GetString("beltatraSetupChooseTargetDir", resourceCulture);
            }
        }

        internal static string beltatraSetupCompareVersionsArgumentException {
            get {
                return ResourceManager.GetString("beltatraSetupCompareVersionsArgumentException", resourceCulture);
            }
        }

        internal static string beltatraSetupCreatingFolders {
            get {
                return ResourceManager.GetString("beltatraSetupCreatingFolders", resourceCulture);
            }
        }

        internal static string beltatraSetupCreatingGroupsInOS {
            get {
                return ResourceManager.GetString("beltatraSetupCreatingGroupsInOS", resourceCulture);
            }
        }

        internal static string beltatraSetupDeletingFailsException {
            get {
                return ResourceManager.GetString("beltatraSetupDeletingFailsException", resourceCulture);
            }
        }

        internal static string beltatraSetupDeletingPrevVersion {
            get {
                return ResourceManager.GetString("beltatraSetupDeletingPrevVersion", resourceCulture);
            }
        }

        internal static string beltatraSetupDemandVersion {
            get {
                return ResourceManager.GetString("beltatraSetupDemandVersion", resourceCulture);
            }
        }

        internal static string beltatraSetupDemandVersionAppendix {
            get {
                return ResourceManager.GetString("beltatraSetupDemandVersionAppendix", resourceCulture);
            }
        }

        internal static string beltatraSetupDenied {
            get {
                return ResourceManager.GetString("beltatraSetupDenied", resourceCulture);
            }
        }

        internal static string beltatraSetupDistrFileNotFoundError {
            get {
                return ResourceManager.GetString("beltatraSetupDistrFileNotFoundError", resourceCulture);
            }
        }

        internal static string beltatraSetupFolderRightsError {
            get {
                return ResourceManager.GetString("beltatraSetupFolderRightsError", resourceCulture);
            }
        }

        internal static string beltatraSetupFolderRightsStatus {
            get {
                return ResourceManager.GetString("beltatraSetupFolderRightsStatus", resourceCulture);
            }
        }

        internal static string beltatraSetupGranted {
            get {
                return ResourceManager.GetString("beltatraSetupGranted", resourceCulture);
            }
        }

        internal static string beltatraSetupGrantingRights {
            get {
                return ResourceManager.GetString("beltatraSetupGrantingRights", resourceCulture);
            }
        }

        internal static string beltatraSetupGroupAlreadyExistsReport {
            get {
                return ResourceManager.GetString("beltatraSetupGroupAlreadyExistsReport", resourceCulture);
            }
        }

        internal static string beltatraSetupGroupCreatedReport {
            get {
                return ResourceManager.GetString("beltatraSetupGroupCreatedReport", resourceCulture);
            }
        }

        internal static string beltatraSetupInitialInstallation {
            get {
                return ResourceManager.GetString("beltatraSetupInitialInstallation", resourceCulture);
            }
        }

        internal static string beltatraSetupInstallingFailsException {
            get {
                return ResourceManager.GetString("beltatraSetupInstallingFailsException", resourceCulture);
            }
        }

        internal static string beltatraSetupInstallNewVersion {
            get {
                return ResourceManager.GetString("beltatraSetupInstallNewVersion", resourceCulture);
            }
        }

        internal static string beltatraSetupLabelTextInstallClient {
            get {
                return ResourceManager.GetString("beltatraSetupLabelTextInstallClient", resourceCulture);
            }
        }

        internal static string beltatraSetupLogInstallingFinished {
            get {
                return ResourceManager.GetString("beltatraSetupLogInstallingFinished", resourceCulture);
            }
        }

        internal static string beltatraSetupLogTimeIsOver {
            get {
                return ResourceManager.GetString("beltatraSetupLogTimeIsOver", resourceCulture);
            }
        }

        internal static string beltatraSetupMsiEnumComponentsError {
            get {
                return ResourceManager.GetString("beltatraSetupMsiEnumComponentsError", resourceCulture);
            }
        }

        internal static string beltatraSetupNewVersion {
            get {
                return ResourceManager.GetString("beltatraSetupNewVersion", resourceCulture);
            }
        }

        internal static string beltatraSetupOldVerInstFolder {
            get {
                return ResourceManager.GetString("beltatraSetupOldVerInstFolder", resourceCulture);
            }
        }

        internal static string beltatraSetupOldVersion {
            get {
                return ResourceManager.GetString("beltatraSetupOldVersion", resourceCulture);
            }
        }

        internal static string beltatraSetupPerformedByAdminOS {
            get {
                return ResourceManager.GetString("beltatraSetupPerformedByAdminOS", resourceCulture);
            }
        }

        internal static string beltatraSetupPleaseWaitStatus {
            get {
                return ResourceManager.GetString("beltatraSetupPleaseWaitStatus", resourceCulture);
            }
        }

        internal static string beltatraSetupPreviousVersion {
            get {
                return ResourceManager.GetString("beltatraSetupPreviousVersion", resourceCulture);
            }
        }

        internal static string beltatraSetupPrevVersionDir {
            get {
                return ResourceManager.GetString("beltatraSetupPrevVersionDir", resourceCulture);
            }
        }

        internal static string beltatraSetupResetRights {
            get {
                return ResourceManager.GetString("beltatraSetupResetRights", resourceCulture);
            }
        }

        internal static string beltatraSetupSetRights {
            get {
                return ResourceManager.GetString("beltatraSetupSetRights", resourceCulture);
            }
        }

        internal static string beltatraSetupSQLQueryExecuted {
            get {
                return ResourceManager.GetString("beltatraSetupSQLQueryExecuted", resourceCulture);
            }
        }

        internal static string beltatraSetupTextBoxTargetDir {
            get {
                return ResourceManager.GetString("beltatraSetupTextBoxTargetDir", resourceCulture);
            }
        }

        internal static string beltatraSetupUserAlreadyExistsReport {
            get {
                return ResourceManager.GetString("beltatraSetupUserAlreadyExistsReport", resourceCulture);
            }
        }

        internal static string beltatraSetupUserCreatedReport {
            get {
                return ResourceManager.GetString("beltatraSetupUserCreatedReport", resourceCulture);
            }
        }
    }
}
