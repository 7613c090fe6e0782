/*
 * Holds per-product lookup tables that turn an abstract kind of item (exe, icon, header, folder or
 * file, ini key, service, error-report field) into the concrete string for the current product
 * type. The tables are held by one lazily created shared instance. Each getter builds its tuple
 * key from ProductInfo.ProductType at call time, so the same call gives different strings after
 * the product type changes. A key missing from a table gives an empty string, except the
 * setup-type property, which gives "Unknown". The tables are public mutable fields, so a change
 * made through the instance is seen by every caller.
 */
using System;
using System.Collections.Generic;

namespace GalviRio
{
    /// <summary>
    /// Keys are Tuple instances, which compare by value, so a freshly created Tuple.Create(a, b)
    /// finds the entry stored with the same pair. Each initializer adds its entries one by one, so
    /// a repeated key would throw while the instance is being built.
    /// </summary>
    public class SetupProductTypeMapping
    {
        #region Singleton
        private static object _lockSetupProductTypeMappingObject = new object();
        private static SetupProductTypeMapping instance = null;

        /// <summary>
        /// Lazy singleton using double-checked locking. The first test skips the lock once the
        /// instance exists. The second test, inside the lock, stops two threads that both saw null
        /// from each building their own copy.
        /// </summary>
        public static SetupProductTypeMapping GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockSetupProductTypeMappingObject)
                    {
                        if (instance == null)
                        {
                            instance = new SetupProductTypeMapping();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Exe names for each product type. Both product types cover the same eleven ExeNameEnum
        /// values, so a lookup misses only for an enum value not listed here or for a third product
        /// type.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>
        {         
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CodecEngine), "RPCCodecEngine" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CoreViewer), "RPCCoreViewer" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.FileTransfer), "ObbeZa" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CommandLine), "RPCCmdViewer" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.DesktopShortcut), "RemotePCShortcut" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CodecChat), "RPCChat" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Printer), "RemotePCPrinter" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.FullUI), "RemotePCUI" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.ViewerUI), "RemotePCViewerUI" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.RegularHostUI), "RemotePCHostUI" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.ViewerHostKeyPopup), "RPCViewerHostKeyPopup" },


            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecEngine), "RemoteDesktopCodecEngine" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CoreViewer), "RemoteDesktopClient" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.FileTransfer), "RDFTViewer" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CommandLine), "RDCmdViewer" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.DesktopShortcut), "RemoteDesktopShortcut" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecChat), "RDChat" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Printer), "RemoteDesktopPrinter" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.FullUI), "RemoteDesktopUI" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ViewerUI), "RemoteDesktopViewerUI" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.RegularHostUI), "RemoteDesktopHostUI" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ViewerHostKeyPopup), "RDViewerHostKeyPopup" }
        };

        /// <summary>
        /// An empty string is stored here for one product's Tray icon. GetIconName returns the same
        /// empty string when a key is missing, so callers cannot tell the two cases apart.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, IconNameEnum>, string> IconNameMapping = new Dictionary<Tuple<ProductTypeEnum, IconNameEnum>, string>
        {
            { Tuple.Create(ProductTypeEnum.RemotePC, IconNameEnum.Tray), "" },
            { Tuple.Create(ProductTypeEnum.RemotePC, IconNameEnum.TrayAbout), "about_rpc_icon" },

            { Tuple.Create(ProductTypeEnum.RemoteDesktop, IconNameEnum.Tray), "rd" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, IconNameEnum.TrayAbout), "about_rd_icon" }
        };

        /// <summary>
        /// Only HeaderNameEnum.Performance is mapped. Any other header kind comes back as an empty
        /// string from GetHeaderName.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, HeaderNameEnum>, string> HeaderNameMapping = new Dictionary<Tuple<ProductTypeEnum, HeaderNameEnum>, string>
        {
            { Tuple.Create(ProductTypeEnum.RemotePC, HeaderNameEnum.Performance), " - RemotePC™" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, HeaderNameEnum.Performance), " - RemoteDesktop™" },
        };

        /// <summary>
        /// Some values are the same across keys: PerformanceFolder and PerformanceRpcAppFolder give
        /// the same strings for both product types. Changing one entry does not change the others.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, FolderFileNameEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, FolderFileNameEnum>, string>
        {
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceErrorReportZipFile), "remotepc-performance-viewer-log.zip" },
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PrinterFolder), "RemotePCPrinter" },
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceFolder), "RemotePCPerformance" },
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceRpcAppFolder), "RpcApp" },           
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceDisplayFolder), "RemotePC Performance" },
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceDNDLogFolder), "RemotePC Performance" },

            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceErrorReportZipFile), "remotedesktop-performance-viewer-log.zip" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PrinterFolder), "RemoteDesktopPrinter" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceFolder), "RemotePCPerformance" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceRpcAppFolder), "RpcApp" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDisplayFolder), "Performance" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDNDLogFolder), "RemoteDesktop Performance Logs" },
        };

        /// <summary>
        /// Gives the name of the ini key to read for the version shown under the logo. The two
        /// product types use different key names.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, IniKeyEnum>, string> IniKeyEnumMapping = new Dictionary<Tuple<ProductTypeEnum, IniKeyEnum>, string>
        {
            { Tuple.Create(ProductTypeEnum.RemotePC, IniKeyEnum.VersionNumberBelowLogo), "ProductVersion" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, IniKeyEnum.VersionNumberBelowLogo), "ProductDisplayVersion" },
        };

        public Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string> ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>
        {
            { Tuple.Create(ProductTypeEnum.RemotePC, ServiceNameEnum.RPC), "RPCService" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ServiceNameEnum.Performance), "RPCPerformanceService" },

            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.RPC), "RemoteDesktopService" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.Performance), "RemoteDesktopPerformanceService" }
        };

        /// <summary>
        /// The key order here is (setup type, product type), the reverse of every other table.
        /// ErrorReportSetupType builds its key in that same order.
        /// </summary>
        public Dictionary<Tuple<SetupTypeEnum, ProductTypeEnum>, string> ErrorReportSetupNameMapping = new Dictionary<Tuple<SetupTypeEnum, ProductTypeEnum>, string>
        {
            { Tuple.Create(SetupTypeEnum.FullSuite, ProductTypeEnum.RemotePC), "FullSuite" },
            { Tuple.Create(SetupTypeEnum.ViewerOnly, ProductTypeEnum.RemotePC), "Viewer" },
            { Tuple.Create(SetupTypeEnum.RegularHost, ProductTypeEnum.RemotePC), "RegularHost" },

            { Tuple.Create(SetupTypeEnum.FullSuite, ProductTypeEnum.RemoteDesktop), "RDFullSuite" },
            { Tuple.Create(SetupTypeEnum.ViewerOnly, ProductTypeEnum.RemoteDesktop), "RDViewer" },
            { Tuple.Create(SetupTypeEnum.RegularHost, ProductTypeEnum.RemoteDesktop), "RDRegularHost" }
        };

        /// <summary>
        /// Labels and contact values written into error reports for each product type, looked up
        /// through GetErrorReportFiledsName.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ErrorReportFiledsEnum>, string> ErrorReportFiledsMapping = new Dictionary<Tuple<ProductTypeEnum, ErrorReportFiledsEnum>, string>
        {
            { Tuple.Create(ProductTypeEnum.RemotePC, ErrorReportFiledsEnum.Header), "RemotePCWin" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ErrorReportFiledsEnum.ReleaseDate), "RemotePC Release Date" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ErrorReportFiledsEnum.PrinterVersion), "RemotePC Printer Version" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ErrorReportFiledsEnum.ServiceStatus), "RPC Service Status" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ErrorReportFiledsEnum.SupportEmailID), "support@product-one.example" },

            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.Header), "RemoteDesktopWin" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.ReleaseDate), "RemoteDesktop Release Date" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.PrinterVersion), "RemoteDesktop Printer Version" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.ServiceStatus), "RemoteDesktop Service Status" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.SupportEmailID), "support@product-two.example" }
        };

        /// <summary>
        /// Looks up the exe name for the current product type. For example, ExeNameEnum.Printer
        /// under ProductTypeEnum.RemoteDesktop gives "RemoteDesktopPrinter".
        /// </summary>
        public string GetExeName(ExeNameEnum exeNameType)
        {
            string exeName;
            // TryGetValue sets exeName to null on a miss, so the explicit return below makes a
            // miss come back as "" rather than null.
            if (!ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, exeNameType), out exeName))
            {
                return "";
            }

            return exeName;
        }

        /// <summary>
        /// Same lookup pattern as GetExeName, applied to the icon table. A miss gives "".
        /// </summary>
        public string GetIconName(IconNameEnum iconNameType)
        {
            string iconName;
            if (!IconNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, iconNameType), out iconName))
            {
                return "";
            }

            return iconName;
        }

        /// <summary>
        /// Reads from APIURLS.APIUrlMapping rather than from a table in this class. The key is
        /// built in the same (product type, kind) shape.
        /// </summary>
        public string GetWebUrl(WebUrlEnum urlType)
        {
            string strUrl = string.Empty;
            // On a miss TryGetValue overwrites strUrl with null, so the string.Empty it started
            // with is lost. The early return of "" is what keeps the result from being null.
            if (!APIURLS.APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, urlType), out strUrl))
            {
                return "";
            }

            return strUrl;
        }

        /// <summary>
        /// Gives a query-string fragment that starts with '&amp;', meant to be appended after
        /// existing parameters. Only ProductTypeEnum.RemoteDesktop yields "rdp"; every other
        /// product type value yields "rpc".
        /// </summary>
        public string AppendProductCode()
        {
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                return "&productCode=rdp";
            }
            else
            {
                return "&productCode=rpc";
            }
        }

        /// <summary>
        /// Same choice as AppendProductCode but without the leading '&amp;', for use as the first
        /// query parameter.
        /// </summary>
        public string AppendProductCodeWithoutAmpersand()
        {
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                return "productCode=rdp";
            }
            else
            {
                return "productCode=rpc";
            }
        }

        /// <summary>
        /// Header suffix for the current product type. Any header kind other than Performance gives
        /// "".
        /// </summary>
        public string GetHeaderName(HeaderNameEnum headerNameType)
        {
            string headerName;
            if (!HeaderNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, headerNameType), out headerName))
            {
                return "";
            }

            return headerName;
        }

        /// <summary>
        /// Folder or file name for the current product type. A miss gives "", so a path built from
        /// the result loses that segment without any error.
        /// </summary>
        public string GetFolderFileName(FolderFileNameEnum folderfileNameType)
        {
            string folderfileName;
            if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, folderfileNameType), out folderfileName))
            {
                return "";
            }

            return folderfileName;
        }

        /// <summary>
        /// Name of the ini key for the current product type, or "" if the kind is not mapped.
        /// </summary>
        public string GetIniKeyName(IniKeyEnum iniKeyType)
        {
            string iniKeyName;
            if (!IniKeyEnumMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, iniKeyType), out iniKeyName))
            {
                return "";
            }

            return iniKeyName;
        }

        /// <summary>
        /// Service name for the current product type, or "" if the service kind is not mapped.
        /// </summary>
        public string GetServiceName(ServiceNameEnum serviceNameType)
        {
            string serviceName;
            if (!ServiceNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, serviceNameType), out serviceName))
            {
                return "";
            }

            return serviceName;
        }

        /// <summary>
        /// Computed on every read from ProductInfo.SetupType and ProductInfo.ProductType, so it
        /// always reflects their current values.
        /// </summary>
        public string ErrorReportSetupType
        {
            get
            {
                string setupName;
                if (!ErrorReportSetupNameMapping.TryGetValue(Tuple.Create(ProductInfo.SetupType, ProductInfo.ProductType), out setupName))
                {
                    // A setup type or product type not in the table gives "Unknown" rather than
                    // "".
                    return "Unknown";
                }

                return setupName;
            }
        }

        /// <summary>
        /// Error-report label or value for the current product type, or "" for an unmapped field.
        /// </summary>
        public string GetErrorReportFiledsName(ErrorReportFiledsEnum errorReportFiledsEnumType)
        {
            string errorReportFiledName;
            if (!ErrorReportFiledsMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, errorReportFiledsEnumType), out errorReportFiledName))
            {
                return "";
            }

            return errorReportFiledName;
        }
    }
}
