/*
 * Carries one notification action between the UI and Notification_Manager.Execute. Cmp, Segment
 * and Svc select the component, the request token and the service, and NotificationDict supplies
 * the parameters. FCM_MsgNo names the push message to acknowledge, and Success_Response receives
 * the service's reply text.
 */
using System.Collections.Generic;


namespace lordaLix.RT.Library.Models
{
    public class Notification_VM : VMBase
    {
        private string _ActionType = "";
        private string _ActionLabel = "";
        private string _Remarks = "";
        private string _ActionID = "";
        private string _Cmp = "";
        private string _Segment = "";
        private string _Svc = "";
        private string _Response = "";


        /// <summary>
        /// Public field created in the constructor; its entries become string parameters in
        /// enumeration order, and its keys compare case-sensitively.
        /// </summary>
        public Dictionary<string, string> NotificationDict;

        public Notification_VM()
        {
            NotificationDict = new Dictionary<string, string>();
        }
        /// <summary>
        /// Auto-property with no change event; a null or empty value skips the acknowledgement in
        /// Execute.
        /// </summary>
        public string FCM_MsgNo { get; set; }

        /// <summary>
        /// Like the other string properties here, this setter raises a change event on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public string ActionType
        {
            get
            {
                return _ActionType;
            }
            set
            {
                _ActionType = value;
                OnPropertyChanged("ActionType");
            }
        }

        public string ActionLabel
        {
            get
            {
                return _ActionLabel;
            }
            set
            {
                _ActionLabel = value;
                OnPropertyChanged("ActionLabel");
            }
        }

        public string Remarks
        {
            get
            {
                return _Remarks;
            }
            set
            {
                _Remarks = value;
                OnPropertyChanged("Remarks");
            }
        }

        public string ActionID
        {
            get
            {
                return _ActionID;
            }
            set
            {
                _ActionID = value;
                OnPropertyChanged("ActionID");
            }
        }

        public string Cmp
        {
            get
            {
                return _Cmp;
            }
            set
            {
                _Cmp = value;
                OnPropertyChanged("Cmp");
            }
        }

        public string Segment
        {
            get
            {
                return _Segment;
            }
            set
            {
                _Segment = value;
                OnPropertyChanged("Segment");
            }
        }

        public string Svc
        {
            get
            {
                return _Svc;
            }
            set
            {
                _Svc = value;
                OnPropertyChanged("Svc");
            }
        }

        /// <summary>
        /// Backed by _Response; Execute sets it only on a service_success reply that has a
        /// non-empty CorrectiveAction.
        /// </summary>
        public string Success_Response
        {
            get
            {
                return _Response;
            }
            set
            {
                _Response = value;
                OnPropertyChanged("Success_Response");
            }
        }
    }
}
