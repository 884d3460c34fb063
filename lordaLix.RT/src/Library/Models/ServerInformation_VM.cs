/*
 * Describes a configured server and the offline components it offers. ServerInformation_VM keeps
 * URLs, flags and paths as properties that raise change events. It collects Offline_Info entries
 * through CreateInstance into Cmp_name_List, and MovetoAIList then moves them into AI_List, keyed
 * by lowercased component name. Each Offline_Info collects ComponentInfo children in the same way,
 * and two ComponentInfo objects compare equal by name regardless of case.
 */
using System.Collections.Generic;



namespace lordaLix.RT.Library.Models
{
    public class ServerInformation_VM : VMBase
    {
        /// <summary>
        /// -1 marks an id that has not been assigned yet; is_default and is_debug start at 0.
        /// </summary>
        private int _ID = -1;
        private int _DelID = -1;
        private string _color = "";
        private string _Name = "";
        private string _SecurityURL = "";
        private string _Version = "";
        private string _SSOType = "";
        private string _ServiceURL = "";
        private string _SenchaURL = "";
        private string _BaseURL = "";
        private string _Hashcode = "";
        private int _IsDebug;
        private int _is_default = 0;
        private bool _selected = false;

        /// <summary>
        /// Backing fields for is_checked and toggle_check_box.
        /// </summary>
        private bool hasChecked;
        private bool toggleCheckBox;

        private string _AppFolder = "";

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add to it at once.
        /// </summary>
        private List<string> _OfflinePath = new List<string>();
        private string _AppDBPath = "";

        public int id
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
                OnPropertyChanged("id");
            }
        }
        public int del_id
        {
            get
            {
                return _DelID;
            }
            set
            {
                _DelID = value;
                OnPropertyChanged("del_id");
            }
        }
        public string color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                OnPropertyChanged("color");
            }
        }
        public string name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                OnPropertyChanged("name");
            }
        }
        public string security_url
        {
            get
            {
                return _SecurityURL;
            }
            set
            {
                _SecurityURL = value;
                OnPropertyChanged("security_url");
            }
        }
        public string version
        {
            get
            {
                return _Version;
            }
            set
            {
                _Version = value;
                OnPropertyChanged("version");
            }
        }
        public string sso_type
        {
            get
            {
                return _SSOType;
            }
            set
            {
                _SSOType = value;
                OnPropertyChanged("sso_type");
            }
        }
        public string service_url
        {
            get
            {
                return _ServiceURL;
            }

            set
            {
                _ServiceURL = value;
                OnPropertyChanged("service_url");
            }
        }
        public string sencha_url
        {
            get
            {
                return _SenchaURL;
            }

            set
            {
                _SenchaURL = value;
                OnPropertyChanged("sencha_url");
            }
        }
        public string base_url
        {
            get
            {
                return _BaseURL;
            }

            set
            {
                _BaseURL = value;
                OnPropertyChanged("base_url");
            }
        }
        public int is_debug
        {
            get
            {
                return _IsDebug;
            }

            set
            {
                _IsDebug = value;
                OnPropertyChanged("is_debug");
            }
        }

        public int is_default
        {
            get
            {
                return _is_default;
            }
            set
            {
                _is_default = value;
                OnPropertyChanged("is_default");
            }
        }

        public string hashcode
        {
            get
            {
                return _Hashcode;
            }
            set
            {
                _Hashcode = value;
                OnPropertyChanged("hashcode");
            }
        }

        public bool selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // selected, is_checked and toggle_check_box raise a change event only when the
                // value actually changes; the other setters raise one on every assignment.
                if (value != _selected)
                {
                    _selected = value;
                    OnPropertyChanged("selected");
                }
            }
        }

        public bool is_checked
        {
            get
            {
                return hasChecked;
            }
            set
            {
                if (hasChecked != value)
                {
                    hasChecked = value;
                    OnPropertyChanged("is_checked");
                }

            }
        }

        public bool toggle_check_box
        {
            get
            {
                return toggleCheckBox;
            }
            set
            {
                if (toggleCheckBox != value)
                {
                    toggleCheckBox = value;
                    OnPropertyChanged("toggle_check_box");
                }

            }
        }
        public string app_folder
        {
            get
            {
                return _AppFolder;
            }
            set
            {
                _AppFolder = value;
                OnPropertyChanged("app_folder");
            }
        }

        public List<string> OfflinePath
        {
            get
            {
                return _OfflinePath;
            }
            set
            {
                _OfflinePath = value;
                OnPropertyChanged("OfflinePath");
            }
        }
        public string app_db_path
        {
            get
            {
                return _AppDBPath;
            }
            set
            {
                _AppDBPath = value;
                OnPropertyChanged("app_db_path");
            }
        }
        private string _Component = "";
        public string component
        {
            get
            {
                return _Component;
            }
            set
            {
                _Component = value;
                OnPropertyChanged("component");
            }
        }

        private string _ServiceName = "";
        public string service_name
        {
            get
            {
                return _ServiceName;
            }
            set
            {
                _ServiceName = value;
                OnPropertyChanged("service_name");
            }
        }

        private List<Offline_Info> _Cmp_name_List = new List<Offline_Info>();

        /// <summary>
        /// Public field filled only by MovetoAIList; keys are lowercase and use the default
        /// case-sensitive comparer, so lookups must pass lowercased names.
        /// </summary>
        public Dictionary<string, Offline_Info> AI_List = new Dictionary<string, Offline_Info>();
        public List<Offline_Info> Cmp_name_List
        {
            get
            {
                return _Cmp_name_List;
            }
            set
            {
                _Cmp_name_List = value;
                OnPropertyChanged("Cmp_name_List");
            }
        }


        /// <summary>
        /// Only "cmp_name_list", in any case, creates a child: a new empty Offline_Info is appended
        /// to Cmp_name_List and returned for the caller to fill; any other name returns null.
        /// </summary>
        public override VMBase CreateInstance(string BTname)
        {
            if (BTname.ToLower() == "cmp_name_list")
            {
                Offline_Info x = new Offline_Info();
                Cmp_name_List.Add(x);
                return x;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Must be called after Cmp_name_List has been filled, because it rebuilds AI_List from
        /// that list and then empties the list, so a second call leaves both empty. Example:
        /// entries with ai_cmp "Sales" and "HR" become the keys "sales" and "hr".
        /// </summary>
        public void MovetoAIList()
        {
            try
            {
                AI_List.Clear();
                foreach (Offline_Info x in Cmp_name_List)
                {
                    // A null ai_cmp throws, and two names that are equal after lowercasing, such
                    // as "Sales" and "sales", make Add throw; AI_List then keeps the entries added
                    // so far and Cmp_name_List is not cleared.
                    AI_List.Add(x.ai_cmp.ToLower(), x);
                }
                Cmp_name_List.Clear();
            }
            catch (System.Exception ex)
            {
                // Rethrows the caught exception to the caller.
                throw ex;
            }
        }

    }

    /// <summary>
    /// One offline component entry; the four string properties are plain auto-properties that raise
    /// no change event.
    /// </summary>
    public class Offline_Info : VMBase
    {
        private List<ComponentInfo> _cmp_lst = new List<ComponentInfo>();
        public string ai_cmp { get; set; }
        public string ai_svc { get; set; }
        public string sencha_url { get; set; }
        public string appdb_path { get; set; }

        public List<ComponentInfo> cmp_lst
        {
            get
            {
                return _cmp_lst;
            }
            set
            {
                _cmp_lst = value;
                OnPropertyChanged("cmp_lst");
            }
        }

        /// <summary>
        /// Follows the same pattern as ServerInformation_VM.CreateInstance, for the child name
        /// "cmp_lst".
        /// </summary>
        public override VMBase CreateInstance(string BTname)
        {
            if (BTname.ToLower() == "cmp_lst")
            {
                ComponentInfo x = new ComponentInfo();
                cmp_lst.Add(x);
                return x;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// One component name inside an Offline_Info entry.
    /// </summary>
    public class ComponentInfo : VMBase
    {
        private string _cmp_name = "";
        public string cmp_name
        {
            get
            {
                return _cmp_name;
            }
            set
            {
                _cmp_name = value;
                OnPropertyChanged("cmp_name");
            }
        }

        /// <summary>
        /// Compares by cmp_name ignoring case, so List.Contains treats "Map" and "map" as the same
        /// component. obj must be a non-null ComponentInfo with a non-null cmp_name; otherwise the
        /// cast or the call throws instead of returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (((ComponentInfo)obj).cmp_name.Equals(this.cmp_name, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the base hash, not one derived from cmp_name.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
