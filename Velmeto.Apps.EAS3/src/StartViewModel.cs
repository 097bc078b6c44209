/*
 * Runs the start screen. It connects to the device, sorts the resulting WLAN mode into user access
 * point, service access point or plain connection, and routes to the diagram, update, WLAN login
 * or service pages. Init clears the bindable flags on the main thread and awaits the connect
 * service. Its finally block then rebuilds HasError, Success and the access-point flags from local
 * results, so the screen always leaves the running state. Background checks run Init again when
 * the device WLAN is gone while nothing is connecting, or after RestartEas3 sets mForceInit.
 * Incoming bundle data updates door state, which decides whether RedirectService routes anywhere.
 */
using Velmeto.Apps.EAS3.Resources;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
  /// <summary>
  /// Navigation query parameters "init" and "initService" fill these string properties, for example
  /// from the route "init=true" built in HandleBackgroundChecks. OnAppearing starts Init when
  /// either one equals "true".
  /// </summary>
  [QueryProperty(nameof(InitRequired), "init")]
  [QueryProperty(nameof(InitServiceRequired), "initService")]
  public class StartViewModel : BaseViewModel
  {
    /// <summary>
    /// Kept as strings because they arrive from the route query; the default "false" means
    /// appearing does not start Init.
    /// </summary>
    protected string mInitRequired = "false";
    protected string mInitServiceRequired = "false";

    protected IConnectService mConnectService;
    protected bool mIsRunning;
    protected bool mHasError;
    protected bool mSuccess;
    protected bool mHasUserAP;
    protected bool mHasServiceAP;
    /// <summary>
    /// Set by RestartEas3 and read by HandleBackgroundChecks, where it forces a re-init regardless
    /// of WLAN availability or PIN level; it is cleared only in the branch that starts Init
    /// directly on this page.
    /// </summary>
    protected bool mForceInit;
    protected bool mUpdateNecessary;
    protected bool mDoorOpen;
    protected bool mDoorClosedInServiceAP;
    protected bool mShouldChangeToHomeAP;

    public ICommand ShowDiagramCommand { get; }
    public ICommand ShowProtocolCommand { get; }
    public ICommand FixErrorCommand { get; }
    public ICommand ReconnectCommand { get; }
    public ICommand HomeWlanCommand { get; }
    public ICommand RestartCommand { get; }
    public ICommand ServiceAuthCommand { get; }
    public ICommand UpdateCommand { get; }

    /// <summary>
    /// Stores the URI-unescaped value; null passes through unchanged.
    /// </summary>
    public string InitRequired { get { return mInitRequired; } set { SetProperty(ref mInitRequired, (value != null) ? Uri.UnescapeDataString(value) : value); } }
    public string InitServiceRequired { get { return mInitServiceRequired; } set { SetProperty(ref mInitServiceRequired, (value != null) ? Uri.UnescapeDataString(value) : value); } }

    /// <summary>
    /// ServiceNotAuthenticated is computed from IsRunning and HasServiceAP, so both setters raise
    /// its change notification.
    /// </summary>
    public bool IsRunning { get { return mIsRunning; } set { SetProperty(ref mIsRunning, value, onChanged: () => OnPropertyChanged(nameof(ServiceNotAuthenticated))); } }
    /// <summary>
    /// True only on the service access point, while not connecting and before authentication. For
    /// example, HasServiceAP true, IsRunning false and ServiceAuthenticated false give true.
    /// </summary>
    public bool ServiceNotAuthenticated { get { return !Eas3Globals.ServiceAuthenticated && !IsRunning && HasServiceAP; } }
    public bool HasError { get { return mHasError; } set { SetProperty(ref mHasError, value); } }
    public bool Success { get { return mSuccess; } set { SetProperty(ref mSuccess, value); } }

    public bool HasUserAP { get { return mHasUserAP; } set { SetProperty(ref mHasUserAP, value); } }
    public bool HasServiceAP { get { return mHasServiceAP; } set { SetProperty(ref mHasServiceAP, value, onChanged: () => OnPropertyChanged(nameof(ServiceNotAuthenticated))); } }
    public bool UpdateNecessary { get { return mUpdateNecessary; } set { SetProperty(ref mUpdateNecessary, value); } }

    public bool DoorOpen { get { return mDoorOpen; } set { SetProperty(ref mDoorOpen, value); } }
    public bool DoorClosedInServiceAP { get { return mDoorClosedInServiceAP; } set { SetProperty(ref mDoorClosedInServiceAP, value); } }
    public bool ShouldChangeToHomeAP { get { return mShouldChangeToHomeAP; } set { SetProperty(ref mShouldChangeToHomeAP, value); } }

    public StartViewModel(IProtocolService protocolService, IEas3ActionService actionService, IConnectService connectService) : base(protocolService, actionService)
    {
      mConnectService = connectService;
      Title = "Start";
      ShowDiagramCommand = new Command(() => RouteToPage(nameof(BurnOffDiagramPage)));
      ShowProtocolCommand = new Command(() => RouteToPage(nameof(ProtocolPage)));
      FixErrorCommand = new Command(() => RouteToPage(nameof(WlanLoginPage), false));
      HomeWlanCommand = new Command(() => RouteToPage("LoginPage", false));
      ReconnectCommand = new Command(async () => await Init());
      RestartCommand = new Command(async () => await RestartEas3());
      ServiceAuthCommand = new Command(() => RouteToPage("ServiceAuthPage", false));
      UpdateCommand = new Command(() => RouteToPage(nameof(UpdatePage)));

      // The first connection attempt starts without being awaited, so construction returns at once
      // and Init runs on a pool thread; that is why Init changes bound flags through
      // BeginInvokeOnMainThread.
      Task.Run(() => Init());
    }

    /// <summary>
    /// With serviceLost true, Init waits 20 seconds before connecting and passes the flag on to
    /// Connect; HandleBackgroundChecks uses this after losing the device WLAN.
    /// </summary>
    public async Task Init(bool serviceLost = false)
    {
      var hasError = false;
      var hasUserAP = false;
      var hasServiceAP = false;

      try
      {
        mProtocolService.Add("Init: Initialization started.", Eas3Globals.PROT_INF);

        // Get preferences
        Eas3Globals.ActiveEas3NO = Preferences.Get(nameof(Eas3Globals.ActiveEas3NO), Eas3Globals.ActiveEas3NO);
        // Grid lines default to off on phones and on for other idioms, unless a stored preference
        // overrides this.
        Eas3Globals.ShowGridLines = Preferences.Get("GridLines", Device.Idiom != TargetIdiom.Phone);
        Eas3Globals.ProtocolLevel = Preferences.Get(nameof(Eas3Globals.ProtocolLevel), Eas3Globals.ProtocolLevel);

        SetMessage(AppResource.ConnectionStarted);
        Device.BeginInvokeOnMainThread(() =>
        {
          IsRunning = true;
          HasError = false;
          Success = false;
          HasUserAP = false;
          HasServiceAP = false;
          ShouldChangeToHomeAP = false;
        });
        if (serviceLost) await Task.Delay(20 * 1000); // give it 20 secs.
        var (rcConnect, reason, eas3Address) = await mConnectService.Connect(serviceLost, WlanMode.Unknown);
        // The wrong-login return code sends the user to WLAN login and returns early; the finally
        // block still runs and publishes the flags with the locals at their initial false values.
        if (rcConnect == Eas3Globals.RC_SELECT_WLAN_TYPE) // Fehler: falscher Login
        {
          RouteToPage(nameof(WlanLoginPage), false);
          IsRunning = false;
          return;
        }
        SetMessage(reason);
        // Any return code other than RC_SUCCESS counts as an error. The mode flags come from
        // Eas3Globals.CurrentWlanMode as it stands after Connect returns.
        hasError = rcConnect != Eas3Globals.RC_SUCCESS;
        hasUserAP = (Eas3Globals.CurrentWlanMode == WlanMode.UserAP);
        hasServiceAP = (Eas3Globals.CurrentWlanMode == WlanMode.ServiceAP);

        if (!hasError && (eas3Address != null))
        {
          if (eas3Address != null)
            Eas3Globals.Eas3Address = eas3Address;
        }

        // The service access point is handled even if the connect failed: the address switches to
        // the access point address, an info message with Code 1 is published, and RedirectService
        // picks a service page.
        if (hasServiceAP)
        {
          Eas3Globals.CurrentPinLevel = 2;  // PTP3 is in Owner position becaus of the service AP
          Eas3Globals.Eas3Address = ConnectService.AccessPointAddress;
          MessagingCenter.Send<StartViewModel, InfoMessage>(this, "info", new InfoMessage { Code = 1 });
          RedirectService(hasServiceAP);
        }
        else if (!hasError)
        {
          // When an update is needed, the update page replaces the diagram, and UpdateNecessary
          // keeps Success false in the non-service branch of the finally block.
          if (Eas3Globals.EasUpdateNecessary())
          {
            Device.BeginInvokeOnMainThread(() => UpdateNecessary = true);
            RouteToPage(nameof(UpdatePage));
          }
          else
          {
            // hasServiceAP is already false here, so only the user access point case skips the
            // diagram; that case ends with ShouldChangeToHomeAP set instead.
            if (!hasServiceAP && !hasUserAP)
              RouteToPage(nameof(BurnOffDiagramPage));
          }
        }
      }
      catch (Exception exc)
      {
        // Any exception counts as an error; the finally block still clears IsRunning and publishes
        // the flags.
        SetMessage(AppResource.InternalError);
        mProtocolService.Add("Init: failed: " + exc.Message + ".", Eas3Globals.PROT_INF);
        hasError = true;
      }
      finally
      {
        // Final state comes from the locals. A user access point without error gives HasUserAP
        // true, Success false and ShouldChangeToHomeAP true. A service access point gives Success
        // only if ServiceAuthenticated is already set.
        Device.BeginInvokeOnMainThread(() =>
        {
          IsRunning = false;
          HasError = hasError;
          HasUserAP = hasUserAP && !hasError;
          HasServiceAP = hasServiceAP;
          if (!HasServiceAP)
            Success = !HasError && !HasUserAP && !UpdateNecessary;
          else
            Success = !HasError && Eas3Globals.ServiceAuthenticated;
          // IsRunning was set to false just above, so this equals HasUserAP.
          ShouldChangeToHomeAP = HasUserAP && !IsRunning;
        });
      }
    }

    /// <summary>
    /// A re-init starts when the device WLAN is unavailable, no Init is running and the PIN level
    /// is at least service level, or whenever mForceInit is set. Off the start page it navigates
    /// there with init=true; on the start page it runs Init(true) directly.
    /// </summary>
    protected override bool HandleBackgroundChecks()
    {
      try
      {
        HasUserAP = (Eas3Globals.CurrentWlanMode == WlanMode.UserAP);
        if ((!Eas3Globals.Eas3WlanAvailable && !IsRunning) || mForceInit)
        {
          if ((Eas3Globals.CurrentPinLevel >= Eas3Constants.EAS3_PIN_SERVICE) || mForceInit)
          {
            // Drops back to end-user PIN level and an unknown WLAN mode before reconnecting, so
            // the check above does not fire again until the level rises.
            Eas3Globals.CurrentPinLevel = Eas3Constants.EAS3_PIN_ENDUSER;
            Eas3Globals.CurrentWlanMode = WlanMode.Unknown;
            if (!IsPage("StartPage"))
              RouteToPage("StartPage", true, "init=true", 20000);
            else
            {
              Task.Run(async () => await Init(true));
              mForceInit = false;
            }
          }
        }
      }
      catch (Exception exc)
      {
        mProtocolService.Add("Error while handling service mode switch back: '" + exc.Message + ".", Eas3Globals.PROT_ERR);
      }
      return base.HandleBackgroundChecks();
    }

    /// <summary>
    /// The Init calls below run in the background; IsRunning is raised at once so the Success
    /// computed below stays false and no stale routing happens.
    /// </summary>
    public override void OnAppearing()
    {
      try
      {
        if (InitRequired == "true")
          Task.Run(async () => await Init());
        if (InitServiceRequired == "true")
          Task.Run(async () => await Init());
        // the Init just started decides on the page, not the state from before it
        IsRunning |= InitRequired == "true" || InitServiceRequired == "true";

        Device.BeginInvokeOnMainThread(() =>
        {
          UpdateNecessary = Eas3Globals.EasUpdateNecessary();
          // Only a plain connection counts as success here; any access-point mode or a running
          // Init gives false.
          Success = Eas3Globals.IsConnected && !IsRunning && !HasUserAP && !HasServiceAP;
          // A previous error is cleared once Success holds.
          HasError = HasError && !Success;
          ShouldChangeToHomeAP = HasUserAP && !IsRunning;

          // When connected with no update pending, the start page goes straight on to the diagram.
          if (Success && !UpdateNecessary)
            RouteToPage(nameof(BurnOffDiagramPage));

          mProtocolService.Add($"StartPage.OnAppearing: Success: {Success}, HasError: {HasError}, ShouldChangeToHomeAP: {ShouldChangeToHomeAP}, UpdateNecessary: {UpdateNecessary}", Eas3Globals.PROT_DBG);
        });
      }
      catch (Exception exc)
      {
        SetMessage(AppResource.InternalError);
        mProtocolService.Add("StartPage.OnAppearing: failed: " + exc.Message, Eas3Globals.PROT_ERR);
      }
    }

    public override void OnDisappearing()
    {
    }

    /// <summary>
    /// Each broadcast increments both broadcast counters before the base handler runs.
    /// </summary>
    protected override async Task BroadcastListener(Eas3BroadcastData data)
    {
      Eas3Globals.Eas3BroadcastCounter++;
      Eas3Globals.Eas3ResetBroadcastCounter++;
      await base.BroadcastListener(data);
    }

    /// <summary>
    /// Null data is still counted in both bundle counters and passed to the base handler.
    /// </summary>
    protected override async Task BundleListener(Eas3BundleData data)
    {
      if (data != null)
      {
        Eas3Globals.LastBundle = data;

        if (data is Eas3Gui1BundleData)
        {
          Eas3Globals.Eas3FirmwareVersion = ((Eas3Gui1BundleData)data).Version;
          DoorOpen = ((Eas3Gui1BundleData)data).DoorOpen;
          // True only when the door is closed, the service access point is active and no Init is
          // running; this state makes RedirectService do nothing.
          DoorClosedInServiceAP = !((Eas3Gui1BundleData)data).DoorOpen && HasServiceAP && !IsRunning;

          // The redirect depends on the global Eas3DoorOpen flag, not on the DoorOpen value just
          // read from the bundle.
          if (!Eas3Globals.Eas3DoorOpen)
            RedirectService(HasServiceAP);
        }
      }
      Eas3Globals.Eas3BundleCounter++;
      Eas3Globals.Eas3ResetBundleCounter++;
      await base.BundleListener(data);
    }

    /// <summary>
    /// Clearing authentication and WLAN availability and setting mForceInit makes the next
    /// background check reconnect after the restart; the connect service's result text becomes the
    /// message.
    /// </summary>
    public async Task RestartEas3()
    {
      try
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          Eas3Globals.ServiceAuthenticated = false;
          Eas3Globals.Eas3WlanAvailable = false;
          HasError = false;
          Success = false;
          HasUserAP = false;
          HasServiceAP = false;
          mForceInit = true;
        });
        SetMessage(await mConnectService.RestartEas3());
      }
      catch (Exception exc)
      {
        SetMessage(AppResource.InternalError);
        mProtocolService.Add("RestartEas3: Restart EAS3 failed: " + exc.Message + ".", Eas3Globals.PROT_ERR);
      }
    }

    /// <summary>
    /// Routes only on the service access point and when not in the door-closed state: to service
    /// settings if already authenticated, otherwise to the authentication page.
    /// </summary>
    protected void RedirectService(bool hasServiceAP)
    {
      if (hasServiceAP && !DoorClosedInServiceAP)
      {
        if (Eas3Globals.ServiceAuthenticated)
          RouteToPage("ServiceSettingsPage");
        else
          RouteToPage("ServiceAuthPage");
      }
    }
  }
}
