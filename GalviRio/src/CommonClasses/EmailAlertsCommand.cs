/*
 * Computer change events for email alerts, from AddComputer at 1 to MoveComputer at 5; no member
 * is 0, so a default value matches none of them.
 */
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio.CommonClasses {
    public enum EmailAlertsCommand {
        AddComputer = 1,
        RemoveComputer,
        RenameComputer,
        DisabledComputer,
        MoveComputer
    }
}
