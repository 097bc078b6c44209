/*
 * Models one step of a burning sequence as a bindable object and rebuilds the whole list of steps
 * when the device reports a new step number. UpsertBurningSteps lays the list out as step 0, then
 * steps 1 up to the current one (capped at 4), then step 5. Duration, Percent and Time are
 * computed from the start and end times each time they are read. Error flags read from Eas3Globals
 * turn steps 1 and 2 red through UpdateErrorMarks. Property setters notify bound views through
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Syncfusion;
using Syncfusion.XForms;
using Velmeto.Apps.EAS3;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public class BurningStep : INotifyPropertyChanged
    {
        public BurningStep()
        {
        }
        public int Step { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool Finished { get; set; }

        /// <summary>
        /// Worked out again on each read, so an unfinished step keeps growing against the current
        /// clock.
        /// </summary>
        public TimeSpan Duration => GetDuration();
        /// <summary>
        /// Whole seconds, truncated; for example, 90.7 seconds gives 90.
        /// </summary>
        public int Intervals => (int) Duration.TotalSeconds;
        /// <summary>
        /// Empty while EndTime still holds DateTime.MinValue, meaning the step has no end time yet.
        /// </summary>
        public string Time => EndTime > DateTime.MinValue ? EndTime.ToString(@"HH:mm") : string.Empty;
        /// <summary>
        /// Elapsed seconds against the step's estimate, and it can exceed 100. For example, step 2
        /// after 1800 seconds gives 1800 * 100 / 3600 = 50.
        /// </summary>
        public int Percent => (int) Math.Round(Intervals * 100d / GetEstimatedTimeInSecondsForStep(Step));

        protected int mProgressValue;
        protected StepStatus mStatus;

        protected bool mHasError = false;

        /// <summary>
        /// Like the other setters, raises PropertyChanged only when the value actually changes.
        /// </summary>
        public StepStatus Status
        {
            get => mStatus;
            set
            {
                if (mStatus != value)
                {
                    mStatus = value;
                    RaisePropertyChange(nameof(Status));
                }
            }
        }

        public int ProgressValue
        {
            get => mProgressValue;
            set
            {
                if (mProgressValue != value)
                {
                    mProgressValue = value;
                    RaisePropertyChange(nameof(ProgressValue));
                }
            }
        }

        protected string mMessage = string.Empty;

        public string Message
        {
            get => mMessage;
            set
            {
                if (mMessage != value)
                {
                    mMessage = value;
                    RaisePropertyChange(nameof(Message));
                }
            }
        }

        protected Color mColor = Color.Gray;

        public Color Color
        {
            get => mColor;
            set
            {
                if (mColor != value)
                {
                    mColor = value;
                    RaisePropertyChange(nameof(Color));
                }
            }
        }

        public bool HasError
        {
            get => mHasError;
            set
            {
                if (mHasError != value)
                {
                    mHasError = value;
                    RaisePropertyChange(nameof(HasError));
                }
            }
        }

        /// <summary>
        /// Expected seconds per step; step numbers not listed, including 0 and 5, fall back to 900.
        /// No case returns zero, so Percent never divides by zero.
        /// </summary>
        protected int GetEstimatedTimeInSecondsForStep(int step)
        {
            switch (step)
            {
                case 1:
                    return 600;
                case 2:
                    return 3600;
                case 3:
                    return 900;
                case 4:
                    return 900;
            }

            return 900;
        }

        /// <summary>
        /// Returns a flag and the list to show. The list is either the input unchanged or a freshly
        /// built list of new BurningStep objects.
        /// </summary>
        public static (bool, IList<BurningStep>) UpsertBurningSteps(IList<BurningStep> currentBurningSteps, int step, DateTime startTime)
        {
            // True once a step 5 entry carries an end time. Every rebuild with a step of 5 or more
            // gives step 5 an end time.
            var finishUp = currentBurningSteps.FirstOrDefault(s => s.Step == 5 && s.EndTime != DateTime.MinValue) != null;

            // Don't do anything if we're done.
            if (currentBurningSteps.Count() == step + 2)
            {
                // The layout holds step+2 entries for steps 1 to 4 (step 3 gives 0,1,2,3,5 = 5
                // entries), so a matching count means nothing to rebuild. Error marks still get
                // applied to the existing objects.
                UpdateErrorMarks(step, currentBurningSteps);

                return (false, currentBurningSteps);
            }

            // The caller's start time is used only for the very first build; later rebuilds stamp
            // new entries with the current time.
            var defaultStartTime = currentBurningSteps.Count() == 0 ? startTime : DateTime.Now;

            var retVal = new List<BurningStep>();

            // Step 0 burning messages
            var prepareStep = currentBurningSteps.FirstOrDefault();

            var prepareEndTime = (prepareStep != null) && (prepareStep.EndTime != DateTime.MinValue) ? prepareStep.EndTime : defaultStartTime;

            var singleColor = Application.Current.RequestedTheme == OSAppTheme.Dark ? Color.White : Color.Black;

            // Step 0 gets no end time while it is still running. It also gets none when the first
            // list seen already starts past step 1, because its end was never observed.
            if ((currentBurningSteps.Count() == 0 && step > 1) || step == 0)
            {
                prepareEndTime = DateTime.MinValue;
            }

            // Step 0 counts as completed as soon as any later step is reported.
            retVal.Add(
                new BurningStep
                {
                    Step = 0,
                    StartTime = (prepareStep != null) && (prepareStep.StartTime != DateTime.MinValue) ? prepareStep.StartTime : defaultStartTime,
                    EndTime = prepareEndTime,
                    Finished = step > 0,
                    Status = step > 0 ? StepStatus.Completed : StepStatus.InProgress,
                    ProgressValue = 0,
                    Message = "0", 
                    Color = Application.Current.RequestedTheme == OSAppTheme.Dark ? Color.FromHex("#222222") : Color.WhiteSmoke
                }
            );

            // Outside 1 to 6 only steps 0 and 5 are built.
            if (step > 0 && step <= 6)
            {
                // Step 5 is added separately below, so steps 5 and 6 show rows 1 to 4. For
                // example, step 6 gives 0,1,2,3,4,5.
                var maxStepToShow = step < 5 ? step : 4;
                for (var i = 1; i <= maxStepToShow; i++)
                {
                    // Keeps the start time recorded earlier for this step, so durations survive a
                    // rebuild.
                    var existingBurningStep = currentBurningSteps.FirstOrDefault(bs => bs.Step == i);

                    retVal.Add(
                        new BurningStep
                        {
                            Step = i,
                            StartTime = existingBurningStep != null ? existingBurningStep.StartTime : defaultStartTime,
                            EndTime = DateTime.MinValue,
                            Finished = i < step,
                            Status = i == step ? StepStatus.InProgress : StepStatus.Completed,
                            ProgressValue = i < step ? 100 : 0, 
                            Message = Device.RuntimePlatform == Device.iOS ? $"{i}   " : $"{i}  ", 
                            Color = singleColor
                        }
                    );
                }

            }

            // Start and end are set to the same moment, so Duration stays zero until Finished
            // changes.
            var cleanupStartTime = step >= 5 ? DateTime.Now : DateTime.MinValue;

            retVal.Add(
                new BurningStep
                {
                    Step = 5,
                    StartTime = cleanupStartTime,
                    EndTime = cleanupStartTime,
                    Finished = false,
                    Status = step >= 5 ? StepStatus.InProgress : StepStatus.NotStarted,
                    ProgressValue = step >= 5 ? 95 : 0,
                    Message = string.Empty, 
                    Color = singleColor
                }
            );

            // New objects start without error marks, so the marks have to be applied again after
            // every rebuild.
            UpdateErrorMarks(step, retVal);

            // The flag is false when step 5 had already ended before this call and the step is 5
            // or more.
            return (!(finishUp && step >= 5), retVal);
        }

        /// <summary>
        /// Red wins over the theme colour whenever HasError is set.
        /// </summary>
        protected Color GetColor()
        {
            return HasError ? Color.Red :
                Application.Current.RequestedTheme == OSAppTheme.Dark ? Color.White : Color.Black;
        }

        /// <summary>
        /// A step 5 that never started reports zero instead of the time since DateTime.MinValue.
        /// </summary>
        protected TimeSpan GetDuration()
        {
            if (StartTime == DateTime.MinValue && Step == 5)
            {
                return TimeSpan.FromSeconds(0);
            }
            return Finished ? (EndTime - StartTime) : (DateTime.Now - StartTime);
        }

        /// <summary>
        /// Does nothing for step 0 or steps from 5 up, so finished lists keep whatever marks they
        /// already carry.
        /// </summary>
        private static void UpdateErrorMarks(int stepNO, IList<BurningStep> burningSteps)
        {
            if (stepNO == 0 || stepNO >= 5)
            {
                return;
            }

            if (stepNO >= 1 && Eas3Globals.Eas3HeatingUpError)
            {
                var step = burningSteps.FirstOrDefault(s => s.Step == 1);

                // Marks a step once; HasError is set before GetColor so the colour comes out red.
                if (step != null && step.HasError == false)
                {
                    step.HasError = true;
                    step.Color = step.GetColor();
                }
            }

            if (stepNO >= 2)
            {
                if (Eas3Globals.Eas3HeatingError)
                {
                    var step = burningSteps.FirstOrDefault(s => s.Step == 2);

                    if (step != null && step.HasError == false)
                    {
                        step.HasError = true;
                        step.Color = step.GetColor();
                    }
                }

                if (Eas3Globals.Eas3TooHotError)
                {
                    var step = burningSteps.FirstOrDefault(s => s.Step == 2);

                    if (step != null && step.HasError == false)
                    {
                        step.HasError = true;
                        step.Color = step.GetColor();
                    }
                }
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass nameof explicitly; CallerMemberName fills the name only when this is called
        /// without one.
        /// </summary>
        public void RaisePropertyChange([CallerMemberName] string propertyName = null)
        {
            // get the event handler and invoke it, passing through the
            // sender ( this object ) and event args ( the property name)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
