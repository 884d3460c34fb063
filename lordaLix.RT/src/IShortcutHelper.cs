/*
 * Declares adding app shortcuts from a collection of BPCDetails asynchronously and removing all of
 * them.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace lordaLix.RT
{
    public interface IShortcutHelper
    {
        Task AddAppShortCuts(ObservableCollection<BPCDetails> bpcdetails);
        void RemoveAllAppShortCuts();
    }
}
