/*
 * Backs the options page: InitStatusValues reads the current app theme and the stored preferences
 * into bindable properties, and ApplyOptions pushes them back into the theme, the shared globals
 * and the device before persisting them. The broadcast speed is the only option sent to the
 * device, and if that step throws, none of the preferences are saved.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static Velmeto.Apps.EAS3.Eas3Globals;

namespace Velmeto.Apps.EAS3
{
  // --------------------------------------------------------------
  // OptionsViewModel
  //
  public class OptionsViewModel : BaseViewModel
  {
    //
    // Local
    //
    protected bool   mDarkMode;
    /// <summary>
    /// The field starts at 1, but InitStatusValues replaces it with the stored value, or 0 if none
    /// is stored.
    /// </summary>
    protected int    mBroadcastSpeed   = 1;
    /// <summary>
    /// Read from preferences for display only; ApplyOptions neither applies nor stores it.
    /// </summary>
    protected int    mActiveEas3NO;
    protected int    mProtocolLevel    = 1;
    protected bool   mGridLines;
    protected bool   mOpenDoorHint;

    //
    // Public members vor view usage
    //
    public ICommand ApplyOptionsCommand;

    // --------------------------------------------------------------
    //
    public bool DarkMode
    {
      get => mDarkMode;
      set
      {
        SetProperty(ref mDarkMode, value);
      }
    }
    // --------------------------------------------------------------
    //
    public int BroadcastSpeed
    {
      get => mBroadcastSpeed;
      set => SetProperty(ref mBroadcastSpeed, value);
    }
    // --------------------------------------------------------------
    //
    public int ActiveEas3NO
    {
      get => mActiveEas3NO;
      set => SetProperty(ref mActiveEas3NO, value);
    }
    // --------------------------------------------------------------
    //
    public int ProtocolLevel
    {
      get => mProtocolLevel;
      set => SetProperty(ref mProtocolLevel, value);
    }
    // --------------------------------------------------------------
    //
    public bool GridLines
    {
      get => mGridLines;
      set => SetProperty(ref mGridLines, value);
    }
    // --------------------------------------------------------------
    //
    public bool OpenDoorHint
    {
      get => mOpenDoorHint;
      set => SetProperty(ref mOpenDoorHint, value);
    }
    // --------------------------------------------------------------
    //
    public OptionsViewModel(IProtocolService protocolService, IEas3ActionService actionService)
                    : base(protocolService, actionService)
    {
      ApplyOptionsCommand = new Command(async () => { await ApplyOptions(); });
    }
    // --------------------------------------------------------------
    //
    protected override Task InitStatusValues()
    {
      // Dark mode reflects the theme actually in use rather than the saved "Theme" preference.
      DarkMode                  = Xamarin.Forms.Application.Current.UserAppTheme == OSAppTheme.Dark;
      BroadcastSpeed            = Xamarin.Essentials.Preferences.Get("BroadcastSpeed", 0);
      ActiveEas3NO              = Xamarin.Essentials.Preferences.Get("ActiveEas3NO", Eas3Globals.ActiveEas3NO);
      // Grid lines default to on for every device type except phones.
      GridLines                 = Xamarin.Essentials.Preferences.Get("GridLines", Device.Idiom != TargetIdiom.Phone);
      ProtocolLevel             = Xamarin.Essentials.Preferences.Get("ProtocolLevel", Eas3Globals.ProtocolLevel);
      OpenDoorHint              = Xamarin.Essentials.Preferences.Get("DoorOpenHint", true);
      return base.InitStatusValues();
    }
    // --------------------------------------------------------------
    // Apply the options in EAS3
    //
    public async Task ApplyOptions()
    {
      try
      {
        Xamarin.Forms.Application.Current.UserAppTheme = DarkMode ? OSAppTheme.Dark : OSAppTheme.Light; // set new app theme
        Eas3Globals.ShowGridLines = GridLines;
        Eas3Globals.ProtocolLevel = ProtocolLevel;
        // Sent before saving, so an exception here skips every preference write and is only logged
        // by the catch block.
        await SetSpeed(BroadcastSpeed);
        // save options
        //
        Xamarin.Essentials.Preferences.Set("Theme", DarkMode ? "dark" : "light");
        Xamarin.Essentials.Preferences.Set("BroadcastSpeed", BroadcastSpeed);
        Xamarin.Essentials.Preferences.Set("GridLines", GridLines);
        Xamarin.Essentials.Preferences.Set("ProtocolLevel", ProtocolLevel);
        Xamarin.Essentials.Preferences.Set("DoorOpenHint", OpenDoorHint);
      }
      catch (Exception e)
      {
        mProtocolService.Add($"Error while applying options: {e.Message}.", Eas3Globals.PROT_ERR);
      }
    }
    // --------------------------------------------------------------
    // Set broadcast speed
    //
    protected async Task<string> SetSpeed(int speed)
    {
      // During the burning phase no command is sent; the user is informed and an empty string is
      // returned, and ApplyOptions still saves the options.
      if (!Eas3Globals.BurningPhase)
      {
        // Sends the set-speed command with owner access and the speed as its text argument; the
        // response text goes back to the caller.
        string response = await GetCommandResult((int)Eas3Commands.Commands.cmdSetSpeed,
                                                 "SetSpeed",
                                                 (int)Eas3ActionService.Eas3ServiceCode.access_owner,
                                                 speed.ToString());
        SetMessage($"Aktualisierungsgeschwindigkeit auf '{speed}' gesetzt.");
        return response;
      }
      SetMessage(Resources.AppResource.BurnupActive);
      return string.Empty;
    }
  }  // class
}  // Velmeto
