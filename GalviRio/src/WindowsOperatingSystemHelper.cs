using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ObriTo
{
    /// <summary>
    /// The type of Operating System (of the SKU).
    /// https://docs.microsoft.com/en-us/windows/win32/api/winnt/ns-winnt-osversioninfoexa
    /// https://docs.microsoft.com/en-us/windows/win32/api/winnt/ns-winnt-osversioninfoexw
    /// http://pinvoke.net/default.aspx/kernel32.groupproductinfo
    /// </summary>
    public static class WindowsOperatingSystemHelper
    {
        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/win32/api/sysinfoapi/nf-sysinfoapi-getproductinfo
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        public static extern bool GetProductInfo(
            int dwOSMajorVersion,
            int dwOSMinorVersion,
            int dwSpMajorVersion,
            int dwSpMinorVersion,
            out int pdwReturnedProductType);

        /// <summary>
        /// Attempts to fetch information about the type of Operating System (of the SKU).
        /// </summary>
        /// <param name="version">OS version</param>
        /// <param name="sku">When this method returns, contains type of Operating System (of the SKU).</param>
        /// <returns>Returns true if succeed.</returns>
        public static bool TryGetOperatingSystem(this Version version, out OperatingSystemSKU sku)
        {
            // https://docs.microsoft.com/en-us/windows/win32/api/sysinfoapi/nf-sysinfoapi-getproductinfo
            int data = 0;
            // Starts as UNDEFINED so that a failed native call leaves this value and the method
            // returns false.
            sku = OperatingSystemSKU.UNDEFINED;
            // Only the major and minor version are passed; both service pack numbers are given as
            // 0.
            if (GetProductInfo(version.Major, version.Minor, 0, 0, out data))
            {
                // A cast to an enum does not validate the number. A product type with no named
                // member still gets stored, and its ToString() is the plain number rather than a
                // name.
                sku = (OperatingSystemSKU)data;
            }
            // True for any nonzero product type, named or not. False when the call fails, and also
            // when it succeeds but reports 0.
            return sku != OperatingSystemSKU.UNDEFINED;
        }

        /// <summary>
        /// The type of Operating System (of the SKU).
        /// https://docs.microsoft.com/en-us/windows/win32/api/sysinfoapi/ns-sysinfoapi-osversioninfoexa
        /// </summary>
        public enum OperatingSystemSKU
        {
            /// <summary>
            /// An unknown product
            /// </summary>
            UNDEFINED = 0x00000000,

            /// <summary>
            /// (not supported) Ultimate Edition*
            /// </summary>
            ULTIMATE = 0x00000001,

            /// <summary>
            /// (not supported) Home Basic Edition*
            /// </summary>
            HOME_BASIC = 0x00000002,

            /// <summary>
            /// (not supported) Home Premium Edition*
            /// </summary>
            HOME_PREMIUM = 0x00000003,

            /// <summary>
            /// (not supported) Enterprise Edition*
            /// </summary>
            ENTERPRISE = 0x00000004,

            /// <summary>
            /// (not supported) Home Basic Edition*
            /// </summary>
            HOME_BASIC_N = 0x00000005,

            /// <summary>
            /// (not supported) Business Edition*
            /// </summary>
            BUSINESS = 0x00000006,

            /// <summary>
            /// (not supported) Server Standard Edition*
            /// </summary>
            STANDARD_SERVER = 0x00000007,

            /// <summary>
            /// (not supported) Server Datacenter Edition*
            /// </summary>
            DATACENTER_SERVER = 0x00000008,

            /// <summary>
            /// (not supported) Windows Small Business Server*
            /// </summary>
            SMALLBUSINESS_SERVER = 0x00000009,

            /// <summary>
            /// (not supported) Server Enterprise Edition*
            /// </summary>
            ENTERPRISE_SERVER = 0x0000000A,

            /// <summary>
            /// (not supported) Starter Edition*
            /// </summary>
            STARTER = 0x0000000B,

            /// <summary>
            /// (not supported) Server Datacenter Edition (core installation)*
            /// </summary>
            DATACENTER_SERVER_CORE = 0x0000000C,

            /// <summary>
            /// (not supported) Server Standard Edition (core installation)*
            /// </summary>
            STANDARD_SERVER_CORE = 0x0000000D,

            /// <summary>
            /// (not supported) Server Enterprise Edition (core installation)*
            /// </summary>
            ENTERPRISE_SERVER_CORE = 0x0000000E,

            /// <summary>
            /// (not supported) Server Enterprise Edition for Itanium-based Systems*
            /// </summary>
            ENTERPRISE_SERVER_IA64 = 0x0000000F,

            /// <summary>
            /// (not supported) Business Edition*
            /// </summary>
            BUSINESS_N = 0x00000010,

            /// <summary>
            /// (not supported) Web Server Edition
            /// </summary>
            WEB_SERVER = 0x00000011,

            /// <summary>
            /// (not supported) Cluster Server Edition*
            /// </summary>
            CLUSTER_SERVER = 0x00000012,

            /// <summary>
            /// (not supported) Home Server Edition*
            /// </summary>
            HOME_SERVER = 0x00000013,

            /// <summary>
            /// (not supported) Storage Express Server Edition*
            /// </summary>
            STORAGE_EXPRESS_SERVER = 0x00000014,

            /// <summary>
            /// (not supported) Storage Standard Server Edition*
            /// </summary>
            STORAGE_STANDARD_SERVER = 0x00000015,

            /// <summary>
            /// (not supported) Storage Workgroup Server Edition*
            /// </summary>
            STORAGE_WORKGROUP_SERVER = 0x00000016,

            /// <summary>
            /// (not supported) Storage Enterprise Server Edition*
            /// </summary>
            STORAGE_ENTERPRISE_SERVER = 0x00000017,

            /// <summary>
            /// (not supported) Server 2008 for Windows Essential Server Solutions*
            /// </summary>
            SERVER_FOR_SMALLBUSINESS = 0x00000018,

            /// <summary>
            /// (not supported) Small Business Server Premium Edition*
            /// </summary>
            SMALLBUSINESS_SERVER_PREMIUM = 0x00000019,

            /// <summary>
            /// (not supported) Home Premium N*
            /// </summary>
            HOME_PREMIUM_N = 0x0000001A,

            /// <summary>
            /// (not supported) Enterprise N*
            /// </summary>
            ENTERPRISE_N = 0x0000001B,

            /// <summary>
            /// (not supported) Ultimate N*
            /// </summary>
            ULTIMATE_N = 0x0000001C,

            /// <summary>
            /// (not supported) Web Server (core installation)*
            /// </summary>
            WEB_SERVER_CORE = 0x0000001D,

            /// <summary>
            /// (not supported) Windows Essential Business Server Management Server*
            /// </summary>
            MEDIUMBUSINESS_SERVER_MANAGEMENT = 0x0000001E,

            /// <summary>
            /// (not supported) Windows Essential Business Server Security Server*
            /// </summary>
            MEDIUMBUSINESS_SERVER_SECURITY = 0x0000001F,

            /// <summary>
            /// (not supported) Windows Essential Business Server Messaging Server*
            /// </summary>
            MEDIUMBUSINESS_SERVER_MESSAGING = 0x00000020,

            /// <summary>
            /// (not supported) Server Foundation
            /// </summary>
            SERVER_FOUNDATION = 0x00000021,

            /// <summary>
            /// (not supported) Home Premium Server
            /// </summary>
            HOME_PREMIUM_SERVER = 0x00000022,

            /// <summary>
            /// (not supported) Windows Server 2008 without Hyper-V for Windows Essential Server Solutions
            /// </summary>
            SERVER_FOR_SMALLBUSINESS_V = 0x00000023,

            /// <summary>
            /// (not supported) Server Standard without Hyper-V
            /// </summary>
            STANDARD_SERVER_V = 0x00000024,

            /// <summary>
            /// (not supported) Server Datacenter without Hyper-V (full installation)
            /// </summary>
            DATACENTER_SERVER_V = 0x00000025,

            /// <summary>
            /// (not supported) Server Enterprise without Hyper-V (full installation)
            /// </summary>
            ENTERPRISE_SERVER_V = 0x00000026,

            /// <summary>
            /// (not supported) Server Datacenter without Hyper-V (core installation)
            /// </summary>
            DATACENTER_SERVER_CORE_V = 0x00000027,

            /// <summary>
            /// (not supported) Server Standard without Hyper-V (core installation)
            /// </summary>
            STANDARD_SERVER_CORE_V = 0x00000028,

            /// <summary>
            /// (not supported) Server Enterprise without Hyper-V (core installation)
            /// </summary>
            ENTERPRISE_SERVER_CORE_V = 0x00000029,

            /// <summary>
            /// (not supported) Microsoft Hyper-V Server
            /// </summary>
            HYPERV = 0x0000002A,

            /// <summary>
            /// (not supported) Storage Server Express Edition (core installation)
            /// </summary>
            STORAGE_EXPRESS_SERVER_CORE = 0x0000002B,

            /// <summary>
            /// (not supported) Storage Server Standard Edition (core installation)
            /// </summary>
            STORAGE_STANDARD_SERVER_CORE = 0x0000002C,

            /// <summary>
            /// (not supported) Storage Server Workgroup Edition (core installation)
            /// </summary>
            STORAGE_WORKGROUP_SERVER_CORE = 0x0000002D,

            /// <summary>
            /// (not supported) Storage Server Enterprise Edition (core installation)
            /// </summary>
            STORAGE_ENTERPRISE_SERVER_CORE = 0x0000002E,

            /// <summary>
            /// (not supported) Starter N
            /// </summary>
            STARTER_N = 0x0000002F,

            /// <summary>
            /// (not supported) Professional
            /// </summary>
            PROFESSIONAL = 0x00000030,

            /// <summary>
            /// (not supported) Professional N
            /// </summary>
            PROFESSIONAL_N = 0x00000031,

            /// <summary>
            /// (not supported) Windows Essential Server Solution Management
            /// </summary>
            SB_SOLUTION_SERVER = 0x00000032,

            /// <summary>
            /// (not supported) Windows Essential Server Solution Additional
            /// </summary>
            SERVER_FOR_SB_SOLUTIONS = 0x00000033,

            /// <summary>
            /// (not supported) Windows Essential Server Solution Management SVC
            /// </summary>
            STANDARD_SERVER_SOLUTIONS = 0x00000034,

            /// <summary>
            /// (not supported) Windows Essential Server Solution Additional SVC
            /// </summary>
            STANDARD_SERVER_SOLUTIONS_CORE = 0x00000035,

            /// <summary>
            /// (not supported)
            /// </summary>
            SB_SOLUTION_SERVER_EM = 0x00000036,

            /// <summary>
            /// (not supported) Server For SB Solutions EM
            /// </summary>
            SERVER_FOR_SB_SOLUTIONS_EM = 0x00000037,

            /// <summary>
            /// (not supported)
            /// </summary>
            SOLUTION_EMBEDDEDSERVER = 0x00000038,

            /// <summary>
            /// (not supported)
            /// </summary>
            SOLUTION_EMBEDDEDSERVER_CORE = 0x00000039,

            /// <summary>
            /// (not supported) Professional Embedded
            /// </summary>
            PROFESSIONAL_EMBEDDED = 0x0000003A,

            /// <summary>
            /// (not supported) Essential Server Solution Management
            /// </summary>
            ESSENTIALBUSINESS_SERVER_MGMT = 0x0000003B,

            /// <summary>
            /// (not supported) Essential Server Solution Additional
            /// </summary>
            ESSENTIALBUSINESS_SERVER_ADDL = 0x0000003C,

            /// <summary>
            /// (not supported) Essential Server Solution Management SVC
            /// </summary>
            ESSENTIALBUSINESS_SERVER_MGMTSVC = 0x0000003D,

            /// <summary>
            /// (not supported) Essential Server Solution Additional SVC
            /// </summary>
            ESSENTIALBUSINESS_SERVER_ADDLSVC = 0x0000003E,

            /// <summary>
            /// (not supported) Small Business Server Premium (core installation)
            /// </summary>
            SMALLBUSINESS_SERVER_PREMIUM_CORE = 0x0000003F,

            /// <summary>
            /// (not supported) Server Hyper Core V
            /// </summary>
            CLUSTER_SERVER_V = 0x00000040,

            /// <summary>
            /// (not supported) Embedded
            /// </summary>
            EMBEDDED = 0x00000041,

            /// <summary>
            /// (not supported) Starter E
            /// </summary>
            STARTER_E = 0x00000042,

            /// <summary>
            /// (not supported) Home Basic E
            /// </summary>
            HOME_BASIC_E = 0x00000043,

            /// <summary>
            /// (not supported) Home Premium E
            /// </summary>
            HOME_PREMIUM_E = 0x00000044,

            /// <summary>
            /// (not supported) Professional E
            /// </summary>
            PROFESSIONAL_E = 0x00000045,

            /// <summary>
            /// (not supported) Enterprise E
            /// </summary>
            ENTERPRISE_E = 0x00000046,

            /// <summary>
            /// (not supported) Ultimate E
            /// </summary>
            ULTIMATE_E = 0x00000047,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISE_EVALUATION = 0x00000048,

            /// <summary>
            /// (not supported) MultiPoint Server Standard (full installation)
            /// </summary>
            MULTIPOINT_STANDARD_SERVER = 0x0000004C,

            /// <summary>
            /// (not supported) MultiPoint Server Premium (full installation)
            /// </summary>
            MULTIPOINT_PREMIUM_SERVER = 0x0000004D,

            /// <summary>
            /// (not supported)
            /// </summary>
            STANDARD_EVALUATION_SERVER = 0x0000004F,

            /// <summary>
            /// (not supported)
            /// </summary>
            DATACENTER_EVALUATION_SERVER = 0x00000050,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISE_N_EVALUATION = 0x00000054,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_AUTOMOTIVE = 0x00000055,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_INDUSTRY_A = 0x00000056,

            /// <summary>
            /// (not supported)
            /// </summary>
            THINPC = 0x00000057,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_A = 0x00000058,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_INDUSTRY = 0x00000059,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_E = 0x0000005A,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_INDUSTRY_E = 0x0000005B,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_INDUSTRY_A_E = 0x0000005C,

            /// <summary>
            /// (not supported)
            /// </summary>
            STORAGE_WORKGROUP_EVALUATION_SERVE = 0x0000005F,

            /// <summary>
            /// (not supported)
            /// </summary>
            STORAGE_STANDARD_EVALUATION_SERVER = 0x00000060,

            /// <summary>
            /// (not supported)
            /// </summary>
            CORE_ARM = 0x00000061,

            /// <summary>
            /// (not supported)
            /// </summary>
            CORE_N = 0x00000062,

            /// <summary>
            /// (not supported)
            /// </summary>
            CORE_COUNTRYSPECIFIC = 0x00000063,

            /// <summary>
            /// (not supported)
            /// </summary>
            CORE_SINGLELANGUAGE = 0x00000064,

            /// <summary>
            /// (not supported)
            /// </summary>
            CORE = 0x00000065,

            /// <summary>
            /// (not supported)
            /// </summary>
            PROFESSIONAL_WMC = 0x00000067,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_INDUSTRY_EVAL = 0x00000069,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_INDUSTRY_E_EVAL = 0x0000006A,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_EVAL = 0x0000006B,

            /// <summary>
            /// (not supported)
            /// </summary>
            EMBEDDED_E_EVAL = 0x0000006C,

            /// <summary>
            /// (not supported)
            /// </summary>
            NANO_SERVER = 0x0000006D,

            /// <summary>
            /// (not supported)
            /// </summary>
            CLOUD_STORAGE_SERVER = 0x0000006E,

            /// <summary>
            /// (not supported)
            /// </summary>
            CORE_CONNECTED = 0x0000006F,

            /// <summary>
            /// (not supported)
            /// </summary>
            PROFESSIONAL_STUDENT = 0x00000070,

            /// <summary>
            /// (not supported)
            /// </summary>
            CORE_CONNECTED_N = 0x00000071,

            /// <summary>
            /// (not supported)
            /// </summary>
            PROFESSIONAL_STUDENT_N = 0x00000072,

            /// <summary>
            /// (not supported)
            /// </summary>
            CORE_CONNECTED_SINGLELANGUAGE = 0x00000073,

            /// <summary>
            /// (not supported)
            /// </summary>
            CORE_CONNECTED_COUNTRYSPECIFIC = 0x00000074,

            /// <summary>
            /// (not supported)
            /// </summary>
            CONNECTED_CAR = 0x00000075,

            /// <summary>
            /// (not supported)
            /// </summary>
            INDUSTRY_HANDHELD = 0x00000076,

            /// <summary>
            /// (not supported)
            /// </summary>
            PPI_PRO = 0x00000077,

            /// <summary>
            /// (not supported)
            /// </summary>
            ARM64_SERVER = 0x00000078,

            /// <summary>
            /// (not supported)
            /// </summary>
            EDUCATION = 0x00000079,

            /// <summary>
            /// (not supported)
            /// </summary>
            EDUCATION_N = 0x0000007A,

            /// <summary>
            /// (not supported)
            /// </summary>
            IOTUAP = 0x0000007B,

            /// <summary>
            /// (not supported)
            /// </summary>
            CLOUD_HOST_INFRASTRUCTURE_SERVER = 0x0000007C,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISE_S = 0x0000007D,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISE_S_N = 0x0000007E,

            /// <summary>
            /// (not supported)
            /// </summary>
            PROFESSIONAL_S = 0x0000007F,

            /// <summary>
            /// (not supported)
            /// </summary>
            PROFESSIONAL_S_N = 0x00000080,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISE_S_EVALUATION = 0x00000081,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISE_S_N_EVALUATION = 0x00000082,

            /// <summary>
            /// (not supported)
            /// </summary>
            HOLOGRAPHIC = 0x00000087,

            /// <summary>
            /// (not supported)
            /// </summary>
            PRO_SINGLE_LANGUAGE = 0x0000008A,

            /// <summary>
            /// (not supported)
            /// </summary>
            PRO_CHINA = 0x0000008B,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISE_SUBSCRIPTION = 0x0000008C,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISE_SUBSCRIPTION_N = 0x0000008D,

            /// <summary>
            /// (not supported)
            /// </summary>
            DATACENTER_NANO_SERVER = 0x0000008F,

            /// <summary>
            /// (not supported)
            /// </summary>
            STANDARD_NANO_SERVER = 0x00000090,

            /// <summary>
            /// (not supported)
            /// </summary>
            DATACENTER_A_SERVER_CORE = 0x00000091,

            /// <summary>
            /// (not supported)
            /// </summary>
            STANDARD_A_SERVER_CORE = 0x00000092,

            /// <summary>
            /// (not supported)
            /// </summary>
            DATACENTER_WS_SERVER_CORE = 0x00000093,

            /// <summary>
            /// (not supported)
            /// </summary>
            STANDARD_WS_SERVER_CORE = 0x00000094,

            /// <summary>
            /// (not supported)
            /// </summary>
            UTILITY_VM = 0x00000095,

            /// <summary>
            /// (not supported)
            /// </summary>
            DATACENTER_EVALUATION_SERVER_CORE = 0x0000009F,

            /// <summary>
            /// (not supported)
            /// </summary>
            STANDARD_EVALUATION_SERVER_CORE = 0x000000A0,

            /// <summary>
            /// (not supported)
            /// </summary>
            PRO_WORKSTATION = 0x000000A1,

            /// <summary>
            /// (not supported)
            /// </summary>
            PRO_WORKSTATION_N = 0x000000A2,

            /// <summary>
            /// (not supported)
            /// </summary>
            PRO_FOR_EDUCATION = 0x000000A4,

            /// <summary>
            /// (not supported)
            /// </summary>
            PRO_FOR_EDUCATION_N = 0x000000A5,

            /// <summary>
            /// (not supported)
            /// </summary>
            AZURE_SERVER_CORE = 0x000000A8,

            /// <summary>
            /// (not supported)
            /// </summary>
            AZURE_NANO_SERVER = 0x000000A9,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISEG = 0x000000AB,

            /// <summary>
            /// (not supported)
            /// </summary>
            ENTERPRISEGN = 0x000000AC,

            /// <summary>
            /// (not supported)
            /// </summary>
            SERVERRDSH = 0x000000AF,

            /// <summary>
            /// (not supported)
            /// </summary>
            CLOUD = 0x000000B2,

            /// <summary>
            /// (not supported)
            /// </summary>
            CLOUDN = 0x000000B3,

            /// <summary>
            /// (not supported)
            /// </summary>
            HUBOS = 0x000000B4,

            /// <summary>
            /// (not supported)
            /// </summary>
            ONECOREUPDATEOS = 0x000000B6,

            /// <summary>
            /// (not supported)
            /// </summary>
            CLOUDE = 0x000000B7,

            /// <summary>
            /// (not supported)
            /// </summary>
            ANDROMEDA = 0x000000B8,

            /// <summary>
            /// (not supported)
            /// </summary>
            IOTOS = 0x000000B9,

            /// <summary>
            /// (not supported)
            /// </summary>
            CLOUDEN = 0x000000BA
        }

        /// <summary>
        /// Tells whether the local Windows edition is a server edition. The test is done on the
        /// text of the enum member's name, so STANDARD_SERVER_CORE, SERVERRDSH and CLUSTER_SERVER_V
        /// count as servers, while PROFESSIONAL and HYPERV do not. Renaming a member of
        /// OperatingSystemSKU changes this result. A product type with no named member prints as
        /// digits, so it never matches. Returns false when the lookup fails or throws.
        /// </summary>
        public static bool IsWindowsServer()
        {
            // Stays false on every path that does not reach the match below, including the
            // exception path.
            bool yesItIs = false;

            // The native call can throw, for example EntryPointNotFoundException where kernel32
            // has no GetProductInfo. Any exception is logged and the method reports false.
            try
            {
                // The initial value is overwritten by the out parameter; it exists only to satisfy
                // definite assignment.
                WindowsOperatingSystemHelper.OperatingSystemSKU sku = WindowsOperatingSystemHelper.OperatingSystemSKU.UNDEFINED;

                // Uses the version the runtime reports for the running system.
                // TryGetOperatingSystem passes only its major and minor parts to GetProductInfo.
                if (Environment.OSVersion.Version.TryGetOperatingSystem(out sku))
                {
                    // https://docs.microsoft.com/en-us/windows/win32/sysinfo/getting-version-information?redirectedfrom=MSDN
                    // https://docs.microsoft.com/en-us/windows/win32/api/winnt/ns-winnt-osversioninfoexa#remarks

                    RPCSuiteLog.WriteLogFile("@@@@@@%%%%% System Type[" + sku + "]");

                    // Server SKUs are recognised by the name of their enum value.
                    if ((sku.ToString().Contains("SERVER")) || (sku == OperatingSystemSKU.CLUSTER_SERVER) || (sku.ToString().Contains("DATA_CENTER")))
                    {
                        // A matching name in the enum, such as DATACENTER_SERVER or
                        // STORAGE_WORKGROUP_SERVER_CORE, marks the machine as a server.
                        yesItIs = true;
                    }
                    else
                    {
                        // Named non-server editions, such as PROFESSIONAL, EDUCATION or CORE, end
                        // up here.
                        yesItIs = false;
                    }
                }
                else
                {
                    // The product type could not be read, or it was 0.
                    yesItIs = false;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its full text and the method falls through,
                // returning false.
                RPCSuiteLog.WriteLogFile("E @ IsWindowsServer -1 [" + ex.ToString() + "]");
            }

            // Never throws; callers always get a bool.
            return yesItIs;
        }
    }
}
