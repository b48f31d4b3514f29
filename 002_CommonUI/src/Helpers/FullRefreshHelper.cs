/*
 * Pairs a view model with actions that set OnGoingFullRefresh true and false; ViewModelBase raises
 * one null-named change when it goes false.
 */
using Common.Utils.Misc;

namespace Common.UI.Helpers
{
    using Common.UI.MVVM;
    public static class FullRefreshHelper
    {
        public static UsingWrapper<ViewModelBase> New(ViewModelBase viewModelBase)
        {
            return new UsingWrapper<ViewModelBase>(
                viewModelBase,
                x => { x.OnGoingFullRefresh = true; },
                x => { x.OnGoingFullRefresh = false; }
            );
        }
    }
}
