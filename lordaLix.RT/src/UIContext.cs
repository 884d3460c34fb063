/*
 * A data-contract object naming the component, activity, Ilbo, task and service that a screen or
 * request belongs to, with an optional report page and context. The DataMember names become the
 * JSON keys under DataContractJsonSerializer, as used by JsonHelper, so the reportContext property
 * is written as "ReportContext".
 */
using System.Runtime.Serialization;

namespace lordaLix.RT
{
    [DataContract]
    public class UIContext
    {
        public UIContext()
        {
        }

        public UIContext(UIContext ctxt)
        {
        }

        public UIContext(string Component, string Activity, string Ilbo)
        {
            this.Component = Component;
            this.Activity = Activity;
            this.Ilbo = Ilbo;
        }

        public UIContext(string Component, string Activity, string Ilbo, string Task)
        {
            this.Component = Component;
            this.Activity = Activity;
            this.Ilbo = Ilbo;
            this.Task = Task;
        }

        /// <summary>
        /// Always creates a ReportContext, even when both report arguments are null; the shorter
        /// constructors leave reportContext null.
        /// </summary>
        public UIContext(string Component, string Activity, string Ilbo, string Task, string Service, string Rpt_Name, string Rpt_Context)
        {
            this.Component = Component;
            this.Activity = Activity;
            this.Ilbo = Ilbo;
            this.Task = Task;
            this.reportContext = new ReportContext() { Rptpg = Rpt_Name, Rptctxt = Rpt_Context };
            this.Service = Service;

        }

        [DataMember(Name = "Component")]
        public string Component { get; set; }
        [DataMember(Name = "Activity")]
        public string Activity { get; set; }
        [DataMember(Name = "Ilbo")]
        public string Ilbo { get; set; }
        [DataMember(Name = "Task")]
        public string Task { get; set; }
        [DataMember(Name = "ReportContext")]
        public ReportContext reportContext { get; set; }
        [DataMember(Name = "Service")]
        public string Service { get; set; }


        /// <summary>
        /// Creates the ReportContext on first use, then overwrites both of its values.
        /// </summary>
        public void setReportContext(string reportName, string reportContext)
        {
            if (this.reportContext == null)
            {
                this.reportContext = new ReportContext();
            }

            this.reportContext.Rptpg = reportName;
            this.reportContext.Rptctxt = reportContext;
        }
    }
}
