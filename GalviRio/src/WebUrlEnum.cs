/*
 * Keys for the web pages and service calls the app reaches, numbered implicitly from Login at 0 to
 * CaptureAppErrors at 57.
 */
namespace GalviRio {
    public enum WebUrlEnum {
        Login = 0,
        GetSSOToken,
        SSOIDP,
        SSOLogin,
        ThirdPartyLogin,
        VerifyThirdPartyLogin,
        ThirdPartyLoginAbort,
        TwoFAVerification,
        TwoFAAHelpPage,
        WebLoginPage,
        SignUpPage,
        AccountUpgradePage,
        TrustedBanner,
        FreeUserTrail,
        BuyNow,
        UserType,
        Groups,
        ScheduleAccess,
        FreeTrialDays,
        AttendedPage,
        Attended,
        AttendedAccess,
        PublicIP,
        OldPublicIP,
        GetAllowedIps,
        ContactSupportPage,
        HelpSupportPage,
        ForgotPasswordPage,
        PersonalKeyHelpPage,
        /// <summary>
        /// UserControlTypes also has a SendErrorReport member, valued 5; the two enums' numbers do
        /// not correspond.
        /// </summary>
        SendErrorReport,
        ConfigureHost,
        DeactivateHostToken,
        UpdateHostInfo,
        RemoveHost,
        RemoveHostLastAccessInfo,
        ShareHost,
        UnShareHost,
        UnSharedUsers,
        MoveComputer,
        GetComments,
        PostComments,
        PostCommentsDescription,
        GetPolicyInfo,
        VideoChat,
        AddGroup,
        RenameGroup,
        DeleteGroup,
        /// <summary>
        /// These five run in the same order as EmailAlertsCommand, so AddComputerEmailAlerts is 47
        /// where AddComputer is 1.
        /// </summary>
        AddComputerEmailAlerts,
        RemoveComputerEmailAlerts,
        RenameComputerEmailAlerts,
        DisabledComputerEmailAlerts,
        MoveComputerEmailAlerts,
        UninstallComputerEmailAlerts,
        RestartComputerEmailAlerts,
        /// <summary>
        /// Three members share a line but still take the next numbers in order, 54, 55 and 56.
        /// </summary>
        BackupPage, ValidateBackupCloudId, RenameBackupHost,
        CaptureAppErrors
    }
}
