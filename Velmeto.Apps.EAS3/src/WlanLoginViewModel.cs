/*
 * Lets the user join a WLAN by SSID and password. It checks that both are non-empty, asks the WLAN
 * helper to log in, and on success records whether this is the home WLAN before routing to the
 * start page with init=true. LoginRunning and EntryMode are kept opposite, so the entry fields are
 * off while a login is in progress.
 */
using Velmeto.Apps.EAS3.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
  public class WlanLoginViewModel : BaseViewModel
  {
    protected string mSsid = string.Empty;
    protected string mWlanType = string.Empty;
    protected string mWlanPassword = string.Empty;
    protected bool mLoginRunning;
    protected bool mEntryMode = true;

    protected IWlanHelperService mWlanHelperService;
    protected IEas3BroadcastService mEas3BroadcastService;

    public Command LoginCommand { get; }

    public string Ssid { get { return mSsid; } set { SetProperty(ref mSsid, value); } }
    public string WlanType { get { return mWlanType; } set { SetProperty(ref mWlanType, value); } }
    public string WlanPassword { get { return mWlanPassword; } set { SetProperty(ref mWlanPassword, value); } }
    /// <summary>
    /// EntryMode always takes the opposite of the value set here.
    /// </summary>
    public bool LoginRunning { get { return mLoginRunning; } set { SetProperty(ref mLoginRunning, value); EntryMode = !value; } }
    public bool EntryMode { get { return mEntryMode; } set { SetProperty(ref mEntryMode, value); } }

    public WlanLoginViewModel(IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService, IProtocolService protocolService, IWlanHelperService wlanHelperService) : base(protocolService, eas3ActionService)
    {
      mWlanHelperService = wlanHelperService;
      mEas3BroadcastService = broadcastService;
      LoginCommand = new Command(OnLoginClicked);
    }

    private async void OnLoginClicked(object obj)
    {
      mProtocolService.Add("Start WLAN login..", Eas3Globals.PROT_INF);
      try
      {
        // The password is checked first, so with both fields empty only the password message
        // appears.
        if (string.IsNullOrEmpty(WlanPassword))
        {
          SetMessage(AppResource.PasswordMustNotBeEmpty);
          return;
        }

        if (string.IsNullOrEmpty(Ssid))
        {
          SetMessage(AppResource.SsidMustNotBeEmpty);
          return;
        }

        LoginRunning = true;
        await Task.Delay(500);
        var loginSuccessful = await mWlanHelperService.WlanLogin(Ssid, WlanPassword);
        if (loginSuccessful)
        {
          mProtocolService.Add("Switch to WLAN with SSID " + Ssid + " successful..", Eas3Globals.PROT_INF);
          LoginRunning = false;
          SetMessage(AppResource.LoginSuccessful);
          // Only the exact type "UserStation" stores the SSID and password as the home WLAN. Any
          // other value, including empty, marks the home WLAN inactive.
          if (WlanType == "UserStation")
          {
            Preferences.Set("HomeWlanActive", "true");
            Preferences.Set("HomeWlanSsid", Ssid);
            await LoginViewModel.StoreHomeWlanPassword(WlanPassword);
          }
          else
          {
            Preferences.Set("HomeWlanActive", "false");
          }
          // The init=true query makes the start screen run its connection sequence on appearing.
          RouteToPage("StartPage", true, "init=true");
        }
        else
        {
          mProtocolService.Add("Set owner level not successful!", Eas3Globals.PROT_WARN);
          LoginRunning = false;
          SetMessage(AppResource.LoginError);
        }
      }
      catch (Exception exc)
      {
        // Any exception resets LoginRunning, which turns the entry fields back on.
        LoginRunning = false;
        SetMessage(AppResource.InternalError);
        mProtocolService.Add("OnLoginClicked: failed: " + exc.Message, Eas3Globals.PROT_ERR);
      }
    }
  }
}
