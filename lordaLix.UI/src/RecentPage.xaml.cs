/*
 * A plain data holder for one list entry: icon, name, key, type name and a selection flag, filled
 * either by the five-argument constructor or property by property after the empty one.
 */
using lordaLix.RT;
using lordaLix.RT.Library;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lordaLix.UI
{
    public class HomePageFavItemListVO
    {
        public string ItemIcon { get; set; }
        public string ItemName { get; set; }
        public string ItemKey { get; set; }
        public string ItemTypeName { get; set; }
        public bool IsSelected { get; set; }
        public HomePageFavItemListVO() { }
        public HomePageFavItemListVO(string itemIcon,string itemName,string itemKey, string ItemTypeName, bool IsSelected)
        {
            this.ItemIcon = itemIcon;
            this.ItemName = itemName;
            this.ItemKey = itemKey;
            // The parameter has the same name as the property, so this. is what sends the value to
            // the property.
            this.ItemTypeName = ItemTypeName;
            this.IsSelected = IsSelected;
        }
    }
}
