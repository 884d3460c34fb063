/*
 * View models for a list of favourite activities tied to the user context. Fav_Act_VM holds the
 * list along with user, role and ou. Fav_Act_Details holds the same three fields plus act_code.
 * Each class captures the user context from AppManager once, when the class is first used, and
 * seeds every new instance's fields from it. CreateInstance is the VMBase hook that builds list
 * items: it appends a new detail to the list and returns it for the caller to fill.
 */
using lordaLix.RT;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Collections.Generic;
using System;

namespace lordaLix.Forms.Library
{
    public class Fav_Act_VM : VMBase
    {
        static Context context = AppManager.GetAppManager().GetUserContext();
        /// <summary>
        /// This is a plain List, so items added through CreateInstance raise no change
        /// notification. Only replacing the whole list calls OnPropertyChanged.
        /// </summary>
        private List<Fav_Act_Details> _Fav_Act_List = new List<Fav_Act_Details>();
        public List<Fav_Act_Details> Fav_Act_List
        {
            get { return _Fav_Act_List; }
            set { _Fav_Act_List = value;
                OnPropertyChanged("Fav_Act_List");
            }
        }

        public string user
        {
            get { return _User; }
            set { _User = value; OnPropertyChanged("user"); }
        }
        public string role
        {
            get { return _Role; }
            set { _Role = value; OnPropertyChanged("role"); }
        }
        public string ou
        {
            get { return _OU; }
            set { _OU = value; OnPropertyChanged("ou"); }
        }
        /// <summary>
        /// Read from the captured context when each instance is created. ou is the context's
        /// Ouinstance converted to text.
        /// </summary>
        string _User = context.User, _Role = context.Role, _OU = context.Ouinstance.ToString();

        public override VMBase CreateInstance(string parentCollectionName)
        {
            // The name check ignores case, so "Fav_Act_List" and "fav_act_list" both match. Any
            // other name returns null and adds nothing.
            if (parentCollectionName.ToLower() == "fav_act_list")
            {
                Fav_Act_Details details = new Fav_Act_Details();
                Fav_Act_List.Add(details);
                return details;
            }
            return null;
        }
    }
    public class Fav_Act_Details : VMBase
    {
        static Context context = AppManager.GetAppManager().GetUserContext();
        public string user
        {
            get { return _User; }
            set { _User = value; OnPropertyChanged("user"); }
        }
        public string role
        {
            get { return _Role; }
            set { _Role = value; OnPropertyChanged("role"); }
        }
        public string ou
        {
            get { return _OU; }
            set { _OU = value; OnPropertyChanged("ou"); }
        }
        public string act_code
        {
            get { return _ActCode; }
            set { _ActCode = value; OnPropertyChanged("act_code"); }
        }

        string _User = context.User, _Role = context.Role, _OU = context.Ouinstance.ToString();
        string _ActCode;
    }
}
