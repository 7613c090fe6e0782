namespace GalviRio {
    /// <summary>
    /// Explicit values keep the stored or sent product type stable if members are reordered.
    /// </summary>
    public enum ProductTypeEnum { RemotePC = 0, RemoteDesktop = 1 }
}
