/*
 * A view model exposing a collection of Role objects as RoleList for binding. The list can be
 * passed to the constructor or assigned later, but only assignment through the property raises a
 * change notification. The parameterless constructor leaves RoleList null.
 */
using lordaLix.RT;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
  public  class SwitchContext_VM:  VMBase
    {
        private ObservableCollection<Role> _RoleList;
        public SwitchContext_VM()
        {

        }

        public SwitchContext_VM(ObservableCollection<Role> ObjRoleLst)
        {
            _RoleList = ObjRoleLst;
        }

        public ObservableCollection<Role> RoleList
        {
            get => _RoleList; set
            {
                _RoleList = value;
                OnPropertyChanged("RoleList");
            }
        }
    }
}
