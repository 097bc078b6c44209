/*
 * Drives the live burn-off chart page. Non-null broadcasts are copied into DiagramData and
 * BurningSteps on the main thread. Gui1 bundles drive the refill start and stop markers, a
 * blinking refill arrow and beeps. A background check resets the connection when the last
 * broadcast has expired. The "burning_start" message empties the chart and clears the heating
 * error flags. mResetSuccess links the listeners to the background check: it is false after a
 * reset and turns true once a broadcast or bundle arrives, which decides whether the next expiry
 * triggers another reset or only the reset hint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using FluentAssertions;
using Velmeto.Apps.EAS3.Resources;
using System.Collections.ObjectModel;

namespace Velmeto.Apps.EAS3
{
    public class BurnOffDiagramViewModel : ControlBaseViewModel
    {
        #region data

        /// <summary>
        /// Upper bound for the temperature axis; InitStatusValues replaces it with the heating-off
        /// temperature plus 100.
        /// </summary>
        protected int mMaxTemperature = 900;
        /// <summary>
        /// Axis interval, always 1, 5 or 10 as returned by CalculateInterval.
        /// </summary>
        protected int mInterval = 1;
        /// <summary>
        /// DateTime.MinValue means "no marker recorded"; BundleListener compares the refill
        /// timestamps against it to decide whether to place a new one.
        /// </summary>
        protected DateTime mRefillStart = DateTime.MinValue;
        protected bool mRefillStartVisible = false;
        protected DateTime mRefillStop = DateTime.MinValue;
        protected bool mRefillStopVisible = false;
        protected DateTime mRefillArrow = DateTime.MinValue;
        protected bool mRefillArrowVisible = false;
        protected IConnectService mConnectService = null;
        /// <summary>
        /// Null until the first reset; set to false when a reset is issued and to true by the first
        /// broadcast or bundle handled after it.
        /// </summary>
        protected bool? mResetSuccess = null;
        /// <summary>
        /// Time of the last connection reset; CanReset allows the next one only after a full
        /// minute.
        /// </summary>
        protected DateTime mResetTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Time the reset hint was last closed; ShowResetHint keeps it closed for one minute
        /// afterwards.
        /// </summary>
        protected DateTime mResetHintTimeStamp = DateTime.MinValue;
        public ICommand CloseResetHintCommand { get; set; }
        protected bool mResetHintOpen = false;
        /// <summary>
        /// Keeps the blink timer running; once false, the timer stops itself on its next tick.
        /// </summary>
        protected bool mArrowIndicatorActive = false;
        /// <summary>
        /// Set while a beep sequence is running or has run for the current arrow, so later bundles
        /// do not restart it; cleared when the arrow is hidden.
        /// </summary>
        protected bool mPlayingBeeps = false;
        protected bool mGridLines = false;
        /// <summary>
        /// Top of 24 matches the fallback used by GetStartPointMargin.
        /// </summary>
        protected Thickness mStartPointMargin = new Thickness(0, 24, 0, 0);

        #endregion

        #region construction and destruction

        /// <summary>
        /// Subscribes to the broadcast service's "burning_start" message so that each new burn
        /// starts with an empty chart, no steps and no grid lines.
        /// </summary>
        public BurnOffDiagramViewModel(IProtocolService protocolService, IEas3ActionService actionService, IEas3BroadcastService broadcastService, IConnectService connectService) : base(protocolService, actionService, broadcastService)
        {
            // create data
            DiagramData = new ObservableCollection<ChartPoint>();
            BurningSteps = new ObservableCollection<BurningStep>();

            // dependencies
            mConnectService = connectService;

            // messaging center
            MessagingCenter.Subscribe<Eas3BroadcastService, object>(this, "burning_start", (sender, arg) => {
                // The message may arrive off the UI thread, so the bound collections and flags are
                // changed through the main-thread dispatcher.
                Device.BeginInvokeOnMainThread(async () => {
                    DiagramData.Clear();
                    BurningSteps.Clear();
                    GridLines = false;

                    await Task.Delay(200);

                    // hide heating error banner
                    Eas3Globals.Eas3HeatingUpError = false;
                    Eas3Globals.Eas3HeatingError = false;
                    Eas3Globals.Eas3TooHotError = false;

                    await Task.Delay(200);

                    return;
                });
            });
        }

        #endregion

        #region properties

        public ObservableCollection<ChartPoint> DiagramData { get; private set; }

        public ObservableCollection<BurningStep> BurningSteps { get; private set; }

        public int MaxTemperature
        {
            get { return mMaxTemperature; }
            set { SetProperty(ref mMaxTemperature, value); }
        }

        public int Interval
        {
            get { return mInterval; }
            set { SetProperty(ref mInterval, value); }
        }

        public DateTime RefillStart
        {
            get { return mRefillStart; }
            set { SetProperty(ref mRefillStart, value); }
        }
        public bool RefillStartVisible
        {
            get { return mRefillStartVisible; }
            set { SetProperty(ref mRefillStartVisible, value); }
        }

        public DateTime RefillArrow
        {
            get { return mRefillArrow; }
            set { SetProperty(ref mRefillArrow, value); }
        }
        public bool RefillArrowVisible
        {
            get { return mRefillArrowVisible; }
            set { SetProperty(ref mRefillArrowVisible, value); }
        }

        public DateTime RefillStop
        {
            get { return mRefillStop; }
            set { SetProperty(ref mRefillStop, value); }
        }
        public bool RefillStopVisible
        {
            get { return mRefillStopVisible; }
            set { SetProperty(ref mRefillStopVisible, value); }
        }

        public bool ResetHintOpen
        {
            get { return mResetHintOpen; }
            set { SetProperty(ref mResetHintOpen, value); }
        }

        public bool GridLines
        {
            get { return mGridLines; }
            set { SetProperty(ref mGridLines, value); }
        }

        public Thickness StartPointMargin
        {
            get { return mStartPointMargin; }
            set { SetProperty(ref mStartPointMargin, value); }
        }

        #endregion

        #region methods

        public override void OnAppearing()
        {
            // DetectIpChange runs after the base handling on every appearance, and the margin is
            // recomputed from the current display.
            base.OnAppearing();

            DetectIpChange();

            StartPointMargin = GetStartPointMargin();
        }

        /// <summary>
        /// The heater bundle is read only outside the burning phase and only when the device is
        /// verified. In every other case MaxTemperature keeps its previous value. A failed read
        /// logs a warning and shows InternalError but still continues to the base initialisation.
        /// </summary>
        protected override async Task InitStatusValues()
        {
            // init max temperature
            if (Eas3Globals.BurningPhase == false && Eas3Globals.Eas3Verified == true)
            {
                // heater bundle
                var (result, values) = await mEas3ActionService.GetBundle(Eas3Constants.EAS3_BUNDLE_HEATER, Eas3Constants.EAS3_PIN_ENDUSER);

                if (result != Eas3Globals.RC_SUCCESS)
                {
                    this.mProtocolService.Add("InitStatusValues: Error getting heater bundle parameter, return code: '" + Eas3Globals.GetTextForRC(result) + "'.", Eas3Globals.PROT_WARN);
                    SetMessage(AppResource.InternalError);
                }
                else if (values.Count() > 8)
                {
                    // heating off temperature
                    var heatingOffTemperature = values.ElementAt(8);

                    // Example: a heating-off temperature of 850 gives an axis maximum of 950.
                    MaxTemperature = heatingOffTemperature + 100;
                }

                await Task.Delay(750);
            }

            GridLines = false;

            // hide door hint
            DoorHintOpen = false;

            await base.InitStatusValues();
        }

        protected override async Task BroadcastListener(Eas3BroadcastData data)
        {
            try
            {
                // The base listener runs first; a null broadcast then stops here and does not
                // count as reset success.
                await base.BroadcastListener(data);

                if (data == null)
                {
                    return;
                }

                // The chart, steps, interval and grid lines are all updated together on the main
                // thread, in the order the bindings see them.
                Device.BeginInvokeOnMainThread(async () => {
                    UpdateDiagramData(data);

                    // UpsertBurningSteps reports whether the step list changed shape. If it did,
                    // the bound collection is replaced; otherwise only the progress of the step
                    // given by SystemStatus is copied over.
                    var (needsUpdate, burningSteps) = BurningStep.UpsertBurningSteps(BurningSteps, data.SystemStatus, data.StepStartTime);

                    if (needsUpdate == true)
                    {
                        UpdateSteps(burningSteps);

                        await Task.Delay(200);
                    }
                    else
                    {
                        UpdateStep(burningSteps, data.SystemStatus);
                    }

                    Interval = CalculateInterval(data);
                    // Grid lines need the global setting plus more than two points, either in the
                    // chart already or in this broadcast's ChartPoints. ChartPoints is counted
                    // only when Values is not null.
                    GridLines = Eas3Globals.ShowGridLines && (DiagramData.Count() > 2 || (data.Values != null && data.ChartPoints.Count() > 2));
                });


                // Any non-null broadcast after a reset marks that reset as successful, so the next
                // expiry may reset again instead of only showing the hint.
                if (mResetSuccess != null && mResetSuccess == false)
                {
                    mResetSuccess = true;
                }

            }
            catch (Exception e)
            {
                // problem while updating chart
                mProtocolService.Add("Error updating chart: " + e.Message + "!", Eas3Globals.PROT_ERR);
            }
        }

        protected override async Task BundleListener(Eas3BundleData data)
        {

            // Only Gui1 bundles are handled here; every bundle still reaches the base listener at
            // the end.
            if (data != null && data is Eas3Gui1BundleData)
            {
                var bundle = data as Eas3Gui1BundleData;

                Device.BeginInvokeOnMainThread(async () => {
                    // The warning is handled only while BurnOffDiagramPage is the current page.
                    if (IsPage(nameof(BurnOffDiagramPage)) == true)
                    {
                        HandleWarning(bundle, Application.Current.RequestedTheme);
                    }

                    // Refill markers are touched only while Refill is positive; with Refill at 0
                    // the markers, arrow and beeps keep their current state.
                    if (bundle.Refill > 0)
                    {
                        // show arrow
                        var tooLateMinutes = DateTime.Now.AddMinutes(-3);
                        // The stop marker is placed three minutes in the past when the device
                        // reports a stop that has no recorded time yet.
                        RefillStartVisible = bundle.RefillStart;
                        RefillStopVisible = bundle.RefillStop;
                        if (bundle.RefillStop == true && RefillStop == DateTime.MinValue)
                        {
                            RefillStop = tooLateMinutes; // force visible
                        }
                        else
                        {
                            // A cleared flag removes its marker, while a set flag keeps the
                            // already recorded time, so the marker does not move on later bundles.
                            RefillStop = bundle.RefillStop == false ? DateTime.MinValue : RefillStop;
                        }
                        if (bundle.RefillStart == true && RefillStart == DateTime.MinValue)
                        {
                            // Example: if the first bundle carries both flags, stop becomes now−3
                            // min, which is later than now−8 min, so start becomes now−8 min and
                            // lands before stop. With only the start flag, stop is MinValue and
                            // start becomes now−3 min.
                            RefillStart = RefillStop > tooLateMinutes.AddMinutes(-5) ? tooLateMinutes.AddMinutes(-5) : tooLateMinutes; // force visible
                        }
                        else
                        {
                            RefillStart = bundle.RefillStart == false ? DateTime.MinValue : RefillStart;
                        }

                        // show and start arrow indicator
                        if (bundle.RefillStart == true && bundle.RefillStop == false && bundle.Refill > 2)
                        {
                            RefillArrowVisible = true;
                            RefillArrow = RefillStart.AddMinutes(2);
                            StartArrowIndicator();
                        }

                        // hide arrow
                        if (bundle.RefillStop == true || (bundle.RefillStart == false && bundle.RefillStop == false))
                        {
                            // Hiding also clears mPlayingBeeps, so the next arrow can beep again.
                            if (bundle.Refill > 2)
                            {
                                RefillArrowVisible = false;
                                RefillArrow = DateTime.MinValue;
                                mPlayingBeeps = false;

                                // stop arrow indicator
                                StopArrowIndicator();
                            }
                        }

                        if (RefillArrowVisible == true)
                        {
                            
                            if (bundle.Refill == 2 || bundle.Refill == 4)
                            {
                                if (mPlayingBeeps == false)
                                {
                                    // The flag is set before the first await, so bundles handled
                                    // during the roughly ten-second sequence of five beeps, two
                                    // seconds apart, skip it.
                                    mPlayingBeeps = true;
                                    for (int i = 1; i <= 5; i++) // 5 times
                                    {
                                        AudioService.Beep();
                                        await Task.Delay(2000);
                                    }
                                }
                            }

                        }
                    }

                    return;
                });


                // Same as in BroadcastListener: any Gui1 bundle after a reset counts as reset
                // success.
                if (mResetSuccess != null && mResetSuccess == false)
                {
                    mResetSuccess = true;
                }
            }


            await base.BundleListener(data);
        }

        protected override bool HandleBackgroundChecks()
        {
            try
            {
                // burning
                if (Eas3Globals.CurrentWlanMode == WlanMode.UserStation && Eas3Globals.LastBroadcast != null && Eas3Globals.LastBroadcast.IsExpired == true)
                {
                    if (CanReset() == true && Eas3Globals.BurningPhaseDuration > 60)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Example: a reset is issued and no data arrives. A minute later
                            // mResetSuccess is still false, so only the hint opens (unless it was
                            // closed within the last minute). No further reset happens until a
                            // broadcast or bundle sets mResetSuccess to true.
                            if (mResetSuccess != null && mResetSuccess == false)
                            {
                                if (ShowResetHint() == true)
                                {
                                    ResetHintOpen = true;
                                }
                            }
                            else
                            {
                                // The counters and timestamp are set before awaiting the reset, so
                                // the next check already sees the pending reset.
                                Eas3Globals.Eas3WlanResetCounter++;
                                Eas3Globals.Eas3ResetBroadcastCounter = 0;
                                Eas3Globals.Eas3ResetBundleCounter = 0;
                                mResetTimeStamp = DateTime.Now;
                                mResetSuccess = false;
                                await mConnectService.Reset();
                            }
                        });
                    }
                }
            }
            catch(Exception e)
            {
                mProtocolService.Add("Error while handling background checks: '" + e.Message + ".", Eas3Globals.PROT_ERR);
            }

            // The base checks run and decide the result whether or not a reset was attempted or
            // failed.
            return base.HandleBackgroundChecks();
        }

        /// <summary>
        /// Replaces the whole chart with the broadcast's condensed points. An exception part way
        /// through leaves only the points added so far and is logged.
        /// </summary>
        protected void UpdateDiagramData(Eas3BroadcastData data)
        {
            try
            {
                var chartPoints = data.CondensedChartPoints;

                DiagramData.Clear();

                foreach (var point in chartPoints)
                {
                    DiagramData.Add(point);
                }
            }
            catch (Exception e)
            {
                mProtocolService.Add("UpdateDiagramData: Error updating diagram data: " + e.Message + ".", Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Step 0 is ignored. The step must exist both in the upsert result and in the bound
        /// collection; otherwise nothing changes. The null assertion throws instead of returning.
        /// </summary>
        protected void UpdateStep(IList<BurningStep> burningSteps, int stepNO)
        {
            burningSteps.Should().NotBeNull();

            if (stepNO == 0)
            {
                return;
            }

            var listStep = burningSteps.FirstOrDefault(s => s.Step == stepNO);
            var itemStep = BurningSteps.FirstOrDefault(s => s.Step == stepNO);

            if(listStep != null && itemStep != null)
            {
                itemStep.ProgressValue = listStep.Percent;
            }
        }

        protected void UpdateSteps(IList<BurningStep> burningSteps)
        {
            burningSteps.Should().NotBeNull();

            try
            {
                BurningSteps.Clear();

                foreach (var burningStep in burningSteps)
                {
                    BurningSteps.Add(burningStep);
                }
            }
            catch (Exception e)
            {
                mProtocolService.Add("UpdateSteps: Error updating diagram data: " + e.Message + ".", Eas3Globals.PROT_ERR);
                // Clearing after a failure leaves an empty step list rather than a partly filled
                // one.
                BurningSteps.Clear();
            }
        }

        /// <summary>
        /// Example: the first chart point was 25 minutes ago, so minutes is 25 and the interval is
        /// 5. With an empty chart, the broadcast's TotalTime is used instead.
        /// </summary>
        protected int CalculateInterval(Eas3BroadcastData data)
        {
            // diagram axis starts after first base broadcast, not 20°C.
            double minutes = data.TotalTime.TotalMinutes;
            var diagramStartPoint = DiagramData.FirstOrDefault();
            if (diagramStartPoint != null)
            {
                minutes = (DateTime.Now - diagramStartPoint.TimeStamp).TotalMinutes;
            }

            // first 10 minutes interval = 1
            if (minutes < 10)
            {
                return 1;
            }
            // first hour interval = 5
            else if (minutes < 60)
            {
                return 5;
            }

            // more than an hour interval = 10
            return 10;
        }

        /// <summary>
        /// Returns true if no reset has happened yet or the last one is more than a minute old.
        /// </summary>
        protected bool CanReset()
        {
            if (mResetTimeStamp != DateTime.MinValue)
            {
                return DateTime.Now.AddMinutes(-1) > mResetTimeStamp;
            }
            return true;
        }

        /// <summary>
        /// Returns true if the hint was never closed or was closed more than a minute ago.
        /// </summary>
        protected bool ShowResetHint()
        {   
           if(mResetHintTimeStamp != DateTime.MinValue)
            {
                return DateTime.Now.AddMinutes(-1) > mResetHintTimeStamp;
            }
           return true;
        }

        protected override void PrepareCommands()
        {
            // Closing the hint records the time, so ShowResetHint keeps it from reopening for one
            // minute.
            CloseResetHintCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ResetHintOpen = false;
                    mResetHintTimeStamp = DateTime.Now;
                });
            });

            base.PrepareCommands();
        }

        /// <summary>
        /// Starts at most one one-second timer, which flips RefillArrowVisible on each tick. After
        /// StopArrowIndicator, the next tick sets the arrow hidden (false &amp;&amp; …) and returns
        /// false, which ends the timer.
        /// </summary>
        protected void StartArrowIndicator()
        {
            if (mArrowIndicatorActive == false)
            {
                // blink
                mArrowIndicatorActive = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                    Device.BeginInvokeOnMainThread(() => {
                        RefillArrowVisible = mArrowIndicatorActive && !RefillArrowVisible;
                    });

                    return mArrowIndicatorActive;
                });
            }
        }

        protected void StopArrowIndicator()
        {
            mArrowIndicatorActive = false;
        }

        /// <summary>
        /// Top margin by device type. Tablets use 23 on iOS and 28 elsewhere. Phones use 22 on iOS,
        /// and 28 on Android when height/width exceeds 2 (e.g. 2340/1080 ≈ 2.17); every other case
        /// keeps 24.
        /// </summary>
        protected Thickness GetStartPointMargin()
        {
            int top = 24;
            double ratio = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Width;

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                top = Device.RuntimePlatform == Device.iOS ? 23 : 28;
            }
            else
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    top = 22;
                }
                if (Device.RuntimePlatform == Device.Android && ratio > 2)
                {
                    top = 28;
                }
            }

            return new Thickness(0, top, 0, 0);
        }

        #endregion
 
    }
}
