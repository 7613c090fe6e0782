using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    // Interop declaration of the "Network List Manager 1.0" type library (COM references cannot
    // be built here): the members the code calls.
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetworkListManager
    {
        // The first four methods hold their places in the interface; the code does not call them.
        [DispId(1)]
        System.IntPtr GetNetworks(int Flags);
        [DispId(2)]
        System.IntPtr GetNetwork(System.Guid gdNetworkId);
        [DispId(3)]
        System.IntPtr GetNetworkConnections();
        [DispId(4)]
        System.IntPtr GetNetworkConnection(System.Guid gdNetworkConnectionId);
        [DispId(5)]
        bool IsConnectedToInternet { [return: MarshalAs(UnmanagedType.VariantBool)] get; }
    }

    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [CoClass(typeof(NetworkListManagerClass))]
    public interface NetworkListManager : INetworkListManager
    {
    }

    [ComImport]
    [Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class NetworkListManagerClass
    {
    }
}
