/*
 * A view model holding an observable list of ServerInformation_VM entries. When asked for the
 * collection named "serverlist" in any letter case, CreateInstance creates an entry, appends it to
 * ServerList and returns it for the caller to fill. Any other name returns null. Because the list
 * is an ObservableCollection, bound views see each added entry.
 */
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using lordaLix.RT.Library.Models;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Newtonsoft.Json;
namespace lordaLix.Forms.Library
{
    public class ServerList_VM : VMBase
    {
        private ObservableCollection<ServerInformation_VM> _ServerList = new ObservableCollection<ServerInformation_VM>();
        public ObservableCollection<ServerInformation_VM> ServerList
        {
            get { return _ServerList; }
            set { _ServerList = value; OnPropertyChanged("ServerList");
            }
        }

        public override VMBase CreateInstance(string parentCollectionName)
        {
            if (parentCollectionName.ToLower() == "serverlist")
            {
                ServerInformation_VM ObjServAdd = new ServerInformation_VM();
                ServerList.Add(ObjServAdd);
                return ObjServAdd;
            }
            return null;
        }
    }
}
