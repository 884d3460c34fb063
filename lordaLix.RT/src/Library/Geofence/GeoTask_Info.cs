/*
 * Holds one geofence task entry: a tracker id, its metadata and a bag of extra inputs. The
 * metadata and the inputs can each be read or set either as an object or as a JSON string. The
 * JSON properties use no backing field: each getter serializes the object property when called,
 * and each setter deserializes into it. Setters raise change events, while server_id and
 * ctxt_userid read live values from the application manager.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using Newtonsoft.Json;


namespace lordaLix.RT.Library.Geofence
{
    public class GeoTask_Info : VMBase
    {
        private int _server_id = -1;
        private string _ctxt_userid = "";
        private string _tracker_id = string.Empty;
        private Metadata _Tracker_Meta;
        /// <summary>
        /// Keys compare case-insensitively, so "Zone" and "zone" are one entry, but only until a
        /// constructor or setter replaces this dictionary.
        /// </summary>
        private Dictionary<string, object> _AddtionalInputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private string _Tracker_Meta_Json = string.Empty;
        private string _AddtionalInputs_Json = string.Empty;

        /// <summary>
        /// The getter always returns the selected server's id, so a value set here is stored and
        /// announced but not returned; ctxt_userid works the same way with the current user.
        /// </summary>
        public int server_id { get { return AppManager.SelectedServer.id; } set { _server_id = value; OnPropertyChanged("server_id"); } }
        public string ctxt_userid { get { return AppManager.GetAppManager().GetUserContext().User; } set { _ctxt_userid = value; OnPropertyChanged("ctxt_userid"); } }
        public string tracker_id { get { return _tracker_id; } set { _tracker_id = value; OnPropertyChanged("tracker_id"); } }
        public Metadata Tracker_Meta { get { return _Tracker_Meta; } set { _Tracker_Meta = value; OnPropertyChanged("Tracker_Meta"); } }
        public Dictionary<string, object> AddtionalInputs { get { return _AddtionalInputs; } set { _AddtionalInputs = value; OnPropertyChanged("AddtionalInputs"); } }
        public string Tracker_Meta_Json
        {
            get
            {
                return (JsonConvert.SerializeObject(Tracker_Meta, Newtonsoft.Json.Formatting.Indented));
            }
            set
            {
                Tracker_Meta = JsonConvert.DeserializeObject<Metadata>(value);
                OnPropertyChanged("Tracker_Meta_Json");
            }
        }
        public string AddtionalInputs_Json
        {
            get
            {
                return (JsonConvert.SerializeObject(AddtionalInputs));
            }
            set
            {
                // Newtonsoft builds this dictionary with the default case-sensitive comparer, and
                // nested JSON objects arrive as JObject values.
                AddtionalInputs = JsonConvert.DeserializeObject<Dictionary<string, object>>(value);
                OnPropertyChanged("AddtionalInputs_Json");
            }
        }
        public GeoTask_Info(string tracker_id, Metadata Tracker_Meta, Dictionary<string, object> AddtionalInputs)
        {
            this.tracker_id = tracker_id;
            this.Tracker_Meta = Tracker_Meta;
            this.AddtionalInputs = AddtionalInputs;
        }
        /// <summary>
        /// Both strings pass through the JSON setters, so they must parse as Metadata and as a
        /// string-keyed object.
        /// </summary>
        public GeoTask_Info(string tracker_id, string Tracker_Meta_Json, string AddtionalInputs_Json)
        {
            this.tracker_id = tracker_id;
            this.Tracker_Meta_Json = Tracker_Meta_Json;
            this.AddtionalInputs_Json = AddtionalInputs_Json;
        }
        public GeoTask_Info()
        {

        }


    }
}
