/*
 * A single progress display: receives value and status updates, can be finished, and reports
 * cancel state.
 */
namespace ZALRIRO.Common.Utils
{
    public interface IProgressContext
    {
        void UpdateProgress(double progress);
        void UpdateStatus(string status);
        void Finish();
        bool Canceled { get; }
        bool CancelForced { get; }
        bool IsCancelButtonVisible { get; }
    }
}
