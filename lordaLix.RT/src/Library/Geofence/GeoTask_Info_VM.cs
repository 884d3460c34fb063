/*
 * Holds lists of geofence task entries and tracker controls that are filled by child name.
 * CreateInstance maps a name, ignoring case, to a new empty item, appends that item to the
 * matching list and returns it so the caller can fill it in.
 */
using System;

using System.Collections.Generic;

using Newtonsoft.Json;


namespace lordaLix.RT.Library.Geofence
{
    public class GeoTask_Info_VM : VMBase
    {
        private int _server_id = -1;
        private string _ctxt_userid = "";
        private List<GeoTask_Info> _GeoTask_Info_list = new List<GeoTask_Info>();
        private List<GeoTask_STD_VM> _GeoTask_STD_list = new List<GeoTask_STD_VM>();

        public int server_id { get { return AppManager.SelectedServer.id; } set { _server_id = value; OnPropertyChanged("server_id"); } }
        public string ctxt_userid { get { return AppManager.GetAppManager().GetUserContext().User; } set { _ctxt_userid = value; OnPropertyChanged("ctxt_userid"); } }
        /// <summary>
        /// The list setters raise no change event, unlike the scalar properties.
        /// </summary>
        public List<GeoTask_Info> GeoTask_Info_list { get { return _GeoTask_Info_list; } set { _GeoTask_Info_list = value; } }
        public List<GeoTask_STD_VM> GeoTask_STD_list { get { return _GeoTask_STD_list; } set { _GeoTask_STD_list = value; } }
        /// <summary>
        /// Alias for GeoTask_STD_list, so both names read and replace the same list.
        /// </summary>
        public List<GeoTask_STD_VM> MSTD_TRACKER_CTRL { get { return _GeoTask_STD_list; } set { _GeoTask_STD_list = value; } }
        public override VMBase CreateInstance(string BTname)
        {
            // ToLower lets "MSTD_Tracker_Ctrl" match "mstd_tracker_ctrl"; a null name throws
            // before the switch.
            switch (BTname.ToLower())
            {
                case "geotask_info_list":
                    GeoTask_Info x = new GeoTask_Info();
                    GeoTask_Info_list.Add(x);
                    return x;
                case "mstd_tracker_ctrl":
                    GeoTask_STD_VM y = new GeoTask_STD_VM();
                    GeoTask_STD_list.Add(y);
                    return y;
                // An unknown name returns null and adds nothing to either list.
                default:
                    return null;

            }
        }
    }

    /// <summary>
    /// Holds one tracker id for an entry in the mstd_tracker_ctrl list.
    /// </summary>
    public class GeoTask_STD_VM : VMBase
    {
        private string _MSTD_TRACKER_ID = string.Empty;
        public string MSTD_TRACKER_ID
        {
            get
            {
                return _MSTD_TRACKER_ID;
            }
            set
            {
                _MSTD_TRACKER_ID = value;
                OnPropertyChanged("MSTD_TRACKER_ID");
            }
        }
    }
}
