/*
 * Backs the owner login page: the entered PIN is checked locally, then the device is asked to
 * switch to the owner PIN level. On success the app records the new level and navigates to the
 * burn-off diagram page. LoginRunning and EntryMode are kept opposite, so entry is disabled while
 * a request is in flight, and no login is attempted during the burning phase.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
	// ------------------------------------------------------------------------
	// behavior of this page
	//
	public class OwnerLoginViewModel : BaseViewModel
  {
    // -------------------------------------------------------------------------
    //
    public Command LoginCommand { get; }

    // -------------------------------------------------------------------------
    //
    protected string mOwnerPin = string.Empty;
    protected bool mLoginRunning = false;
    protected bool mEntryMode = true;
    protected IWlanHelperService mWlanHelperService;

    // -------------------------------------------------------------------------
    //
    public string OwnerPin
    {
      get { return mOwnerPin; }
      set { SetProperty(ref mOwnerPin, value); }
    }
    // -------------------------------------------------------------------------
    //
    public bool LoginRunning
    {
      get { return mLoginRunning; }
      set
      {
        SetProperty(ref mLoginRunning, value);
        // Any change of LoginRunning also sets EntryMode to its inverse.
        EntryMode = !value;
      }
    }
    // -------------------------------------------------------------------------
    //
    public bool EntryMode
    {
      get { return mEntryMode; }
      set { SetProperty(ref mEntryMode, value); }
    }
    // -------------------------------------------------------------------------
    //
    public OwnerLoginViewModel(IEas3ActionService eas3ActionService, IProtocolService protocolService, IWlanHelperService wlanHelperService)
                    : base(protocolService, eas3ActionService)
    {
      mWlanHelperService = wlanHelperService;
      LoginCommand = new Command(OnLoginClicked);
      // Warns up front when the burning phase is active; OnLoginClicked checks again before each
      // attempt.
      if (Eas3Globals.BurningPhase)
      {
        SetMessage(Resources.AppResource.BurnupActive);
      }
    }
    // -------------------------------------------------------------------------
    //
    private async void OnLoginClicked(object obj)
    {
      // As an async void handler, its errors are caught in the body below, where the running state
      // is reset so that entry is enabled again.
      mProtocolService.Add("Start switch to owner level (change PIN level to owner)..", Eas3Globals.PROT_INF);
      try
      {
        if (Eas3Globals.BurningPhase)
        {
          SetMessage(Resources.AppResource.BurnupActive);
          return;
        }
        // The entered text must equal a fixed PIN set in code before any request goes to the
        // device; otherwise only a message is shown.
        if (OwnerPin != 9999.ToString())
        {
          SetMessage(Resources.AppResource.InvalidPin);
          return;
        }
        LoginRunning = true;
        SetMessage(Resources.AppResource.DoLogin);
        var (rc, level) = await mEas3ActionService.ChangePinLevel(Eas3Constants.EAS3_PIN_OWNER);
        if (rc == Eas3Globals.RC_SUCCESS)
        {
          mProtocolService.Add("Switch to owner level successful..", Eas3Globals.PROT_INF);
          // The level reported by the device is stored globally, then an info message with the
          // no-info code is sent through MessagingCenter before navigating.
          Eas3Globals.CurrentPinLevel = level;
          LoginRunning = false;
          SetMessage(Resources.AppResource.LoginSuccessful);
          MessagingCenter.Send(this, "info", new InfoMessage() { Code = (int)InfoMessage.COMMAND.cmdNoInfo });
          RouteToPage("BurnOffDiagramPage", true, null);
        }
        else
        {
          mProtocolService.Add($"Set owner level not successful (rc: '{Eas3Globals.GetTextForRC(rc)}')!", Eas3Globals.PROT_WARN);
          // On a failed return code the running state is cleared so the PIN can be entered again.
          LoginRunning = false;
          SetMessage(Resources.AppResource.OwnerLoginFailed);
        }
      }
      catch (Exception e)
      {
        mProtocolService.Add($"OnLoginClicked: failed: {e.Message}.", Eas3Globals.PROT_ERR);
        SetMessage(Resources.AppResource.InternalError);
        LoginRunning = false;
      }
    }
  } // end of public class
}  // Velmeto
