/*
 * Step-based progress that can start, hold with a status, advance and finish.
 */
namespace ZALRIRO.Common.Utils
{
    public interface IProgressUpdater
    {
        void Start();
        void Hold(string status = "");
        void NextStep();
        void Finish();
        bool Canceled { get; }
    }
}
