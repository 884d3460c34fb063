/*
 * Holds one selectable activity entry: its codes, names, icon and UI identifiers, plus selected,
 * favourite, default and offline flags, with Islpact starting at 1.
 */
namespace lordaLix.RT
{
    public class BPCDetails
    {
        public bool IsSelected = false;
        public bool IsFav = false;
        public bool IsDefault = false;
        public string ActivityCode { get; set; }
        public string Activity { get; set; }
        public string Icon { get; set; }
        public string Typename { get; set; }
        public string Component { get; set; }
        public string Ilbo { get; set; }

        public int Islpact { get; set; } = 1;

        private bool isOffline = false;
        public bool IsOffline
        {
            get { return isOffline; }
            set { isOffline = value; }
        }
    }
}
