using System.Collections.ObjectModel;

namespace lordaLix.RT
{
    /// <summary>
    /// One role the user may act in, with the organisation units allowed under it. Filled by
    /// SecurityHelper from the allowed-contexts reply ("roles": n, d, ous).
    /// </summary>
    public class Role
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ObservableCollection<OU> OUList { get; set; } = new ObservableCollection<OU>();
    }

    /// <summary>
    /// One organisation unit of a role ("ous": id, d).
    /// </summary>
    public class OU
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
}
