/*
 * Win32 impersonation levels, in native order from SecurityAnonymous 0 to SecurityDelegation 3.
 */
namespace GalviRio {
    internal enum SECURITY_IMPERSONATION_LEVEL {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }
}
