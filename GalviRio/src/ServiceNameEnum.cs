/*
 * Names two services: RPC is 0 and Performance, implicitly, is 1.
 */
namespace GalviRio {
    public enum ServiceNameEnum {
        RPC = 0, Performance
    }
}
