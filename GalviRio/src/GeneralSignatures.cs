/*
 * Managed shapes of Windows token elevation and integrity-label data, plus TLS version numbers.
 */
namespace GalviRio {
    internal struct TOKEN_ELEVATION {
        public int TokenIsElevated;
    }

    internal enum TOKEN_ELEVATION_TYPE {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }

    internal struct TOKEN_MANDATORY_LABEL {
        public SID_AND_ATTRIBUTES Label;
    }

    /// <summary>
    /// 0xC0, 0x300 and 0xC00 are 192, 768 and 3072, the same numbers as the .NET SslProtocols
    /// values.
    /// </summary>
    internal enum SslProtocolsHack {
        Tls = (0xc0 | 0x00),
        Tls11 = 0x300,
        Tls12 = 0xc00
    }
}
