/*
 * Backs the page for a single calibration parameter, chosen by the "name" query value.
 * InitStatusValues finds the matching CalibrationSettings and reads the current percent value. The
 * commands send start, up/down, enter and reset requests, and disable CalibrationEnabled while
 * each request is in flight. Start, enter and reset then poll the value once per second until it
 * reaches 0 (start) or 100 (enter, reset), or until 30 checks have run. CanCalibrate only returns
 * CalibrationEnabled, so up/down, enter and reset are refused until a start check has reached 0.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using FluentAssertions;
using Velmeto.Apps.EAS3.Resources;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Shell navigation copies the "name" query parameter into Name, which InitStatusValues uses to
    /// look up the settings.
    /// </summary>
    [QueryProperty(nameof(Name), "name")]

    public class CalibrationParametersViewModel : ControlBaseViewModel
    {

        #region data

        protected string mName;
        protected string mFormattedValue = string.Empty;
        protected string mStartID;
        protected string mResetID;
        protected int mPercentValue = 0;
        protected bool mCalibrationEnabled = false;
        /// <summary>
        /// Shared between the timer callback and the main-thread read: it decides whether the poll
        /// timer keeps running.
        /// </summary>
        protected bool mContinue = true;
        /// <summary>
        /// Counts poll ticks; polling gives up after 30, roughly 30 seconds.
        /// </summary>
        protected int mProgressCheckCounter = 0;
    
        #endregion


        #region construction and destruction

        public CalibrationParametersViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService) : base(protocolService, eas3ActionService, broadcastService)
        {
            #region commands

            // Start does not check CanCalibrate. If the send fails, the controls stay disabled and
            // no polling begins.
            StartCommand = new Command(async () => {

                Device.BeginInvokeOnMainThread(() =>
                {
                    CalibrationEnabled = false;
                });
                if (await SendCommand(Settings.StartCommandID, "Start"))
                {
                    SetMessage(AppResource.PleaseWait);
                    await Task.Delay(750);
                    StartEngineProgressCheck(0, AppResource.SettingsEnabled);
                }

            });

            // "1" shows "+" and any other value shows "-". The new value is read back 750 ms after
            // a successful send, and the finally block re-enables the controls whatever the
            // outcome.
            CalibrationCommand = new Command<string>(async (string upDown) => {
                
                if(CanCalibrate(upDown, PercentValue))
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CalibrationEnabled = false;
                            SetMessage(upDown == "1" ? "+" : "-");
                        });
                        if (await SendCommand(Settings.CalibrationCommandID, "Calibration", null, upDown))
                        {
                            await Task.Delay(750);
                            await UpdateValue(Settings.GetCommandID);
                        }
                    }
                    finally
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CalibrationEnabled = true;
                        });
                    }
                }
                else
                {
                    SetMessage(AppResource.CalibrationNotPossible);
                }
            });

            EnterCommand = new Command(async () => {

                if (CanCalibrate("0", PercentValue))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CalibrationEnabled = false;
                    });
                    // Enter sends "1" and Reset sends "2" as their argument. Both wait for the
                    // value to reach 100, and the controls stay disabled after either check ends.
                    if (await SendCommand(Settings.EnterCommandID, "Enter", null, "1"))
                    {
                        SetMessage(AppResource.PleaseWait);
                        await Task.Delay(750);
                        StartEngineProgressCheck(100, AppResource.SettingsSaved);
                    }

                }
                else
                {
                    SetMessage(AppResource.CalibrationNotPossible);
                }
            });

            ResetCommand = new Command(async () => {

                if (CanCalibrate("0", PercentValue))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CalibrationEnabled = false;
                    });
                    if (await SendCommand(Settings.ResetCommandID, "Reset", null, "2"))
                    {
                        SetMessage(AppResource.PleaseWait);
                        await Task.Delay(750);
                        StartEngineProgressCheck(100, AppResource.SettingsResetted);
                    }

                }
                else
                {
                    SetMessage(AppResource.CalibrationNotPossible);
                }

            });

            #endregion

            // The initial message depends only on whether the current PIN level reaches the
            // service level.
            string message = Eas3Globals.CurrentPinLevel >= Eas3Constants.EAS3_PIN_SERVICE ? AppResource.SettingsEnabled : AppResource.SettingsDisabled;
            SetMessage(message);
        }

        #endregion


        #region properties

        public ICommand StartCommand { get; }
        public ICommand ResetCommand { get; }
        public ICommand CalibrationCommand { get; }
        public ICommand EnterCommand { get; }

        public CalibrationSettings Settings { get; private set; }

        public int PercentValue
        {
            get { return mPercentValue; }
            set { SetProperty(ref mPercentValue, value); }
        }

        public string FormattedValue
        {
            get { return mFormattedValue; }
            set { SetProperty(ref mFormattedValue, value); }
        }

        public string Name
        {
            get { return mName; }
            set { SetProperty(ref mName, value); }
        }

        public string StartID
        {
            get { return mStartID; }
            set { SetProperty(ref mStartID, value); }
        }

        public string ResetID
        {
            get { return mResetID; }
            set { SetProperty(ref mResetID, value); }
        }

        public bool CalibrationEnabled
        {
            get { return mCalibrationEnabled; }
            set { SetProperty(ref mCalibrationEnabled, value); }
        }

        #endregion


        #region methods

        protected override async Task InitStatusValues()
        {
            try
            {
                // The UI fields use null-conditional access because the dispatch can run before
                // the assertion. A missing setting makes the assertion throw, which is caught
                // below and shown as InternalError.
                Settings = Eas3Constants.AllCalibrationSettings.FirstOrDefault(s => s.Name == Name);

                Device.BeginInvokeOnMainThread(() =>
                {
                    CalibrationEnabled = false;
                    Title = Settings?.Title;
                    StartID = Settings?.StartID;
                    ResetID = Settings?.ResetID;
				});

				Settings.Should().NotBeNull("InitStatusValues: Calibration settings must be valid!");
                await UpdateValue(Settings.GetCommandID);

                await base.InitStatusValues();
            }
            catch(Exception e)
            {
                Message = AppResource.InternalError;
                mProtocolService.Add("InitStatusValues: initialization failed: " + e.Message + ".", Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Example: 42 sets PercentValue to 42 and FormattedValue to "42%", both on the main
        /// thread.
        /// </summary>
        protected void SetValue(int value)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                PercentValue = value;
                FormattedValue = String.Format("{0}%", value);
            });
        }

        protected bool CanCalibrate(string upDown, int currentValue)
        {
            return CalibrationEnabled;
        }

        /// <summary>
        /// A reply that is not an integer returns 0 and leaves the display unchanged. Because 0 is
        /// also the start check's target, such a reply ends a start check as reached.
        /// </summary>
        protected async Task<int> UpdateValue(int cmdID)
        {
            string buffer = await GetParameter(cmdID: cmdID);
            int value;
            if (Int32.TryParse(buffer, out value))
            {
                SetValue(value);
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Resets the shared counter and flag before starting the timer; each callback's return
        /// value decides whether the timer fires again.
        /// </summary>
        protected void StartEngineProgressCheck(int valueToReach, string message)
        {
            mProgressCheckCounter = 0;
            mContinue = true;

            if (valueToReach == 0)
            {
                Device.StartTimer(TimeSpan.FromSeconds(1), () => {

                    return HandleStartProgressCheck(valueToReach, message);
                });
            }
            else
            {
                Device.StartTimer(TimeSpan.FromSeconds(1), () => {

                    return HandleFinalProgressCheck(valueToReach, message);
                });
            }
        }

        /// <summary>
        /// Each tick dispatches an asynchronous read and returns mContinue at once, so the result
        /// may come from an earlier read. Example: the value hits 0 on the third read, mContinue
        /// becomes false, and a later tick returns false and stops the timer. On success the
        /// message is shown and the controls are enabled; on timeout CalibrationNotPossible is
        /// shown and they stay disabled.
        /// </summary>
        protected virtual bool HandleStartProgressCheck(int valueToReach, string message)
        {
            mProgressCheckCounter++;
            int value = 0;

            if (mContinue == true)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    value = await UpdateValue(Settings.GetCommandID);
                    bool reached = value == valueToReach;
                    mContinue = mProgressCheckCounter < 30 && !reached;

                    if (!mContinue)
                    {
                        SetMessage(reached ? message : AppResource.CalibrationNotPossible);
                        CalibrationEnabled = reached;
                    }
                });
            }

            return mContinue;
        }

        /// <summary>
        /// Same polling as the start check, but the controls are disabled when it ends. The message
        /// is the given one on success and ErrorWhileSettingParameter after 30 checks.
        /// </summary>
        protected virtual bool HandleFinalProgressCheck(int valueToReach, string message)
        {
            mProgressCheckCounter++;
            int value = 0;

            if (mContinue == true)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    value = await UpdateValue(Settings.GetCommandID);
                    bool reached = value == valueToReach;
                    mContinue = mProgressCheckCounter < 30 && !reached;

                    if (!mContinue)
                    {
                        CalibrationEnabled = false;
                        SetMessage(reached ? message : AppResource.ErrorWhileSettingParameter);
                    }
                });
            }

            return mContinue;
        }

        #endregion
    }
}
