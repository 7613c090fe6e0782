//------------------------------------------------------------------------------
// Strongly typed access to strings.resx (the texts of the window and the message boxes).
//------------------------------------------------------------------------------

namespace ObbeZa.Properties {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class strings {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal strings() {
        }

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ObbeZa.Properties.strings", typeof(strings).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string Comments_NoNetworkConnection {
            get { return ResourceManager.GetString("Comments_NoNetworkConnection", resourceCulture); }
        }

        public static string Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission {
            get { return ResourceManager.GetString("Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission", resourceCulture); }
        }

        public static string Error_UnabletotransferfileTryagain {
            get { return ResourceManager.GetString("Error_UnabletotransferfileTryagain", resourceCulture); }
        }

        public static string Header_Computer {
            get { return ResourceManager.GetString("Header_Computer", resourceCulture); }
        }

        public static string Message_AbortedRemoteprintingpleasetryagain {
            get { return ResourceManager.GetString("Message_AbortedRemoteprintingpleasetryagain", resourceCulture); }
        }

        public static string Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission {
            get { return ResourceManager.GetString("Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission", resourceCulture); }
        }

        public static string Message_CouldnotRenametheRemoteFile {
            get { return ResourceManager.GetString("Message_CouldnotRenametheRemoteFile", resourceCulture); }
        }

        public static string Message_CouldnotrenametheRemotefolder {
            get { return ResourceManager.GetString("Message_CouldnotrenametheRemotefolder", resourceCulture); }
        }

        public static string Message_Failedtodeletethefile {
            get { return ResourceManager.GetString("Message_Failedtodeletethefile", resourceCulture); }
        }

        public static string Message_Filetransferstopped {
            get { return ResourceManager.GetString("Message_Filetransferstopped", resourceCulture); }
        }

        public static string Message_LowdiskspaceindestinationmachineFreeupspaceandtryagain {
            get { return ResourceManager.GetString("Message_LowdiskspaceindestinationmachineFreeupspaceandtryagain", resourceCulture); }
        }

        public static string Message_Renameoperationignored {
            get { return ResourceManager.GetString("Message_Renameoperationignored", resourceCulture); }
        }

        public static string Message_Selectfiles_folderstotransfer {
            get { return ResourceManager.GetString("Message_Selectfiles_folderstotransfer", resourceCulture); }
        }

        public static string Message_Selectvaliddestinationpath {
            get { return ResourceManager.GetString("Message_Selectvaliddestinationpath", resourceCulture); }
        }

        public static string Message_Selectvalidsourcepaths {
            get { return ResourceManager.GetString("Message_Selectvalidsourcepaths", resourceCulture); }
        }

        public static string Message_SpecifiedRemotePathdoesnotexist {
            get { return ResourceManager.GetString("Message_SpecifiedRemotePathdoesnotexist", resourceCulture); }
        }

        public static string Message_Thisdestinationalreadycontainsafilenamed {
            get { return ResourceManager.GetString("Message_Thisdestinationalreadycontainsafilenamed", resourceCulture); }
        }

        public static string Message_UnabletoprintdocumentTryagain {
            get { return ResourceManager.GetString("Message_UnabletoprintdocumentTryagain", resourceCulture); }
        }

        public static string Message_existsinRemoteComputerDoyouwanttooverwritetheexistingfile {
            get { return ResourceManager.GetString("Message_existsinRemoteComputerDoyouwanttooverwritetheexistingfile", resourceCulture); }
        }

        public static string Message_existsinRemoteComputerDoyouwanttoreplacetheexistingfile {
            get { return ResourceManager.GetString("Message_existsinRemoteComputerDoyouwanttoreplacetheexistingfile", resourceCulture); }
        }

        public static string Message_existsinthisComputerDoyouwanttooverridetheexistingfile {
            get { return ResourceManager.GetString("Message_existsinthisComputerDoyouwanttooverridetheexistingfile", resourceCulture); }
        }

        public static string Message_existsinthisComputerDoyouwanttoreplacetheexistingfile {
            get { return ResourceManager.GetString("Message_existsinthisComputerDoyouwanttoreplacetheexistingfile", resourceCulture); }
        }

        public static string Messagr_FiletransferisinprogressDoyouwanttoabortFileTransfer {
            get { return ResourceManager.GetString("Messagr_FiletransferisinprogressDoyouwanttoabortFileTransfer", resourceCulture); }
        }

        public static string Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders {
            get { return ResourceManager.GetString("Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders", resourceCulture); }
        }

        public static string ReconnectionMessage_Connectionfailed {
            get { return ResourceManager.GetString("ReconnectionMessage_Connectionfailed", resourceCulture); }
        }

        public static string ReconnectionMessage_ConnectionfailedRetrying {
            get { return ResourceManager.GetString("ReconnectionMessage_ConnectionfailedRetrying", resourceCulture); }
        }

        public static string String_NewFolder {
            get { return ResourceManager.GetString("String_NewFolder", resourceCulture); }
        }

        public static string String_No {
            get { return ResourceManager.GetString("String_No", resourceCulture); }
        }

        public static string String_OK {
            get { return ResourceManager.GetString("String_OK", resourceCulture); }
        }

        public static string String_RemotePCConfirmation {
            get { return ResourceManager.GetString("String_RemotePCConfirmation", resourceCulture); }
        }

        public static string String_Yes {
            get { return ResourceManager.GetString("String_Yes", resourceCulture); }
        }

        public static string Text_Acquiringfiledetails {
            get { return ResourceManager.GetString("Text_Acquiringfiledetails", resourceCulture); }
        }

        public static string Text_Connectionfailedtryagain {
            get { return ResourceManager.GetString("Text_Connectionfailedtryagain", resourceCulture); }
        }

        public static string Text_Couldnotdeletefolderfile {
            get { return ResourceManager.GetString("Text_Couldnotdeletefolderfile", resourceCulture); }
        }

        public static string Text_Couldnotdeletefoldersfiles {
            get { return ResourceManager.GetString("Text_Couldnotdeletefoldersfiles", resourceCulture); }
        }

        public static string Text_Files {
            get { return ResourceManager.GetString("Text_Files", resourceCulture); }
        }

        public static string Text_Filetransferaborted {
            get { return ResourceManager.GetString("Text_Filetransferaborted", resourceCulture); }
        }

        public static string Text_FiletransferabortedduetoLowdiskspaceindestination {
            get { return ResourceManager.GetString("Text_FiletransferabortedduetoLowdiskspaceindestination", resourceCulture); }
        }

        public static string Text_Filetransfercomplete {
            get { return ResourceManager.GetString("Text_Filetransfercomplete", resourceCulture); }
        }

        public static string Text_Filetransfersuccessfullycompleted {
            get { return ResourceManager.GetString("Text_Filetransfersuccessfullycompleted", resourceCulture); }
        }

        public static string Text_Foldercreatedsuccessfully {
            get { return ResourceManager.GetString("Text_Foldercreatedsuccessfully", resourceCulture); }
        }

        public static string Text_Foldercreationfailed {
            get { return ResourceManager.GetString("Text_Foldercreationfailed", resourceCulture); }
        }

        public static string Text_Folders {
            get { return ResourceManager.GetString("Text_Folders", resourceCulture); }
        }

        public static string Text_NoFilesorFolders {
            get { return ResourceManager.GetString("Text_NoFilesorFolders", resourceCulture); }
        }

        public static string Text_Oneormorefilesdidnottransfersucessfully {
            get { return ResourceManager.GetString("Text_Oneormorefilesdidnottransfersucessfully", resourceCulture); }
        }

        public static string Text_ProcessingRemotePrint {
            get { return ResourceManager.GetString("Text_ProcessingRemotePrint", resourceCulture); }
        }

        public static string Text_RemotePrintingFailedTryagain {
            get { return ResourceManager.GetString("Text_RemotePrintingFailedTryagain", resourceCulture); }
        }

        public static string Text_RetryingRemotePCprinting {
            get { return ResourceManager.GetString("Text_RetryingRemotePCprinting", resourceCulture); }
        }

        public static string Text_Skipped {
            get { return ResourceManager.GetString("Text_Skipped", resourceCulture); }
        }

        public static string Text_SkippedFiletransfer {
            get { return ResourceManager.GetString("Text_SkippedFiletransfer", resourceCulture); }
        }

        public static string Text_SkippedtheFiletransfer {
            get { return ResourceManager.GetString("Text_SkippedtheFiletransfer", resourceCulture); }
        }

        public static string Text_Startedthedocumentsprintingprocess {
            get { return ResourceManager.GetString("Text_Startedthedocumentsprintingprocess", resourceCulture); }
        }

        public static string Text_Successfullyrenamedthefilefolder {
            get { return ResourceManager.GetString("Text_Successfullyrenamedthefilefolder", resourceCulture); }
        }

        public static string Text_Thefolder {
            get { return ResourceManager.GetString("Text_Thefolder", resourceCulture); }
        }

        public static string Text_Transferringfile_s {
            get { return ResourceManager.GetString("Text_Transferringfile_s", resourceCulture); }
        }

        public static string Text_couldnotbecreatedAccessisdenied {
            get { return ResourceManager.GetString("Text_couldnotbecreatedAccessisdenied", resourceCulture); }
        }

        public static string Text_folderfiledeletedsucessfully {
            get { return ResourceManager.GetString("Text_folderfiledeletedsucessfully", resourceCulture); }
        }

        public static string Text_foldersfilesdeletedsucessfully {
            get { return ResourceManager.GetString("Text_foldersfilesdeletedsucessfully", resourceCulture); }
        }
    }
}
