/*
 * Splits one progress context across several weighted steps. The caller sets CurStep and reports 0
 * to 100 progress within that step, and the helper turns this into an overall percentage for the
 * wrapped context. Status text and the cancel flags pass straight through. Finish does nothing, so
 * finishing stays with the owner of the wrapped context.
 */
using System;
using System.Linq;
using ZALRIRO.Common.Utils;

namespace Common.Utils.Progress
{
    public class ProgressContextWithMultipleStepsHelper : IProgressContext
    {
        public ProgressContextWithMultipleStepsHelper(IProgressContext progressContext, params double[] stepWeights)
        {
            _stepWeights = stepWeights;
            if (progressContext == null)
                throw new ArgumentNullException(nameof(progressContext));
            ProgressContext = progressContext;
        }

        public void UpdateStatus(string status)
        {
            ProgressContext.UpdateStatus(status);
        }

        public IProgressContext ProgressContext { get; private set; }
        public int CurStep { get; set; }

        public void UpdateProgress(double progress)
        {
            // Negative progress is forwarded as -1 without weighting.
            if (progress < 0)
            {
                ProgressContext.UpdateProgress(-1);
                return;
            }
            // Once CurStep passes the last weight, or when no weights were given, progress is
            // pinned at 100.
            if (CurStep >= _stepWeights.Length)
            {
                ProgressContext.UpdateProgress(100);
                return;
            }
            // Example: with weights 1 and 3, CurStep 1 and progress 50, loaded is 1, the step
            // share is 50*3/100 = 1.5, and the overall value is (1 + 1.5) / 4 = 62.5 %.
            var total = _stepWeights.Sum();
            var loaded = _stepWeights.Take(CurStep).Sum();
            var stepProgress = progress * _stepWeights[CurStep] / 100;
            var totalLoaded = (loaded + stepProgress) / total;
            // Capped at 100 for progress values above 100.
            ProgressContext.UpdateProgress(Math.Min(totalLoaded * 100, 100));
        }

        private readonly double[] _stepWeights;

        void IProgressContext.UpdateStatus(string status)
        {
            UpdateStatus(status);
        }

        void IProgressContext.UpdateProgress(double progress)
        {
            UpdateProgress(progress);
        }

        void IProgressContext.Finish()
        {
        }

        bool IProgressContext.Canceled
        {
            get { return ProgressContext.Canceled; }
        }

        bool IProgressContext.IsCancelButtonVisible
        {
            get { return ProgressContext.IsCancelButtonVisible; }
        }

        bool IProgressContext.CancelForced
        {
            get { return ProgressContext.CancelForced; }
        }
    }
}
