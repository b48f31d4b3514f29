/*
 * Drives a progress context through a fixed number of steps. Create gets a new context from the
 * progress service and puts it on hold. The caller then sets TotalSteps, calls Start and then
 * NextStep as each step begins, and calls Finish at the end. Each step change becomes a
 * whole-number percentage, which is only sent to the context when it differs from the last one
 * sent.
 */
using System;
using ZALRIRO.Common.Utils;

namespace Common.Utils.Progress
{
    public class ProgressHelper : IProgressUpdater
    {
        /// <summary>
        ///     Конструктор. Устанавливает TotalSteps равным 0 и CurrentStep равным 1.
        /// </summary>
        private ProgressHelper(IProgressContext progressContext)
        {
            ProgressContext = progressContext;
            TotalSteps = 0;
            CurrentStep = 1;
            _oldProgress = -1;
            ShowSteps = false;
        }

        public IProgressContext ProgressContext { get; private set; }

        /// <summary>
        ///     Всего шагов выполняемой процедуры.
        /// </summary>
        public int TotalSteps { get; set; }

        /// <summary>
        ///     Текущий шаг выполняемой процедуры.
        /// </summary>
        public int CurrentStep { get; private set; }

        /// <summary>
        /// Показывать или нет шаги (CurrentStep/TotalSteps). По умолчанию - не показывать
        /// </summary>
        public bool ShowSteps { get; set; }

        public void Start()
        {
            UpdateCurrent(1);
        }

        /// <summary>
        /// Used by Create right after the context is made, before any step count is known.
        /// </summary>
        public void Hold(string status = "")
        {
            ProgressContext.UpdateStatus(status);
            ProgressContext.UpdateProgress(-1);
        }

        public void NextStep()
        {
            UpdateCurrent(CurrentStep + 1);
        }

        public void Finish()
        {
            ProgressContext.Finish();
        }

        public bool Canceled
        {
            get { return ProgressContext.Canceled; }
        }

        public static ProgressHelper Create(string title, bool isCancelButtonVisible = false)
        {
            var pc = Services.Get<IProgress>().CreateNewProgress(title, title, isCancelButtonVisible);
            var p = new ProgressHelper(pc);
            p.Hold();
            return p;
        }

        private void UpdateCurrent(int currentStep)
        {
            CurrentStep = currentStep;
            // Integer division: with TotalSteps 3, step 2 gives 2*100/3 = 66. TotalSteps must be
            // positive before Start or NextStep, because the constructor leaves it at 0.
            var newProgress = CurrentStep*100/TotalSteps;

            // _oldProgress starts at -1, which no step produces, so the first update is always
            // sent; a repeated percentage is skipped.
            if (newProgress != _oldProgress)
            {
                _oldProgress = newProgress;
                var status = string.Empty;
                // With ShowSteps the status reads like "66 % (2/3)", otherwise "66 %".
                if(ShowSteps)
                     status = string.Format("{0} % ({1}/{2})", newProgress, CurrentStep, TotalSteps);
                else
                    status = string.Format("{0} %", newProgress);
                ProgressContext.UpdateStatus(status);
                ProgressContext.UpdateProgress(newProgress);
            }
        }

        private int _oldProgress;
    }
}
