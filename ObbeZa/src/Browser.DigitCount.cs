/*
 * Counts the decimal digits of an integer for the Browser window by dividing it by growing powers
 * of ten.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : System.Windows.Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        private int GetNoOfDigits(int len)
        {
            int digitCount = 0;
            int Deno = 1;
            // Starting num at len means a zero input skips the loop and returns 0.
            int num = len;
            while (num != 0)
            {
                // Each pass divides the original value by the next power of ten; for 345 the
                // quotients are 345, 34, 3, 0.
                num = len;
                num /= Deno;
                digitCount++;
                Deno *= 10;
            }
            if (digitCount == 0)
            {
                return 0;
            }
            else
            {
                // The pass that produced zero was also counted, so 345 reaches 4 and returns 3.
                return digitCount - 1;
            }
        }
    }
}
