/*
 * Plain data object for one activity entry: display strings, a selection flag and a child
 * collection of further activities.
 */
using System;
using System.Collections.ObjectModel;


namespace lordaLix.UI
{
    public class ActivityDO
    {
        public string icon
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public string key
        {
            get;
            set;
        }
        public string typename
        {
            get;
            set;
        }
        public bool IsSelected
        {
            get;
            set;
        }
        public ObservableCollection<ActivityDO> favList
        {
            get;
            set;
        }
        public ActivityDO()
        {

        }
        /// <summary>
        /// Starts unselected with an empty observable favList that bound views can add to; the
        /// parameterless constructor leaves favList null.
        /// </summary>
        public ActivityDO(string name, String icon, String key, String typename)
        {
            this.icon = icon;
            this.name = name;
            this.key = key;
            this.typename = typename;
            this.IsSelected = false;
            this.favList = new ObservableCollection<ActivityDO>();

        }
    }
}
