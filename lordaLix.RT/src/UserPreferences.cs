namespace lordaLix.RT
{
    public class UserPreferences
    {
        public string Pref_Date { get; set; }
        public string Pref_Time { get; set; }
        public string Pref_DateTime { get; set; }
        public string Pref_DecimalSep { get; set; }

        /// <summary>
        /// Defaults are day-first dates with a 24-hour HH clock; Pref_DateTime is built once here
        /// and does not change if Pref_Date or Pref_Time is set later.
        /// </summary>
        public UserPreferences()
        {
            this.Pref_Date = "dd-MM-yyyy";
            this.Pref_Time = "HH:mm:ss";
            this.Pref_DateTime = this.Pref_Date + " " + this.Pref_Time;
            this.Pref_DecimalSep = ".";
        }
    }
}
