/*
 * Holds an SMS message text and recipient, and raises a change notification with the property's
 * name on every set, even when the value is unchanged.
 */
namespace lordaLix.RT
{
    public class Sms_VM : VMBase 
    {
        private string _Message;
        private string _Sms_to;
        public string msg {
            get { return _Message; }
            set
            {
                _Message = value;
                OnPropertyChanged("msg");
            }
        }

        public string sms_to {
            get { return _Sms_to; }
            set
            {
                _Sms_to = value;
                OnPropertyChanged("sms_to");
            }
        }
    }
}
