/*
 * Common ReactiveUI base for the view models, adding no members.
 */
using ReactiveUI;

namespace OfflinePatcher.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
    }
}
