/*
 * Product kinds, each given an explicit value from RemotePC 0 to OmniPC_Home 5.
 */
namespace GalviRio {
    public enum ProductTypeEnum { RemotePC = 0, RemoteDesktop = 1, Host = 2, Codec = 3, Business = 4, OmniPC_Home = 5 }
}
