/*
 * Serves as the shared base for page view models: it exposes bindable state for messages,
 * warnings, errors, the connection and throttle buttons and controller selection, and raises
 * PropertyChanged through SetProperty. The constructor subscribes to bundle and broadcast
 * messages, starts a repeating five-second check, and builds the images and commands. Bundles for
 * the active controller update static Eas3Globals members and then drive HandleThrottle and
 * HandleError on the main thread. State is also shared through Preferences keys such as the
 * per-controller address and name entries. Controller calls go through GetCommandResult, which the
 * parameter helpers wrap, and navigation goes through the Shell helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using FluentAssertions;

using Xamarin.Essentials;
using Xamarin.Forms;

using Velmeto.Apps.EAS3.Resources;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Base view model.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Every command is assigned in PrepareCommands, which the constructor calls, so these stay
        /// null only if a derived override leaves one unset.
        /// </summary>
        public ICommand ConnectedCommand { get; set; }
        public ICommand CloseWarningCommand { get; set; }
        public ICommand OpenErrorCommand { get; set; }
        public ICommand CloseErrorCommand { get; set; }
        public ICommand CloseDoorHintCommand { get; set; }
        public ICommand SelectControlCommand { get; set; }
        public ICommand SetControlCommand { get; set; }
        public ICommand AcceptIpChangeCommand { get; set; }

        /// <summary>
        /// Holds the selectable controller labels in the form "number.name", for example "2.Kessel
        /// B". LoadControls fills it and SetControlCommand parses the number back out of the chosen
        /// label.
        /// </summary>
        public ObservableCollection<string> Controls { get; private set; }

        public string Message
        {
            get { return mMessage; }
            set { SetProperty(ref mMessage, value); }
        }
        /// <summary>
        /// Holds the controller's current error text. HandleError overwrites it on every bundle,
        /// PlayErrorSound stops repeating once it is empty, and CloseErrorCommand uses it as the
        /// key in ClosedErrors.
        /// </summary>
        public string Errors
        {
            get { return mErrors; }
            set { SetProperty(ref mErrors, value); }
        }
        public bool IsBusy
        {
            get { return mIsBusy; }
            set { SetProperty(ref mIsBusy, value); }
        }
        public string Title
        {
            get { return mTitle; }
            set { SetProperty(ref mTitle, value); }
        }
        public ImageSource ConnectedButtonImage
        {
            get { return mConnectedButtonImage; }
            set { SetProperty(ref mConnectedButtonImage, value); }
        }
        public bool ConnectedEnabled
        {
            get { return mConnectedEnabled; }
            set { SetProperty(ref mConnectedEnabled, value); }
        }
        /// <summary>
        /// True while the connection icon should show the active variant. HandleBackgroundChecks
        /// recomputes it every five seconds from the connection state and the WLAN mode.
        /// </summary>
        public bool ConnectedActive
        {
            get { return mConnectedActive; }
            set { SetProperty(ref mConnectedActive, value); }
        }
        public bool WarningOpen
        {
            get { return mWarningOpen; }
            set { SetProperty(ref mWarningOpen, value); }
        }
        public bool ErrorOpen
        {
            get { return mErrorOpen; }
            set { SetProperty(ref mErrorOpen, value); }
        }
        /// <summary>
        /// Non-null while a warning condition is being shown. PlayWarningSound also reads it to
        /// decide whether to keep repeating the sound.
        /// </summary>
        public ImageSource WarningImage
        {
            get { return mWarningImage; }
            set { SetProperty(ref mWarningImage, value); }
        }
        public string WarningHeader
        {
            get { return mWarningHeader; }
            set { SetProperty(ref mWarningHeader, value); }
        }
        public ThrottleMode ThrottleMode
        {
            get { return mThrottleMode; }
            set { SetProperty(ref mThrottleMode, value); }
        }
        public bool HasThrottle
        {
            get { return mHasThrottle; }
            set { SetProperty(ref mHasThrottle, value); }
        }
        public ImageSource ThrottleButtonImage
        {
            get { return mThrottleButtonImage; }
            set { SetProperty(ref mThrottleButtonImage, value); }
        }
        public bool DoorHintOpen
        {
            get { return mDoorHintOpen; }
            set { SetProperty(ref mDoorHintOpen, value); }
        }
        public bool SelectControlOpen
        {
            get { return mSelectControlOpen; }
            set { SetProperty(ref mSelectControlOpen, value); }
        }
        public bool CanSelectControl
        {
            get { return mCanSelectControl; }
            set { SetProperty(ref mCanSelectControl, value); }
        }
        /// <summary>
        /// Mirrors Eas3Globals.ActiveEas3NO plus one. For example, controller index 0 is shown as
        /// 1.
        /// </summary>
        public int UIActiveControlNO
        {
            get { return mUIActiveControlNO; }
            set { SetProperty(ref mUIActiveControlNO, value); }
        }
        public bool IpChangeOpen
        {
            get { return mIpChangeOpen; }
            set { SetProperty(ref mIpChangeOpen, value); }
        }
        public string PreviousIP
        {
            get { return mPreviousIP; }
            set { SetProperty(ref mPreviousIP, value); }
        }
        public string NewIP
        {
            get { return mNewIP; }
            set { SetProperty(ref mNewIP, value); }
        }

        #endregion

        #region SetProperty

        /// <summary>
        /// Sets a property backing store with the provided value.
        /// </summary>
        /// <returns><c>true</c>, if property was set, <c>false</c> otherwise.</returns>
        /// <param name="backingStore">Backing store.</param>
        /// <param name="value">Value.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="onChanged">On changed.</param>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action? onChanged = null)
        {
            // Unchanged values return early, so no PropertyChanged is raised. Setting Message to
            // "" when it is already "" notifies nobody.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            // The store is written before the callbacks run, so handlers see the new value when
            // they read the property.
            backingStore = value;
            try
            {
                // onChanged runs first. If it throws, the catch below skips PropertyChanged, and
                // the method still returns true because the store was already changed.
                onChanged?.Invoke();
                OnPropertyChanged(propertyName);
            }
            catch (Exception)
            {
            }
            // Returns true whenever the value differed, even if a handler threw.
            return true;
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers yet, for example before a page binds, the call does nothing.
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Member

        /// <summary>
        /// Message timing: mLastMessage is stamped by SetMessage. DateTime.MinValue makes
        /// IsMessageExpired report true at once.
        /// </summary>
        protected string mMessage = string.Empty;
        protected string mErrors = string.Empty;
        protected DateTime mLastMessage = DateTime.MinValue;
        protected bool mIsBusy;
        /// <summary>
        /// Log sink used by every catch block and for the debug and info traces in this class.
        /// </summary>
        protected IProtocolService mProtocolService;
        protected string mTitle = string.Empty;
        protected bool mConnectedEnabled;
        /// <summary>
        /// Starts as true, so the first background check sees a change when the device turns out to
        /// be disconnected.
        /// </summary>
        protected bool mConnectedActive = true;
        /// <summary>
        /// Set by the theme-change handler and consumed by HandleBackgroundChecks, which forces the
        /// connection images to reload once and then clears it.
        /// </summary>
        protected bool mThemeChange;
        /// <summary>
        /// Caches the WLAN mode text whose active connection images are loaded.
        /// LoadActiveConnectedImages compares against it to avoid reloading.
        /// </summary>
        protected string mLastWlanMode = string.Empty;
        protected bool mWarningOpen;
        protected bool mErrorOpen;
        /// <summary>
        /// These four flags remember which warning conditions HandleWarning has already announced,
        /// so a condition that persists across bundles opens the dialog only once.
        /// </summary>
        protected bool mDoorOpenError;
        protected bool mHeatingUpError;
        protected bool mHeatingError;
        protected bool mTooHotError;
        /// <summary>
        /// Time of the last opened warning. IsWarningExpired uses it to close the dialog after
        /// sixty seconds.
        /// </summary>
        protected DateTime mLastWarning = DateTime.MinValue;
        /// <summary>
        /// Sound counters count plays in the current series; both Start methods reset them to 1 and
        /// both Play methods stop the series at 5.
        /// </summary>
        protected int mErrorSoundCounter;
        protected int mWarningSoundCounter;
        protected string mWarningHeader = string.Empty;

        protected ThrottleMode mThrottleMode;
        /// <summary>
        /// The throttle mode whose images were last loaded, compared in LoadActiveThrottleImages.
        /// </summary>
        protected ThrottleMode mLastThrottleMode;
        protected bool mHasThrottle;
        protected bool mDoorHintOpen;

        protected bool mSelectControlOpen;
        protected bool mCanSelectControl;
        protected int? mActiveControlNO;
        protected int mUIActiveControlNO = 1;   // is one-based!
        protected bool mIpChangeOpen;
        protected string mPreviousIP = string.Empty;
        protected string mNewIP = string.Empty;

        protected IEas3ActionService mEas3ActionService;

        #region Button images

        protected ImageSource? mWarningImage;
        protected ImageSource? mHeatingUpDarkWarningImage;
        protected ImageSource? mHeatingDarkWarningImage;
        protected ImageSource? mTooHotDarkWarningImage;
        protected ImageSource? mDoorOpenDarkWarningImage;
        protected ImageSource? mHeatingUpLightWarningImage;
        protected ImageSource? mHeatingLightWarningImage;
        protected ImageSource? mTooHotLightWarningImage;
        protected ImageSource? mDoorOpenLightWarningImage;

        protected ImageSource? mConnectedButtonImage;
        protected ImageSource? mConnectedLight;
        protected ImageSource? mConnectedDark;
        protected ImageSource? mConnectedLightActive;
        protected ImageSource? mConnectedDarkActive;

        protected ImageSource? mThrottleButtonImage;
        protected ImageSource? mThrottleLight;
        protected ImageSource? mThrottleDark;

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// The virtual calls below run inside this base constructor, so an override in a derived
        /// class runs before that class's own constructor body.
        /// </summary>
        public BaseViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService)
        {
            mProtocolService = protocolService;
            mEas3ActionService = eas3ActionService;
            // ConnectedEnabled already defaults to false, so SetProperty sees no change here and
            // raises no event.
            ConnectedEnabled = false;
            Controls = new ObservableCollection<string>();

            // Each handler awaits the listener and logs any exception, so one bad message does not
            // stop later messages from being handled.
            MessagingCenter.Subscribe<Eas3BroadcastService, Eas3BundleData>(this, "bundle",
                async (sender, arg) =>
                {
                    try
                    {
                        await BundleListener(arg);
                    }
                    catch (Exception e)
                    {
                        mProtocolService.Add($"BaseViewModel: Error while processing bundle data: {e.Message}.", Eas3Globals.PROT_ERR);
                    }
                });
            MessagingCenter.Subscribe<Eas3BroadcastService, Eas3BroadcastData>(this, "broadcast",
                async (sender, arg) =>
                {
                    try
                    {
                        await BroadcastListener(arg);
                    }
                    catch (Exception e)
                    {
                        mProtocolService.Add($"BaseViewModel: Error while processing broadcast data: {e.Message}.", Eas3Globals.PROT_ERR);
                    }
                });

            // The first timer tick comes five seconds later, after the images and commands below
            // exist.
            StartBackgroundChecks();
            PrepareAllButtonImages();
            PrepareCommands();

            // The handler may fire off the main thread. Work is queued to it, and mThemeChange
            // asks the next background check to reload the connection images as well.
            Application.Current.RequestedThemeChanged += (s, a) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    mThemeChange = true;
                    PrepareForTheme(Application.Current.RequestedTheme);
                });
            };
        }

        #endregion

        #region Lifecycle handling

        /// <summary>
        /// This is the lifecycle method.<br>
        /// It will be called, when the page is left and allows to unsubscribe to events.
        /// </summary>
        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// This is the lifecycle method.<br>
        /// It will be called, when the page is shown and allows to subscribe to events.
        /// </summary>
        public virtual void OnAppearing()
        {
            // Runs on a worker thread. InitStatusValues then queues its actual work to the main
            // thread.
            Task.Run(() => InitStatusValues());
        }

        #endregion

        #region Event listening

        protected virtual async Task BundleListener(Eas3BundleData data)
        {
            // Only bundles of the Eas3Gui1BundleData type that belong to the currently selected
            // controller are taken. Bundles from other controllers are ignored, although any
            // bundle at all marks the system as verified only when it passes this check.
            if ((data != null) && (data is Eas3Gui1BundleData) && (data.Eas3NO == Eas3Globals.ActiveEas3NO))
            {
                Eas3Gui1BundleData bundle = data as Eas3Gui1BundleData;

                // These shared values are written on the calling thread, before the UI work is
                // queued.
                Eas3Globals.Eas3HeaterTemp = bundle.Temperature;
                Eas3Globals.Eas3Verified = true;
                Eas3Globals.Eas3DoorOpen = bundle.DoorOpen;
                Eas3Globals.Eas3ParamVersion = bundle.ParamVersion;
                Eas3Globals.CurrentHeaterNO = bundle.HeaterNO;

                // Throttle and error handling change bound properties, so they run on the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    HandleThrottle(bundle);
                    HandleError(bundle);
                });
            }
            // Awaiting a zero delay only gives the async method an await; the filtered work above
            // is already done or queued.
            await Task.Delay(0);
        }

        protected virtual async Task BroadcastListener(Eas3BroadcastData data)
        {
            // Unlike bundles, broadcasts are not filtered by controller number. Any non-null
            // broadcast overwrites the shared address and status, which DetectIpChange later
            // compares against the stored address.
            if (data != null)
            {
                Eas3Globals.Eas3Verified = true;
                Eas3Globals.Eas3Status = data.SystemStatus;
                Eas3Globals.Eas3Ip = data.IpAddressPart;
                Eas3Globals.LastBroadcast = data;
                Eas3Globals.Eas3Address = data.IpAddress;
            }
            await Task.Delay(0);
        }

        #endregion

        #region Message and warning handling

        public void SetMessage(string message)
        {
            // The comparison reads Message on the calling thread, while the assignment is queued
            // to the main thread. The timestamp is updated at once, so the ten-second expiry
            // counts from this call.
            if (Message != message)
            {
                mLastMessage = DateTime.Now;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Message = message;
                });

            }
        }

        protected bool IsMessageExpired()
        {
            // A message stamped at time t is expired from t plus just over ten seconds. Checked
            // every five seconds, it disappears between ten and fifteen seconds after it was set.
            return mLastMessage < DateTime.Now.AddSeconds(-10);
        }

        protected bool IsWarningExpired()
        {
            // Same rule with sixty seconds. A warning opened at time t is closed by a background
            // check between sixty and sixty-five seconds later.
            return mLastWarning < DateTime.Now.AddSeconds(-60);
        }

        protected void ClearMessage()
        {
            // Resetting to MinValue keeps later checks reporting expired; clearing an already
            // empty Message raises no event.
            mLastMessage = DateTime.MinValue;
            Message = string.Empty;
        }

        protected void StartBackgroundChecks()
        {
            // Returning true from the callback keeps this Xamarin.Forms timer repeating every five
            // seconds for as long as the app runs.
            Device.StartTimer(TimeSpan.FromSeconds(5), () => 
            {
                return HandleBackgroundChecks();
            });
        }

        protected virtual bool HandleBackgroundChecks()
        {
            // All checks touch bound properties, so they run on the main thread. The method itself
            // returns immediately.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (IsMessageExpired())
                {
                    ClearMessage();
                }
                if (IsWarningExpired())
                {
                    WarningOpen = false;
                }

                // The previous value is kept so the icon is rebuilt only when the state actually
                // flips.
                bool connected = ConnectedActive;
                string currentWlanModeText = Eas3Globals.GetWlanModeText(Eas3Globals.CurrentWlanMode);
                // Connected counts as active either with a live connection or when the WLAN mode
                // is one of the two access-point modes.
                ConnectedActive = Eas3Globals.IsConnected || Eas3Globals.CurrentWlanMode == WlanMode.ServiceAP || Eas3Globals.CurrentWlanMode == WlanMode.UserAP;
                // The icon is rebuilt on a state flip, a changed WLAN mode text, or a pending
                // theme change. Otherwise the cached image stays.
                if ((connected != ConnectedActive) || (currentWlanModeText != mLastWlanMode) || mThemeChange)
                {
                    // A theme change forces the active images to reload; a mode change reloads
                    // them because the text differs from mLastWlanMode.
                    LoadActiveConnectedImages(mThemeChange);
                    ConnectedButtonImage = ToggleButtonUI(ConnectedActive, mConnectedLight!, mConnectedDark!, mConnectedLightActive!, mConnectedDarkActive!);
                    mThemeChange = false;
                }

                Preferences.Get("PrefMultipleControls", false);
            });
            // Always true, so the timer never stops.
            return true;
        }

        protected void StartErrorSounds()
        {
            // The shared flag prevents a second timer while a series is running. A call during a
            // running series does nothing.
            if (!Eas3Globals.PlayingErrorSound)
            {
                AudioService.Error();
                mErrorSoundCounter = 1;
                Eas3Globals.PlayingErrorSound = true;
                // Trace: one sound now with the counter at 1, then one per minute. The ticks raise
                // the counter to 2, 3, 4 and 5, and the tick reaching 5 returns false. That gives
                // at most five sounds over four minutes, ending earlier if Errors becomes empty.
                Device.StartTimer(TimeSpan.FromMinutes(1), () =>
                {
                    return PlayErrorSound();
                });
            }
        }

        protected bool PlayErrorSound()
        {
            AudioService.Error();
            mErrorSoundCounter += 1;
            // Clearing the flag here lets the next StartErrorSounds begin a new series.
            Eas3Globals.PlayingErrorSound = mErrorSoundCounter < 5 && !string.IsNullOrEmpty(Errors);
            return Eas3Globals.PlayingErrorSound;
        }

        protected void StartWarningSounds()
        {
            if (!Eas3Globals.PlayingWarningSound)
            {
                // Warning series follow the same timing as errors and play the same
                // AudioService.Error sound.
                AudioService.Error();
                mWarningSoundCounter = 1;
                Eas3Globals.PlayingWarningSound = true;
                Device.StartTimer(TimeSpan.FromMinutes(1), () =>
                {
                    return PlayWarningSound();
                });
            }
        }

        protected bool PlayWarningSound()
        {
            AudioService.Error();
            mWarningSoundCounter += 1;
            // The series continues only while a warning image is set, so clearing the warning ends
            // it at the next tick.
            Eas3Globals.PlayingWarningSound = mWarningSoundCounter < 5 && WarningImage != null;
            return Eas3Globals.PlayingWarningSound;
        }

        /// <summary>
        /// Checks four conditions in a fixed order: door open, heating up, heating, too hot. The
        /// first one that is newly raised opens the dialog and returns, so the others are handled
        /// on a later call. The theme picks the light or dark image variant.
        /// </summary>
        protected void HandleWarning(Eas3Gui1BundleData data, OSAppTheme theme)
        {
            // The FluentAssertions check throws on a null bundle, before the try block, so the
            // caller receives that exception.
            data.Should().NotBeNull("HandleWarning: Bundle data must be valid!");

            try
            {
                mProtocolService.Add($"Warnung prüfen: 'Zu heiß' bereits erkannt: {mTooHotError}, 'Zu heiß' gesetzt: {data.TooHotError}, Dialog angezeigt: {WarningOpen}, Bild gesetzt: {!WarningImage?.IsEmpty}", Eas3Globals.PROT_DBG);
                // While a warning is open, nothing is re-evaluated and the flags stay as they are
                // until the dialog closes.
                if (WarningOpen)
                {
                    return;
                }
                // Newly raised: show the image, open the dialog, start the expiry clock and
                // sounds, and remember the condition so the next bundle does not reopen it.
                if (data.DoorOpenError && !mDoorOpenError)
                {
                    WarningImage = GetWarningImage(mDoorOpenLightWarningImage!, mDoorOpenDarkWarningImage!, theme);
                    WarningOpen = true;
                    WarningHeader = AppResource.DoorOpen;
                    mLastWarning = DateTime.Now;
                    Eas3Globals.Eas3DoorOpenError = true;
                    mDoorOpenError = true;
                    mProtocolService.Add($"'Tür offen' Fehler erkannt und angezeigt. Bild gesetzt: {!WarningImage?.IsEmpty}", Eas3Globals.PROT_INF);
                    StartWarningSounds();
                    return;
                }
                else if (data.DoorOpenError && WarningImage == null)
                {
                    WarningImage = GetWarningImage(mDoorOpenLightWarningImage!, mDoorOpenDarkWarningImage!, theme);
                    mProtocolService.Add($"'Tür offen' Fehler neu angezeigt. Bild gesetzt: {!WarningImage?.IsEmpty}", Eas3Globals.PROT_INF);
                }
                // When the condition clears, the flag is reset so a later occurrence counts as new
                // again, and the shared WarningImage is emptied.
                if (!data.DoorOpenError && mDoorOpenError)
                {
                    mDoorOpenError = false;
                    WarningImage = null;
                    mProtocolService.Add("'Tür offen' Fehler zurückgesetzt.", Eas3Globals.PROT_INF);
                }

                // Heating-up follows the same three steps as the door check above: raise, restore
                // the image, clear.
                if (data.HeatingUpError && !mHeatingUpError)
                {
                    WarningImage = GetWarningImage(mHeatingUpLightWarningImage!, mHeatingUpDarkWarningImage!, theme);
                    WarningOpen = true;
                    WarningHeader = AppResource.HeatingUpError;
                    mLastWarning = DateTime.Now;
                    Eas3Globals.Eas3HeatingUpError = true;
                    mHeatingUpError = true;
                    StartWarningSounds();
                    return;
                }
                else if (data.HeatingUpError && WarningImage == null)
                {
                    WarningImage = GetWarningImage(mHeatingUpLightWarningImage!, mHeatingUpDarkWarningImage!, theme);
                }
                if (!data.HeatingUpError && mHeatingUpError)
                {
                    mHeatingUpError = false;
                    WarningImage = null;
                }

                // Heating follows the same pattern.
                if (data.HeatingError && !mHeatingError)
                {
                    WarningImage = GetWarningImage(mHeatingLightWarningImage!, mHeatingDarkWarningImage!, theme);
                    WarningOpen = true;
                    WarningHeader = AppResource.HeatingError;
                    mLastWarning = DateTime.Now;
                    Eas3Globals.Eas3HeatingError = true;
                    mHeatingError = true;
                    StartWarningSounds();
                    return;
                }
                else if (data.HeatingError && WarningImage == null)
                {
                    WarningImage = GetWarningImage(mHeatingLightWarningImage!, mHeatingDarkWarningImage!, theme);
                }
                if (!data.HeatingError && mHeatingError)
                {
                    mHeatingError = false;
                    WarningImage = null;
                }

                // Too hot follows the same pattern and is the last to be checked, so it opens only
                // when none of the earlier three was newly raised in this call.
                if (data.TooHotError && !mTooHotError)
                {
                    WarningImage = GetWarningImage(mTooHotLightWarningImage!, mTooHotDarkWarningImage!, theme);
                    WarningOpen = true;
                    WarningHeader = AppResource.TooHotError;
                    mLastWarning = DateTime.Now;
                    Eas3Globals.Eas3TooHotError = true;
                    mTooHotError = true;
                    mProtocolService.Add($"'Zu heiß' Fehler erkannt und angezeigt. Bild gesetzt: {!WarningImage?.IsEmpty}", Eas3Globals.PROT_INF);
                    StartWarningSounds();
                    return;
                }
                else if (data.TooHotError && WarningImage == null)
                {
                    WarningImage = GetWarningImage(mTooHotLightWarningImage!, mTooHotDarkWarningImage!, theme);
                    mProtocolService.Add($"'Zu heiß' Fehler neu angezeigt. Bild gesetzt: {!WarningImage?.IsEmpty}", Eas3Globals.PROT_INF);
                }
                if (!data.TooHotError && mTooHotError)
                {
                    mTooHotError = false;
                    WarningImage = null;
                    mProtocolService.Add("'Zu heiß' Fehler zurückgesetzt.", Eas3Globals.PROT_INF);
                }
            }
            catch (Exception e)
            {
                mProtocolService.Add($"HandleWarning: Failed: {e.Message}!", Eas3Globals.PROT_ERR);
            }
        }

        protected virtual void HandleError(Eas3Gui1BundleData bundle)
        {
            // Asserted outside the try block, so a null bundle throws to the caller instead of
            // being logged.
            bundle.Should().NotBeNull("HandleError: Bundle data must be valid!");

            try
            {
                string currentErrors = bundle.ErrorsAsText!;
                // New means non-empty and different from the stored text, compared before Errors
                // is overwritten below. The previous Errors value must be read first.
                bool newErrorOccured = !string.IsNullOrEmpty(currentErrors) && (Errors != currentErrors);
                // ClosedErrors is keyed by the full error text, so a text the user already closed
                // is recognised later. Example: close "E1", Errors becomes "", and a later "E1"
                // counts as new but closed, so it is only logged.
                bool errorClosed = Eas3Globals.ClosedErrors.ContainsKey(currentErrors) && Eas3Globals.ClosedErrors[currentErrors];

                // Always overwritten, including with "" when the controller reports no errors,
                // which also stops a running error sound series.
                Errors = currentErrors;
                if (newErrorOccured)
                {
                    if (errorClosed)
                    {
                        mProtocolService.Add($"Fehler '{currentErrors}' wurde bereits geschlossen und wird ignoriert.", Eas3Globals.PROT_INF);
                    }
                    else
                    {
                        StartErrorSounds();
                        // Sounds start on every new error, but the popup opens only on the
                        // BurnOffDiagramPage. The log line is written on other pages too.
                        if (!ErrorOpen)
                        {
                            if (IsPage("BurnOffDiagramPage"))
                            {
                                ErrorOpen = true;
                            }
                            mProtocolService.Add($"Neue Fehler erkannt und Popup angezeigt: {Errors}.", Eas3Globals.PROT_INF);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                mProtocolService.Add($"HandleError: Failed: {e.Message}!", Eas3Globals.PROT_ERR);
            }
        }

        #endregion

        #region EA-S3 handling

        /// <summary>
        /// Inits the status values from EAsystem.
        /// </summary>
        protected virtual async Task InitStatusValues()
        {
            try
            {
                // The try block covers only queuing this lambda. The lambda runs later on the main
                // thread, outside it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The throttle is queried only outside the burning phase and after a bundle or
                    // broadcast has verified the controller.
                    if (!Eas3Globals.BurningPhase && Eas3Globals.Eas3Verified)
                    {
                        HasThrottle = await GetHasThrottle();
                    }
                    bool selectControl = Preferences.Get("PrefMultipleControls", false);
                    // Controller selection needs both the multiple-controls preference and the
                    // BurnOffDiagramPage being shown.
                    CanSelectControl = selectControl && IsPage("BurnOffDiagramPage");
                    UIActiveControlNO = Eas3Globals.ActiveEas3NO + 1;
                });

                // The awaited task is already complete; the real work runs when the main thread
                // picks up the lambda above.
                await Task.CompletedTask;
            }
            catch (Exception e)
            {
                mProtocolService.Add($"Error while getting throttle infos: {e.Message}.", Eas3Globals.PROT_ERR);
            }
        }

        #endregion

        #region Page handling

        protected void RouteToPage(string name, bool absolute = false, string parameters = null, int delay = 0, bool hasPhonePage = false)
        {
            // The check uses the name as given, before the phone suffix, absolute prefix or query
            // are added.
            if (IsPage(name))
            {
                SetMessage(AppResource.IsCurrentPage);
                return;
            }

            // Trace: "Settings" with hasPhonePage on a phone becomes "SettingsPhone". If absolute
            // or a top-level Shell item has that route, it becomes "//SettingsPhone". With
            // parameters "id=3" the result is "//SettingsPhone?id=3".
            if (hasPhonePage && (Device.Idiom == TargetIdiom.Phone))
            {
                name += "Phone";
            }
            // The "//" prefix is added when absolute is requested or when the name matches a
            // top-level Shell item route.
            if (absolute || Shell.Current?.Items.Any(i => i.Route == name) == true)
            {
                name = "//" + name;
            }
            if (!string.IsNullOrEmpty(parameters))
            {
                name = $"{name}?{parameters}";
            }

            // Navigation runs on the main thread after an optional delay in milliseconds. Failures
            // are logged with the final route string.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (delay > 0)
                    {
                        await Task.Delay(delay);
                    }
                    await Shell.Current.GoToAsync(name);
                }
                catch (Exception e)
                {
                    mProtocolService.Add($"Error routing to page '{name}': {e.Message}.", Eas3Globals.PROT_ERR);
                }
            });
        }

        protected Page GetCurrentPage()
        {
            // Walks Shell item to section and asks the section for its presented page. It returns
            // null as soon as any step is missing or the section does not implement
            // IShellSectionController.
            return (Shell.Current?.CurrentItem?.CurrentItem as IShellSectionController)?.PresentedPage;
        }

        protected bool IsPage(string pageName)
        {
            string activePageName = GetCurrentPage()?.GetType().Name;
            // Compares the exact runtime type name, so a derived page class with another name does
            // not match.
            return activePageName != null && activePageName == pageName;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Create all needed commands and specify corresponding methods.
        /// </summary>
        protected virtual void PrepareCommands()
        {
            // Empty action; derived classes may override PrepareCommands to assign their own.
            ConnectedCommand = new Command(() =>
            {
            });

            SelectControlCommand = new Command(() =>
            {
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Controls are loaded only while the list is empty. A filled list is reused as
                    // it is, and the ControlsChanged flag is cleared after loading.
                    if (Controls.Count == 0)
                    {
                        await LoadControls();
                        Eas3Globals.ControlsChanged = false;
                    }
                });
                // The popup is opened by a separate queued action, not after awaiting the load.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SelectControlOpen = true;
                });
            });
            SetControlCommand = new Command<string>(async (label) =>
            {
                // Labels must contain a dot, as LoadControls builds them. An invalid label only
                // shows a message and leaves the popup open.
                if (string.IsNullOrEmpty(label) || (label.IndexOf(".") < 0))
                {
                    SetMessage(string.Format(AppResource.ErrorWhileChangingControl, label));
                    return;
                }

                // Trace: "2.Kessel B" gives uiNO 2, controller index 1, and the key
                // "PrefControlAddress2". Only the first part is used, so dots inside the name are
                // harmless. int.Parse throws FormatException if that part is not a number.
                string[] elements = label.Split('.');
                int uiNO = int.Parse(elements[0]);
                int easNO = uiNO - 1;
                string address = Preferences.Get("PrefControlAddress" + uiNO, null) ?? string.Empty;
                // Without a stored address for the chosen controller, nothing is switched and an
                // error message names the number.
                if (!string.IsNullOrEmpty(address))
                {
                    // get easNO of new controller and make sure the address points to the correct controller
                    ( int rc, int changedEas3NO ) = await mEas3ActionService.GetEas3NO( IPAddress.Parse(address ));
                    // The switch is confirmed only when the controller at the stored address
                    // answers successfully with the expected index. Then the shared index, the
                    // shared address and the UI number all change together.
                    if( ( rc == Eas3Globals.RC_SUCCESS ) && ( changedEas3NO == easNO ) )
                    {
                        SetMessage(string.Format(AppResource.ChangedToControl, uiNO));
                        Eas3Globals.ActiveEas3NO = easNO;
                        Eas3Globals.Eas3Address = IPAddress.Parse(address);
                        UIActiveControlNO = uiNO;
                    }
                    else
                    {
                        // Otherwise the index and UI number still switch, but the shared address
                        // keeps its old value. One minute later DetectIpChange compares the stored
                        // address with the address learned from broadcasts since then.
                        Eas3Globals.ActiveEas3NO = easNO;
                        UIActiveControlNO = uiNO;

                        // that did not work, so lets wait so that heezrd has a chance to detect the new IP address
                        Device.StartTimer(TimeSpan.FromMinutes(1), () =>
                        {
                            // Returning false runs this timer callback only once.
                            DetectIpChange();
                            return false;
                        });
                    }
                }
                else
                {
                    SetMessage(string.Format(AppResource.ErrorWhileChangingControl, uiNO));
                }
                // Reached in both address cases, so the popup closes whether or not the switch was
                // confirmed.
                SelectControlOpen = false;
            });
            CloseWarningCommand = new Command(async () =>
            {
                // The controller's errors are cleared first. The warning dialog closes even if
                // that call fails, in which case an internal-error message is shown.
                int rc = await mEas3ActionService.ClearEasErrors();
                if (rc != Eas3Globals.RC_SUCCESS)
                {
                    SetMessage(AppResource.InternalError);
                }
                else
                {
                    mProtocolService.Add("Fehler zurückgesetzt.", Eas3Globals.PROT_INF);
                }
                WarningOpen = false;
            });

            OpenErrorCommand = new Command(() =>
            {
                ErrorOpen = true;
            });
            AcceptIpChangeCommand = new Command(() =>
            {
                IpChangeOpen = false;
                AcceptIpChange();
            });
            CloseErrorCommand = new Command(async () =>
            {
                // The text is marked as closed before the controller is asked to clear, so
                // HandleError ignores it from now on even if clearing fails. Only on success is
                // Errors emptied; the popup closes either way.
                Eas3Globals.ClosedErrors[Errors] = true;
                int rc = await mEas3ActionService.ClearEasErrors();
                if (rc != Eas3Globals.RC_SUCCESS)
                {
                    SetMessage(AppResource.InternalError);
                }
                else
                {
                    Errors = string.Empty;
                }
                ErrorOpen = false;
            });
            CloseDoorHintCommand = new Command(() =>
            {
                Eas3Globals.DoorHintClosed = true;
            });
        }

        #endregion

        #region UI handling

        protected virtual void PrepareAllButtonImages()
        {
            // The inactive connection images don't depend on the WLAN mode, so they are loaded
            // once here.
            mConnectedLight = GetImageFromResource("brh-verbindung-not-light");
            mConnectedDark = GetImageFromResource("brh-verbindung-not-dark");
            ConnectedActive = Eas3Globals.IsConnected;
            // The active images are force-loaded only when connected; otherwise they load only if
            // the mode text differs from the cached one.
            LoadActiveConnectedImages(ConnectedActive);
            // This assigns the backing field directly, so no PropertyChanged is raised for
            // ConnectedButtonImage here.
            mConnectedButtonImage = ToggleButtonUI(ConnectedActive, mConnectedLight!, mConnectedDark!, mConnectedLightActive!, mConnectedDarkActive!);

            mHeatingUpDarkWarningImage = GetImageFromResource("brh-anheizfehler-dark");
            mHeatingDarkWarningImage = GetImageFromResource("brh-heizfehler-dark");
            mTooHotDarkWarningImage = GetImageFromResource("brh-ofen-heiss-dark");
            mDoorOpenDarkWarningImage = GetImageFromResource("brh-tuer-offen-dark");
            mHeatingUpLightWarningImage = GetImageFromResource("brh-anheizfehler-light");
            mHeatingLightWarningImage = GetImageFromResource("brh-heizfehler-light");
            mTooHotLightWarningImage = GetImageFromResource("brh-ofen-heiss-light");
            mDoorOpenLightWarningImage = GetImageFromResource("brh-tuer-offen-light");
        }

        protected void LoadActiveConnectedImages(bool force = false)
        {
            string currentWlanModeText = Eas3Globals.GetWlanModeText(Eas3Globals.CurrentWlanMode);
            // The WLAN mode text is a file-name suffix, so each mode has its own active images.
            // They are reloaded only when forced or when the mode text changes.
            if (force || (currentWlanModeText != mLastWlanMode))
            {
                mConnectedLightActive = GetImageFromResource("brh-verbindung-light", currentWlanModeText);
                mConnectedDarkActive = GetImageFromResource("brh-verbindung-dark", currentWlanModeText);
                mLastWlanMode = currentWlanModeText;
            }
        }

        protected void LoadActiveThrottleImages(ThrottleMode mode, bool force = false)
        {
            // HandleThrottle always passes force, so the images are reloaded on each mode change
            // it detects.
            if (force || (mode != mLastThrottleMode))
            {
                // As with the connection images, the mode text becomes the resource suffix.
                string modeText = Eas3Globals.GetThrottleModeAsText(mode);
                mThrottleLight = GetImageFromResource("brh-drosselklappe-light", modeText);
                mThrottleDark = GetImageFromResource("brh-drosselklappe-dark", modeText);
                mLastThrottleMode = ThrottleMode;
            }
        }


        protected ImageSource? GetImageFromResource(string name, string? apType = null)
        {
            try
            {
                // The assertion throws inside the try block, so an empty name is logged and yields
                // null like any load failure.
                name.Should().NotBeNullOrEmpty("GetImageFromResource: Ressource name must be not empty!");
                if (!string.IsNullOrEmpty(apType))
                {
                    // Example: "brh-verbindung-dark" with suffix S loads
                    // "Velmeto.Apps.EAS3.Resources.brh-verbindung-dark-S.png".
                    name = $"{name}-{apType}";
                }
                // The resources are read from the assembly containing ControlBaseViewModel.
                return ImageSource.FromResource($"Velmeto.Apps.EAS3.Resources.{name}.png", typeof(ControlBaseViewModel).GetTypeInfo().Assembly);
            }
            catch (Exception e)
            {
                mProtocolService.Add($"GetImageFromResource: Cannot load image '{name}' from ressource: {e.Message}!", Eas3Globals.PROT_ERR);
            }
            // Only reached after a logged exception; callers store the null and pass it on with
            // the null-forgiving operator.
            return null;
        }

        protected ImageSource GetWarningImage(ImageSource light, ImageSource dark, OSAppTheme theme = OSAppTheme.Unspecified)
        {
            // Unspecified means use the app's requested theme. Only Light picks the light image;
            // Dark, and an Unspecified theme that stays unresolved, pick the dark one.
            theme = theme != OSAppTheme.Unspecified ? theme : Application.Current.RequestedTheme;
            return theme switch
            {
                OSAppTheme.Light => light,
                _ => dark
            };
        }

        protected virtual void PrepareForTheme(OSAppTheme theme)
        {
            try
            {
                // The connection button is redrawn with the new theme passed explicitly, instead
                // of reading the requested theme again.
                ConnectedButtonImage = ToggleButtonUI(ConnectedActive, mConnectedLight!, mConnectedDark!, mConnectedLightActive!, mConnectedDarkActive!, theme);
                if ((Eas3Globals.LastBundle != null) && (Eas3Globals.LastBundle is Eas3Gui1BundleData))
                {
                    // Clearing all four flags makes every condition still set in the last bundle
                    // count as new. HandleWarning then redraws the image in the new theme and can
                    // reopen the dialog.
                    mDoorOpenError = false;
                    mHeatingUpError = false;
                    mHeatingError = false;
                    mTooHotError = false;
                    WarningImage = null;
                    HandleWarning(Eas3Globals.LastBundle as Eas3Gui1BundleData, theme);
                }
            }
            catch (Exception e)
            {
                mProtocolService.Add($"PrepareForTheme: Preparation for theme '{theme}' failed: {e.Message}!", Eas3Globals.PROT_ERR);
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Selects the button image for the given state and theme.
        /// </summary>
        /// <returns>The image matching state and theme.</returns>
        /// <param name="status">Status. true = active state, false = not active state.</param>
        /// <param name="light">Image for light theme.</param>
        /// <param name="dark">Image for dark theme.</param>
        /// <param name="lightActive">Active image for light theme.</param>
        /// <param name="darkActive">Active image for dark theme.</param>
        /// <param name="theme">Theme: Light, Dark, Unspecified. Default is used from Application-preferences.</param>
        protected ImageSource ToggleButtonUI(bool status, ImageSource light, ImageSource dark, ImageSource lightActive, ImageSource darkActive, OSAppTheme theme = OSAppTheme.Unspecified)
        {
            // Trace: status true with a Dark theme returns darkActive; status false with Light
            // returns light. An unresolved Unspecified theme falls to the non-light images.
            theme = theme != OSAppTheme.Unspecified ? theme : Application.Current.RequestedTheme;
            ImageSource image;
            if (status)
            {
                image = theme == OSAppTheme.Light ? lightActive : darkActive;
            }
            else
            {
                image = theme == OSAppTheme.Light ? light : dark;
            }
            return image;
        }


        /// <summary>
        /// Sends a command to the controller and returns result.
        /// </summary>
        /// <returns>The result in case of success, null otherwise.</returns>
        protected virtual async Task<string?> GetCommandResult(int cmdID, string cmdType, int? paramID = null, string? paramVal = null)
        {
            try
            {
                // An ID of zero or less throws here. The catch below then shows an internal-error
                // message, logs it and returns null.
                cmdID.Should().BeGreaterThan(0, $"{cmdType}: Invalid command ID '{cmdID}'.");

                var ( rc, cmdResult, pinLevel ) = await mEas3ActionService.CallAction(cmdID, paramID, paramVal );
                // The pin level is stored before the return code is checked, so it is updated even
                // when the call fails.
                Eas3Globals.CurrentPinLevel = pinLevel;
                // On a failed call a warning is logged with the code's text, a message is shown,
                // and null is returned.
                if (rc != Eas3Globals.RC_SUCCESS)
                {
                    mProtocolService.Add($"{cmdType}: Error sending command with cmdID '{cmdID}', return code: '{Eas3Globals.GetTextForRC(rc)}'.", Eas3Globals.PROT_WARN);
                    SetMessage(AppResource.InternalError);
                    return null;
                }
                else
                {
                    mProtocolService.Add($"{cmdType}:  Command executed with command '{cmdID}', result is '{cmdResult}'.", Eas3Globals.PROT_INF);
                    return cmdResult;
                }
            }
            catch (Exception e)
            {
                SetMessage(AppResource.InternalError);
                mProtocolService.Add($"{cmdType}: failed: {e.Message}", Eas3Globals.PROT_ERR);
            }
            return null;
        }

        protected virtual async Task<bool> SendCommand(int cmdID, string cmdType, int? paramID = null, string? paramVal = null)
        {
            string? value = await GetCommandResult(cmdID, cmdType, paramID, paramVal);
            // True only when GetCommandResult produced a non-null result, meaning the call
            // succeeded.
            return value != null;
        }

        /// <summary>
        /// Gets a parameter from controller.
        /// </summary>
        /// <returns>The parameter in case of success, null otherwise.</returns>
        /// <param name="paramID">Parameter ID.</param>
        /// <param name="cmdID">Command ID. Default is getparameter-command.</param>
        protected virtual async Task<string?> GetParameter(int? paramID = null, int cmdID = 400)
        {
            return await GetCommandResult(cmdID, "GetParameter", paramID);
        }

        /// <summary>
        /// Sets a parameter in controller.
        /// </summary>
        /// <returns>Returns the set value of the parameter in case of success, null otherwise.</returns>
        /// <param name="paramID">Parameter ID.</param>
        /// <param name="paramVal">New parameter value.</param>
        protected virtual async Task<string?> SetParameter(int paramID, string paramVal)
        {
            string? value = await GetCommandResult(Eas3Constants.EAS3_ACTION_SET_PARAMETER, "SetParameter", paramID, paramVal);
            if (value != null)
            {
                // The confirmation message is shown only when the controller returned a result.
                SetMessage(string.Format("Parameter '{0}' auf '{1}' gesetzt.", paramID, paramVal));
            }
            return value;
        }

        protected async Task<bool> GetHasThrottle()
        {
            // if in burning or burnoff phase, then we get the infos from the last bundle
            if ((Eas3Globals.LastBundle != null) && (Eas3Globals.LastBundle is Eas3Gui1BundleData) && (Eas3Globals.CurrentWlanMode != WlanMode.ServiceAP))
            {
                return (Eas3Globals.LastBundle as Eas3Gui1BundleData).ThrottleActive;
            }
            else
            {
                // else we are in setup or standby
                string value = await GetParameter(33, 400);
                if (int.TryParse(value, out int hasThrottle))
                {
                    return hasThrottle == 1;
                }
                mProtocolService.Add($"Illegal value for parameter 'has throttle' (paramID: 33): {value}.", Eas3Globals.PROT_WARN);
                return false;
            }
        }

        protected void HandleThrottle(Eas3Gui1BundleData bundle)
        {
            bundle.Should().NotBeNull();

            // During the burning phase a missing throttle flag is taken from the bundle, so a
            // throttle reported later is still picked up.
            if (!HasThrottle && Eas3Globals.BurningPhase)
            {
                HasThrottle = bundle.ThrottleActive;
            }
            if (HasThrottle)
            {
                ThrottleMode mode = Eas3Globals.ConvertThrottleMode(bundle.Throttle);
                // The image is rebuilt only when the converted mode differs from the current one.
                // The first converted mode that differs from the default value triggers the first
                // load.
                if (mode != ThrottleMode)
                {
                    ThrottleMode = mode;
                    LoadActiveThrottleImages(ThrottleMode, true);
                    // Status false is passed, so only the light or dark throttle image is chosen,
                    // by theme; the active slots just repeat them.
                    ThrottleButtonImage = ToggleButtonUI(false, mThrottleLight!, mThrottleDark!, mThrottleLight!, mThrottleDark!);
                }
            }
        }

        /// <summary>
        /// Loads the controls from preferences.<br>
        /// Controls are stored as:<br>
        /// PrefControlNO1: "1"<br>
        /// PrefControlName1: "Kessel A"<br>
        /// ...<br>
        /// PrefControlNO5: "5"<br>
        /// PrefControlName5: "Kessel E"<br>
        /// The control numbers (1-5) are controller numbers and correspond to the EA-S3 controller numbers (0-4).
        /// </summary>
        public async Task<bool> LoadControls()
        {
            try
            {
                Controls.Should().NotBeNull();
                // Locking the collection keeps two loads from interleaving Clear and Add.
                lock (Controls)
                {
                    Controls.Clear();
                    // Only slots 1 to 5 are scanned, and a slot is listed only if its number key
                    // exists. Example: PrefControlNO3 without PrefControlName3 gives "3.EAS3 3".
                    for (int i = 1; i <= 5; i++)
                    {
                        string keyControlNO = "PrefControlNO" + i;
                        string keyControlName = "PrefControlName" + i;
                        if (Preferences.ContainsKey(keyControlNO))
                        {
                            string name = "EAS3 " + i;
                            if (Preferences.ContainsKey(keyControlName))
                            {
                                name = Preferences.Get(keyControlName, name);
                            }
                            name = i.ToString() + "." + name;
                            Controls.Add(name);
                        }
                    }
                }
                // Returns without awaiting on success, so callers see the list filled when the
                // returned task completes.
                return true;
            }
            catch (Exception e)
            {
                mProtocolService.Add($"Error while loading controls: {e.Message}.", Eas3Globals.PROT_ERR);
                // On failure the ControlsChanged flag is set and the selection popup closed, so
                // the user isn't left with a partial list.
                Eas3Globals.ControlsChanged = true;
                SelectControlOpen = false;
            }
            await Task.CompletedTask;
            return false;
        }

        /// <summary>
        /// Detects, if the IP of the connected control has changed and allows to accept this IP.<br>
        /// It calls AcceptIpChange()-method, if the IP should be changed.
        /// </summary>
        protected void DetectIpChange()
        {
            try
            {
                // The key uses the one-based number: controller index 0 reads
                // "PrefControlAddress1".
                string keyControlAddressNO = "PrefControlAddress" + (Eas3Globals.ActiveEas3NO + 1);
                if (Preferences.ContainsKey(keyControlAddressNO))
                {
                    string storedAddress = Preferences.Get(keyControlAddressNO, string.Empty);
                    // Only a stored, parseable address is compared; a missing or invalid one
                    // leaves everything unchanged.
                    if (!string.IsNullOrEmpty(storedAddress) && IPAddress.TryParse(storedAddress, out IPAddress oldIP))
                    {
                        IPAddress newIp = Eas3Globals.Eas3Address;
                        // Eas3Address is the address last taken from a broadcast. If it is null,
                        // this call throws and ends in the catch below.
                        if (!newIp.Equals(oldIP))
                        {
                            if (Eas3Globals.AutoAcceptIpChange)
                            {
                                // IP changes without asking
                                Preferences.Set(keyControlAddressNO, newIp.ToString());
                            }
                            else
                            {
                                // This will call AcceptIpChange(), if the change is accepted
                                IpChangeOpen = true;
                                // These fill the confirmation dialog; AcceptIpChangeCommand later
                                // stores NewIP.
                                PreviousIP = oldIP.ToString();
                                NewIP = newIp.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                mProtocolService.Add($"Error while detecting IP Change: {e.Message}.", Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Accepts the IP change.<br>
        /// Called by AcceptIpChangeCommand.
        /// </summary>
        protected void AcceptIpChange()
        {
            try
            {
                // The key is built from the controller active at accept time, so switching
                // controllers while the dialog is open stores the address under the newly active
                // one.
                string keyControlAddressNO = "PrefControlAddress" + (Eas3Globals.ActiveEas3NO + 1);
                // Stores NewIP exactly as shown in the dialog, without parsing it again.
                Preferences.Set(keyControlAddressNO, NewIP);
                SetMessage("IP Adresse " + NewIP + " gespeichert.");
            }
            catch (Exception e)
            {
                mProtocolService.Add($"Error while accepting IP Change: {e.Message}.", Eas3Globals.PROT_ERR);
            }
        }

        #endregion
    }
}
