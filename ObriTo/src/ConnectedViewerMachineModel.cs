/*
 * Backs a data-bound view of one connected viewer machine: it holds the machine name, its MAC ID
 * and a tooltip, and raises PropertyChanged whenever any of them is set. Setting
 * ConnectedMachineName also shortens the stored name for display and sets or clears
 * ToolTipViewerMachine, so a bound view shows a compact name with the full text on hover.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Shell;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ObriTo
{
    public class ConnectedViewerMachineModel : INotifyPropertyChanged
    {
        private string _connectedMachineName;
        private string _connectedMachineMACID;

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call cannot make the invocation hit null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public string ConnectedMachineName
        {
            get { return _connectedMachineName; }
            // Stores the shortened form, so once a name is cut the getter returns only the cut
            // text and the full name survives in ToolTipViewerMachine. Example: a 30-character
            // name with few capitals becomes its first 25 characters plus "...", and the tooltip
            // holds all 30; a 10-character name is kept whole and the tooltip is cleared.
            set
            {
                _connectedMachineName = value;
                bool largeName = false;
                string longName = _connectedMachineName;
                // More than 25 capital letters marks the name as wide, so it is cut at 20
                // characters instead of 25.
                if (_connectedMachineName.Count(c => Char.IsUpper(c)) is int upperCount && upperCount > 25)
                {
                    largeName = true;
                }

                string MinimisedName = string.Empty;
                MinimisedName = _connectedMachineName;
                if (_connectedMachineName.Length >= 25)
                {
                    if(largeName)
                    {
                        MinimisedName = _connectedMachineName.Substring(0, 20) + "...";
                    }
                    else
                    {
                        MinimisedName = _connectedMachineName.Substring(0, 25) + "...";
                    }

                    ToolTipViewerMachine = longName;
                }
                else if(largeName)
                {
                    MinimisedName = _connectedMachineName.Substring(0, 20) + "...";
                    ToolTipViewerMachine = longName;
                }
                else
                {
                    ToolTipViewerMachine = string.Empty;
                }
                _connectedMachineName = MinimisedName;
                OnPropertyChanged("ToolTipViewerMachine");
                OnPropertyChanged("ConnectedMachineName");
            }
        }

        public string ConnectedMachineMACID
        {
            get { return _connectedMachineMACID; }
            set { _connectedMachineMACID = value;
                OnPropertyChanged("ConnectedMachineMACID");
            }
        }

        private string _toolTipViewerMachine = "";

        public string ToolTipViewerMachine
        {
            get { return _toolTipViewerMachine; }
            set { _toolTipViewerMachine =value;
                OnPropertyChanged("ToolTipViewerMachine");
            }
        }
    }
}
