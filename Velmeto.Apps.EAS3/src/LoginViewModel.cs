/*
 * Joins the EAS3 control to a home WLAN and registers it locally under a free UI number.
 * InitStatusValues loads the stored SSID, password and flags on the main thread, then picks a
 * number from the free UI numbers 1 to 5. OnLoginClicked brings the phone onto the "EAS3user"
 * network and asks the action service to log the control into the home WLAN. On success it stores
 * the credentials, and TryToGetAndStoreEas3IP finds the control by broadcast and saves its
 * address. A UI number is always the EAS3 number plus one, so EAS3 number 0 appears as UI number
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Velmeto.Apps.EAS3.Resources;
using FluentAssertions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public class LoginViewModel : BaseViewModel
    {
        protected string mHomeWlanSsid = string.Empty;        
        protected string mHomeWlanPassword = string.Empty;        
        protected bool mEntryMode = true;
        protected IEas3BroadcastService mBroadcastService;
        protected IWlanHelperService mWlanHelperService;
        protected IConnectService mConnectService;
        protected bool mLoginRunning;
        protected bool mHasError;
        protected bool mMultipleControls;
        protected bool mUiNoConflict;
        protected bool mShowEasNoSelection;
        protected int mUniqueControlNO;
        protected string mControlName = string.Empty;
        /// <summary>
        /// Holds the entry of FreeControlNOs whose number matches UniqueControlNO; only
        /// SetControlItem assigns it, through the ControlItem setter.
        /// </summary>
        protected IControlNO mUniqueControlItem;
        public Command LoginCommand { get; }

        public bool HasError
        {
            get
            {
                return mHasError;
            }

            set
            {
                if (SetProperty(ref mHasError, value))
                {
                }
            }
        }

        /// <summary>
        /// The setter always writes EntryMode as the opposite value, even when LoginRunning did not
        /// change, so entry mode is off exactly while a login runs.
        /// </summary>
        public bool LoginRunning
        {
            get
            {
                return mLoginRunning;
            }

            set
            {
                SetProperty(ref mLoginRunning, value);
                EntryMode = !value;
            }
        }

        public bool EntryMode
        {
            get
            {
                return mEntryMode;
            }

            set
            {
                if (SetProperty(ref mEntryMode, value))
                {
                }
            }
        }

        public string HomeWlanSsid
        {
            get
            {
                return mHomeWlanSsid;
            }

            set
            {
                if (SetProperty(ref mHomeWlanSsid, value))
                {
                }
            }
        }

        public string HomeWlanPassword
        {
            get
            {
                return mHomeWlanPassword;
            }

            set
            {
                if (SetProperty(ref mHomeWlanPassword, value))
                {
                }
            }
        }

        public bool UiNoConflict
        {
            get
            {
                return mUiNoConflict;
            }

            set
            {
                if (SetProperty(ref mUiNoConflict, value))
                {
                }
            }
        }

        public bool MultipleControls
        {
            get
            {
                return mMultipleControls;
            }

            set
            {
                if (SetProperty(ref mMultipleControls, value))
                {
                }
            }
        }

        public string ControlName
        {
            get
            {
                return mControlName;
            }

            set
            {
                if (SetProperty(ref mControlName, value))
                {
                }
            }
        }

        public int UniqueControlNO
        {
            get
            {
                return mUniqueControlNO;
            }

            set
            {
                // The selection is looked up before the field changes and is posted to the main
                // thread, so ControlItem updates later than UniqueControlNO and becomes null if
                // the number is not in FreeControlNOs.
                SetControlItem(value);
                if (SetProperty(ref mUniqueControlNO, value))
                {
                }
            }
        }

        public IControlNO ControlItem
        {
            get
            {
                return mUniqueControlItem;
            }

            set
            {
                if (SetProperty(ref mUniqueControlItem, value))
                {
                }
            }
        }

        public bool ShowEasNoSelection
        {
            get
            {
                return mShowEasNoSelection;
            }

            set
            {
                if (SetProperty(ref mShowEasNoSelection, value))
                {
                }
            }
        }

        /// <summary>
        /// The constructor creates this once, and LoadFreeControls refills that same instance in
        /// place so bindings to it keep working.
        /// </summary>
        public ObservableCollection<IControlNO> FreeControlNOs { get; private set; }

        public LoginViewModel(IEas3ActionService eas3ActionService, IProtocolService protocolService, IWlanHelperService wlanHelperService, IEas3BroadcastService broadcastService, IConnectService connectService) : base(protocolService, eas3ActionService)
        {
            LoginCommand = new Command(OnLoginClicked);
            mWlanHelperService = wlanHelperService;
            mBroadcastService = broadcastService;
            mConnectService = connectService;
                        
            // This only shows the message at construction; OnLoginClicked checks the burning phase
            // again before any login.
            if (Eas3Globals.BurningPhase)
            {
                SetMessage(AppResource.BurnupActive);
            }

            // Init free control numbers
            FreeControlNOs = new ObservableCollection<IControlNO>();
        }

        protected override Task InitStatusValues()
        {
            // The posted work is not awaited, so the task returned below can finish before the
            // SSID, numbers and password are loaded.
            Device.BeginInvokeOnMainThread(async () =>
            {
                HomeWlanSsid = Preferences.Get("HomeWlanSsid", string.Empty);
                DoorHintOpen = Preferences.Get("DoorOpenHint", true) && !Eas3Globals.DoorHintClosed;
                // This is true when the UI number of the active control is already taken by a
                // locally stored control. For example, ActiveEas3NO 0 checks UI number 1.
                UiNoConflict = mConnectService.IsUiNoBlocked(Eas3Globals.ActiveEas3NO + 1);
                MultipleControls = Preferences.Get("PrefMultipleControls", false);
                ShowEasNoSelection = UiNoConflict && EntryMode;
                LoadFreeControls(FreeControlNOs);

                // With a conflict, the first free number is preselected; otherwise only the active
                // control's own UI number is accepted. For example, ActiveEas3NO 2 with free
                // numbers {1,3,4} selects 3.
                var freeControlNO = UiNoConflict ? FreeControlNOs.FirstOrDefault() : FreeControlNOs.FirstOrDefault(cno => cno.no == Eas3Globals.ActiveEas3NO + 1);
                if (freeControlNO != null)
                {
                    UniqueControlNO = freeControlNO.no;
                }
                else
                {
                    mProtocolService.Add("No free control no found!", Eas3Globals.PROT_WARN);
                }

                // If no free number was found, UniqueControlNO keeps its earlier value, which is 0
                // on first use, giving "EAS3 Nr. 0".
                ControlName = $"EAS3 Nr. {UniqueControlNO}";
                HomeWlanPassword = await LoadHomeWlanPassword();
            });
            return base.InitStatusValues();
        }

        /// <summary>
        /// Reads from SecureStorage first. If that throws or returns null, it falls back to
        /// Preferences. A non-empty value found there is moved into secure storage and returned;
        /// otherwise it returns the empty string.
        /// </summary>
        private static async Task<string> LoadHomeWlanPassword()
        {
            try
            {
                var password = await SecureStorage.GetAsync("HomeWlanPassword");
                if (password != null)
                {
                    return password;
                }
            }
            catch (Exception)
            {
            }

            var stored = Preferences.Get("HomeWlanPassword", string.Empty);
            if (!string.IsNullOrEmpty(stored))
            {
                await StoreHomeWlanPassword(stored);
            }

            return stored;
        }

        /// <summary>
        /// A null password is stored as empty. The Preferences copy is removed only after the
        /// secure write succeeds. Exceptions are swallowed, so on failure any Preferences copy
        /// stays where it was.
        /// </summary>
        internal static async Task StoreHomeWlanPassword(string password)
        {
            try
            {
                await SecureStorage.SetAsync("HomeWlanPassword", password ?? string.Empty);
                Preferences.Remove("HomeWlanPassword");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// As an async void command handler, its exceptions do not reach the caller. The
        /// burning-phase return happens before LoginRunning is set, so nothing needs resetting on
        /// that path.
        /// </summary>
        private async void OnLoginClicked(object obj)
        {
            // Start home wifi login.
            mProtocolService.Add("Start home WLAN login for SSID '" + HomeWlanSsid + "'.", Eas3Globals.PROT_INF);

            // In burning phase login is not available.
            if (Eas3Globals.BurningPhase)
            {
                SetMessage(AppResource.BurnupActive);
                mProtocolService.Add("Home WLAN login: Burnup active.", Eas3Globals.PROT_DBG);
                return;
            }

            // Otherwise login running
            Device.BeginInvokeOnMainThread(() =>
            {
                LoginRunning = true;
                HasError = false;
                ShowEasNoSelection = false;
            });

            // Switch to Wifi
            if (mWlanHelperService.GetCurrentWifiNetwork() != "EAS3user")
            {
                mProtocolService.Add("Home WLAN login: User AP is not active - try to switch it on.", Eas3Globals.PROT_DBG);
                // The result of the switch is only logged; the home WLAN login below is attempted
                // either way.
                var resultSwitch = await mWlanHelperService.WlanLogin("EAS3user", "<USER_AP_PASSWORD>");

                if (!resultSwitch)
                {
                    mProtocolService.Add("HomeWlanLogin: could not switch back to user AP!", Eas3Globals.PROT_DBG);
                }
                else
                {
                    mProtocolService.Add("HomeWlanLogin: Switch back to user AP successful!", Eas3Globals.PROT_DBG);
                }
            }

            SetMessage(AppResource.DoLogin);
            var rc = await mEas3ActionService.HomeWlanLogin(HomeWlanSsid, HomeWlanPassword);

            // Success is judged only by the return code; any other code takes the error branch,
            // which logs its text through GetTextForRC.
            if (rc == Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add("Home WLAN login successful for SSID '" + HomeWlanSsid + "' successful.", Eas3Globals.PROT_INF);
                Preferences.Set("HomeWlanActive", "true");
                Preferences.Set("HomeWlanSsid", HomeWlanSsid);
                await StoreHomeWlanPassword(HomeWlanPassword);
                Eas3Globals.CurrentWlanMode = WlanMode.UserStation;
                SetMessage(AppResource.LoginSuccessful);
                // After a fixed 10 second wait, the control is located by broadcast; the page
                // change follows only when that search has finished.
                await Task.Delay(10000);
                await TryToGetAndStoreEas3IP(ControlName, UniqueControlNO);
                RouteToPage("StartPage", true, null, 0, false);
            }
            else
            {
                mProtocolService.Add("Home WLAN login for SSID '" + HomeWlanSsid + "' not successful (rc: '" + Eas3Globals.GetTextForRC(rc) + "')!", Eas3Globals.PROT_WARN);

                // Clear input on error - avoid too many retries with the same password! 
                Device.BeginInvokeOnMainThread(() =>
                {
                    HomeWlanPassword = string.Empty;
                    HasError = true;
                });

                SetMessage(AppResource.LoginError);
            }

            // This runs after both branches and sets EntryMode back to true through the
            // LoginRunning setter.
            Device.BeginInvokeOnMainThread(() =>
            {
                LoginRunning = false;
            });
        }

        /// <summary>
        /// Takes an EAS3 number from 0 to 4; the FluentAssertions checks throw for anything else.
        /// It writes the number, waits, reads it back, and returns true only when the read value
        /// equals no. Only then does it update ActiveEas3NO and UniqueControlNO. Callers pass uiNO
        /// as no plus one.
        /// </summary>
        protected async Task<bool> SetEas3NO(int no, int uiNO, System.Net.IPAddress address)
        {
            no.Should().BeGreaterThanOrEqualTo(0);
            no.Should().BeLessThanOrEqualTo(4);

            (int rc, int eas3NO) = await mEas3ActionService.SetEas3NO(no, address);

            if (rc != Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add($"SetEas3NO: Error while setting the EAS3 number to '{no}', return code: '{rc}'.", Eas3Globals.PROT_ERR);
                SetMessage(AppResource.ErrorWhileSettingEas3No);
                return false;
            }

            // The read-back follows the write only after this pause; the number read is what
            // decides success.
            await Task.Delay(750);
            (rc, eas3NO) = await mEas3ActionService.GetEas3NO(address);

            if (rc != Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add($"SetEas3NO: Error while verifying the EAS3 number to '{no}', return code: '{rc}'.", Eas3Globals.PROT_ERR);
                SetMessage(AppResource.ErrorWhileSettingEas3No);
                return false;
            }

            if (eas3NO != no)
            {
                mProtocolService.Add($"SetEas3NO: verifying the EAS3 number '{no}' failed, current number is: '{eas3NO}'.", Eas3Globals.PROT_WARN);
                SetMessage(AppResource.ErrorWhileSettingEas3No);
                return false;
            }

            mProtocolService.Add($"SetEas3NO: Successfully switched to new EAS3 number '{no}'.", Eas3Globals.PROT_INF);
            Eas3Globals.ActiveEas3NO = no;
            UniqueControlNO = uiNO;
            return true;
        }

        /// <summary>
        /// Refills the collection with each UI number from 1 to 5 that no locally stored control
        /// blocks. For example, with 1 and 3 blocked it holds 2, 4 and 5. InitStatusValues calls it
        /// on the main thread because the collection is bound to the UI.
        /// </summary>
        protected void LoadFreeControls(ObservableCollection<IControlNO> freeControlNOs)
        {
            // Clear temp collection
            freeControlNOs.Clear();

            // Template of possible control numbers
            var freeControlNOsTemplate = new List<int>() { 1, 2, 3, 4, 5 };

            // Check if the nos are not blocked by any control stored locally
            freeControlNOsTemplate.ForEach(no =>
            {
                if (!mConnectService.IsUiNoBlocked(no))
                {
                    freeControlNOs.Add(new ControlNO(no));
                }
            });
        }

        /// <summary>
        /// Makes at most three broadcast attempts. Count starts at 1, and the loop stops once count
        /// reaches 4 or a control is found. Each attempt passes 15000 to IsBroadcastAvailable and
        /// then waits one second, even after a success.
        /// </summary>
        protected async Task TryToGetAndStoreEas3IP(string controlName, int uiNO)
        {
            var count = 1;
            bool connect;

            do
            {
                (int rc, bool broadcastAvailable, System.Net.IPAddress address, _, int id) = mBroadcastService.IsBroadcastAvailable(15000);
                // A found control counts only when the broadcast is available, the return code is
                // success and an address came back.
                connect = broadcastAvailable && (rc == Eas3Globals.RC_SUCCESS) && (address != null);

                if (connect)
                {
                    mProtocolService.Add($"TryToGetAndStoreEas3IP: Store address {address} for {uiNO} (UI No.!).", Eas3Globals.PROT_INF);
                    // With multiple controls, the entry is keyed by the selected UI number minus
                    // one; otherwise by the id the broadcast reported.
                    var eas3NO = MultipleControls ? uiNO - 1 : id;
                    mConnectService.UpdateControlPreferences(eas3NO, address, controlName);

                    // Renumbering happens only with both a number conflict and multiple controls.
                    // If it fails, PrefChangeEas3No records the UI number so the change can be
                    // tried later.
                    if (UiNoConflict && MultipleControls)
                    {
                        mProtocolService.Add($"TryToGetAndStoreEas3IP: EAS3 ID must be changed to {uiNO} (UI No.!) because of ID conflict and multiple controls.", Eas3Globals.PROT_INF);

                        if (!await SetEas3NO(no: uiNO - 1, uiNO: uiNO, address: address))
                        {
                            mProtocolService.Add($"TryToGetAndStoreEas3IP: EAS3 ID could not be changed to {uiNO} (UI No.!), set flag to try later on.", Eas3Globals.PROT_INF);
                            Preferences.Set("PrefChangeEas3No", uiNO);
                        }
                    }
                }

                await Task.Delay(1000);
                count++;
            }
            while (!connect && (count < 4));

            // Store no/id info at least
            if (!connect)
            {
                mProtocolService.Add($"TryToGetAndStoreEas3IP: Store id/name for {uiNO} (UI No.!), address must be set later on.", Eas3Globals.PROT_INF);
                // Without an address, the entry is still stored under the UI number minus one,
                // with a null address.
                mConnectService.UpdateControlPreferences(uiNO - 1, null, controlName);

                if (UiNoConflict)
                {
                    mProtocolService.Add($"TryToGetAndStoreEas3IP: No address for changing EAS3 ID to {uiNO} (UI No.!), set flag to try later on.", Eas3Globals.PROT_INF);
                    Preferences.Set("PrefChangeEas3No", uiNO);
                }
            }

            // MultipleControls is saved whatever the outcome, so the next InitStatusValues reads
            // the same choice.
            Preferences.Set("PrefMultipleControls", MultipleControls);
        }

        /// <summary>
        /// Posts the lookup to the main thread. ControlItem becomes the first free entry with that
        /// number, or null when uiNO is not in FreeControlNOs.
        /// </summary>
        public void SetControlItem(int uiNO)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ControlItem = FreeControlNOs.FirstOrDefault(o => o.no == uiNO);
            });
        }
    }
}
