/*
 * Carries a report page name and a report context string, serialized under the same member names.
 */
using System.Runtime.Serialization;

namespace lordaLix.RT
{
    public class ReportContext
    {
        [DataMember(Name = "Rptpg")]
        public string Rptpg { get; set; }
        [DataMember(Name = "Rptctxt")]
        public string Rptctxt { get; set; }
    }
}
