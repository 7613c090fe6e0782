/*
 * Models one node of a tree for data binding. Each node keeps a fixed parent link and an
 * observable list of child nodes, and may stand for a group or a machine. Structural and display
 * properties raise PropertyChanged through a helper that reads the property name from a lambda.
 * The payload, status, icon, name and colour setters only store the value, so a bound view sees
 * later changes to those only when it re-reads them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ObriTo
{
    public class TreeItemViewModel : INotifyPropertyChanged
    {
        ObservableCollection<TreeItemViewModel> children;
        /// <summary>
        /// Set once by the public constructor and never changed afterwards; a null value marks a
        /// root node.
        /// </summary>
        readonly TreeItemViewModel parent;

        object groupData;
        object machineData;
        bool isExpanded;
        bool isSelected;
        bool isEnabled = true;
        bool isVisible = true;
        private bool _isGroup;
        private int _machineStatus;
        string displayName;
        string machineIcon;
        string machineName20;
        string hDColour;
        public TreeItemViewModel(TreeItemViewModel parent)
        {
            this.parent = parent;
            children = new ObservableCollection<TreeItemViewModel>();
        }
        /// <summary>
        /// Leaves children and parent null, so a node built this way has no Children collection
        /// until one is assigned; only code inside this class can call it.
        /// </summary>
        private TreeItemViewModel()
        {
        }
        public ObservableCollection<TreeItemViewModel> Children
        {
            get
            {
                return this.children;
            }
            set
            {
                this.children = value;
                // Notifying here makes a bound tree switch to the new collection; changes inside
                // the collection arrive through its own events.
                this.OnPropertyChanged(() => this.Children);
            }
        }

        /// <summary>
        /// Typed as object so either payload can hang off the node; callers cast it back, and
        /// setting it raises no notification.
        /// </summary>
        public object GroupData
        {
            get { return this.groupData; }
            set
            {
                this.groupData = value;
            }
        }

        public object MachineData
        {
            get { return this.machineData; }
            set
            {
                this.machineData = value;
            }
        }
        public bool IsGroup
        {
            get { return this._isGroup; }
            set
            {
                this._isGroup = value;

                this.OnPropertyChanged(() => this.IsGroup);
            }
        }
        public int MachineStatus
        {
            get { return this._machineStatus; }
            set
            {
                this._machineStatus = value;
            }
        }
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                this.isExpanded = value;
                this.OnPropertyChanged(() => this.IsExpanded);
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged(() => this.IsSelected);
            }
        }
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                this.isEnabled = value;
                this.OnPropertyChanged(() => this.IsEnabled);
            }
        }
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                // IsVisible is the only setter here that skips notification when the value is
                // unchanged; the other notifying setters raise the event on every assignment.
                if (value != this.isVisible)
                {
                    this.isVisible = value;
                    this.OnPropertyChanged(() => this.IsVisible);
                }
            }
        }
        public TreeItemViewModel Parent
        {
            get
            {
                return parent;
            }
        }

        public override string ToString()
        {
            // A DisplayName of "Office" gives "{Node Office}"; a null name gives "{Node }" because
            // concatenation treats null as empty.
            return "{Node " + DisplayName + "}";
        }

        /// <summary>
        /// Virtual so a subclass can supply its own name; an override that bypasses this setter
        /// also bypasses its notification.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;

                this.OnPropertyChanged(() => this.DisplayName);
            }
        }
        public string MachineIcon
        {
            get
            {
                return machineIcon;
            }
            set
            {
                machineIcon = value;
            }
        }
        public string MachineName20
        {
            get
            {
                return machineName20;
            }
            set
            {
                machineName20 = value;
            }
        }

        public string HDColour
        {
            get
            {
                return hDColour;
            }
            set
            {
                hDColour = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Call it as OnPropertyChanged(() =&gt; this.IsExpanded). The lambda body is a member
        /// access whose Member.Name supplies the property name, so renaming a property keeps the
        /// notification correct. A body that is not a plain member access leaves memberExpression
        /// null and throws once any handler is attached.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
            // The handler is copied to a local so an unsubscribe on another thread between the
            // null check and the call cannot leave it null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
        }

    }
}
