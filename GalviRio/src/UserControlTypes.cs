/*
 * Names UI panels and states, from ComputerLoading at 0 to Manage_Computers at 22.
 */
namespace GalviRio {
    public enum UserControlTypes {
        /// <summary>
        /// Only this member has an explicit value; inserting one elsewhere renumbers every member
        /// after it.
        /// </summary>
        ComputerLoading = 0,
        UserLogin,
        SingleSignON,
        ConnectAttendedUser,
        ConfigureAlwaysON,
        SendErrorReport,
        TwoStepVerification,
        TwoStepVerificationViaGoogle,
        NoUserControl,
        Preference,
        ShowTreeView,
        NoComputersAddedYet,
        NoComputersAddedYetConfigure,
        NoComputers,
        NoComputersFilter,
        NoSearchResults,
        Comments,
        EnableAndNotNow,
        EchoNodeControl,
        LicenseNotUpdated,
        UpgradePlan,
        LoginPanel,
        Manage_Computers
    }

}
