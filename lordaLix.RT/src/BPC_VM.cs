/*
 * Exposes an observable list of BPCDetails entries, created empty by the constructor so it is
 * non-null until reassigned.
 */
namespace lordaLix.RT
{
    public class BPC_VM
    {
        public System.Collections.ObjectModel.ObservableCollection<BPCDetails> BPCDetails { get; set; }
        public BPC_VM()
        {
            BPCDetails = new System.Collections.ObjectModel.ObservableCollection<BPCDetails>();
        }

    }
}
