/*
 * Proxy modes: NoProxy 0, AutoDetect 1, ManualWithPassword 2, ManualWithoutPassword 3.
 */
namespace GalviRio {
    enum ProxySettingsType {
        NoProxy = 0, AutoDetect, ManualWithPassword, ManualWithoutPassword
    }
}
