/*
 * Creates progress contexts with an optional title, caption, cancel button and forced-cancel time,
 * and shows them.
 */
using System;

namespace ZALRIRO.Common.Utils
{
    public interface IProgress
    {
        IProgressContext CreateNewProgress();
        IProgressContext CreateNewProgress(string title, bool isCancelButtonVisible = false);
        IProgressContext CreateNewProgress(string title, string caption, bool isCancelButtonVisible = false, TimeSpan? forceCancelTime = null);
        void Show(IProgressContext progressContext);
    }
}
