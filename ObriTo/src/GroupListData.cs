/*
 * Holds the bindable state of a group node in a tree view, along with plain classes that JSON
 * responses are read into. GroupListData inherits selection, expansion and change notification
 * from TreeViewItemBase, so each setter that calls NotifyPropertyChanged lets a WPF binding
 * refresh. AuthResult keeps a raw message string and, on request, parses it with
 * JavaScriptSerializer into either a GroupListDataModel or a list of GroupNameID. It skips the
 * parse when the message is the literal "2FA Enabled".
 */
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;

namespace ObriTo
{
    /// <summary>
    /// A group node: its own display state, plus a Children collection of GroupListDataModel
    /// entries shown beneath it.
    /// </summary>
    public class GroupListData : TreeViewItemBase
    {
        public string group_name { get; set; }
        /// <summary>
        /// The constructor creates this collection empty, so it is non-null until replaced. Adding
        /// or removing items raises collection events, but assigning a new collection raises no
        /// PropertyChanged, so a bound view keeps showing the old one.
        /// </summary>
        public ObservableCollection<GroupListDataModel> Children { get; set; }

        /// <summary>
        /// Starts collapsed, like the three context-menu flags below, so these elements stay hidden
        /// until code sets them to Visible.
        /// </summary>
        System.Windows.Visibility editButtonVisibility = Visibility.Collapsed;
        double _groupFontSize = 13;
        string _hostListCount = string.Empty;
        /// <summary>
        /// Holds -1 until a value is assigned through Groupinfonumber.
        /// </summary>
        private int _groupinfonumber = -1;
        private Visibility _showRenameGroupContextMenu = Visibility.Collapsed;
        private Visibility _showDeleteGroupContextMenu = Visibility.Collapsed;
        private Visibility _showCreateGroupContextMenu = Visibility.Collapsed;

        public GroupListData()
        {
            this.Children = new ObservableCollection<GroupListDataModel>();
        }

        public Visibility EditButtonVisibility
        {
            get { return editButtonVisibility; }
            set
            {
                // Raises the event only when the value actually changes; the other setters in this
                // class notify on every assignment, even of the same value.
                if (value != editButtonVisibility)
                {
                    editButtonVisibility = value;
                    NotifyPropertyChanged("EditButtonVisibility");
                }
            }
        }
        public double GroupFontSize
        {
            get
            {
                return _groupFontSize;
            }
            set
            {
                _groupFontSize = value;
                NotifyPropertyChanged("GroupFontSize");
            }
        }
        public string HostListCount
        {
            get
            {
                return _hostListCount;
            }
            set
            {
                _hostListCount = value;
                NotifyPropertyChanged("HostListCount");
            }
        }

        public int Groupinfonumber
        {
            get { return _groupinfonumber; }
            set
            {
                _groupinfonumber = value;
                NotifyPropertyChanged("Groupinfonumber");
            }
        }

        public Visibility ShowRenameGroupContextMenu
        {
            get
            {
                return _showRenameGroupContextMenu;
            }
            set
            {
                _showRenameGroupContextMenu = value;
                NotifyPropertyChanged("ShowRenameGroupContextMenu");
            }
        }
        public Visibility ShowDeleteGroupContextMenu
        {
            get
            {
                return _showDeleteGroupContextMenu;
            }
            set
            {
                _showDeleteGroupContextMenu = value;
                NotifyPropertyChanged("ShowDeleteGroupContextMenu");
            }
        }
        public Visibility ShowCreateGroupContextMenu
        {
            get
            {
                return _showCreateGroupContextMenu;
            }
            set
            {
                _showCreateGroupContextMenu = value;
                NotifyPropertyChanged("ShowCreateGroupContextMenu");
            }
        }
    }

    /// <summary>
    /// Base for tree nodes that carries selection, expansion and edit-button state and raises
    /// PropertyChanged for them and for subclass properties.
    /// </summary>
    public class TreeViewItemBase : INotifyPropertyChanged
    {
        bool isSelected;
        bool isExpanded;
        private Visibility _showEditButton = Visibility.Collapsed;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Guarded like EditButtonVisibility, so re-selecting an already selected item
                // raises nothing; IsExpanded below notifies on every set.
                if (value != isSelected)
                {
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; NotifyPropertyChanged("IsExpanded"); }
        }

        public Visibility ShowEditButton
        {
            get
            {
                return _showEditButton;
            }
            set
            {
                _showEditButton = value;
                NotifyPropertyChanged("ShowEditButton");
            }
        }

        //Hook into the ViewModel to tell the view to update data for the bounded controls
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Subclasses call this from their setters. propName must equal the property's name
        /// exactly, because bindings match on that string, so renaming a property means changing
        /// the literal too. With no subscribers the event is null and nothing is raised.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// Shape of one entry in the JSON array that generateGroupMessage parses; JavaScriptSerializer
    /// fills these properties by matching JSON keys to their names.
    /// </summary>
    public class GroupNameID
    {
        public string team_id { get; set; }
        public string team_name { get; set; }
        public string team_computer { get; set; }
        public string team_user { get; set; }
        public int index { get; set; }
        public string team_oldComputer { get; set; }
    }

    /// <summary>
    /// Plain property bag with no logic; its property names are the keys a serializer matches when
    /// filling it.
    /// </summary>
    public class Message
    {
        public string access_token { get; set; }
        public string plan_type { get; set; }
        public string ecomFlag { get; set; }
        public string hosts_allowed { get; set; }
        public string creation_date { get; set; }
        public string userType { get; set; }
        public string trust_token { get; set; }
        public int error { get; set; }
        public string proxy_topic { get; set; }
        public string broker_server { get; set; }
    }

    /// <summary>
    /// Wraps a server reply of status, code and message, where message carries either nested JSON
    /// text or the literal "2FA Enabled"; the two generate methods parse it on demand.
    /// </summary>
    public class AuthResult
    {
        /// <summary>
        /// Resets jsonGroupMessage to an empty list, then replaces it with the parsed array unless
        /// the message is the 2FA marker. The same list is both stored and returned, so a 2FA reply
        /// yields an empty list rather than null.
        /// </summary>
        public System.Collections.Generic.List<GroupNameID> generateGroupMessage()
        {
            this.jsonGroupMessage = new System.Collections.Generic.List<GroupNameID>();

            System.Web.Script.Serialization.JavaScriptSerializer json_serializerGroup = new System.Web.Script.Serialization.JavaScriptSerializer();

            // Plain string inequality, so the match is exact and case-sensitive; "2fa enabled"
            // would be handed to the parser.
            if (message != "2FA Enabled")
            {
                jsonGroupMessage = json_serializerGroup.Deserialize<System.Collections.Generic.List<GroupNameID>>(message);
            }

            return jsonGroupMessage;
        }
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
        public GroupListDataModel jsonMessage { get; set; }
        public System.Collections.Generic.List<GroupNameID> jsonGroupMessage { get; set; }
        /// <summary>
        /// Follows the same flow as generateGroupMessage but for a single object, and returns
        /// nothing. Callers read jsonMessage afterwards, which holds a fresh empty
        /// GroupListDataModel when the message is the 2FA marker.
        /// </summary>
        public void generateMessage()
        {
            this.jsonMessage = new GroupListDataModel();

            System.Web.Script.Serialization.JavaScriptSerializer json_serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            if (message != "2FA Enabled")
            {
                jsonMessage = json_serializer.Deserialize<GroupListDataModel>(message);
            }
        }
    }

    /// <summary>
    /// Property bag whose names mirror JSON keys: a requesting user, a type string and the list of
    /// host entries.
    /// </summary>
    public class JsonObject
    {
        public string requested_user { get; set; }
        public System.Collections.Generic.IList<GroupListDataModel> host_details { get; set; }
        public string type { get; set; }
    }

}
