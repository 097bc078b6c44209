/*
 * Runs the device firmware update from the update page. InitStatusValues fills the header, version
 * and door-hint fields. The update command rejects burn phase and double starts, keeps the device
 * awake, awaits the action service's update and reports the duration. Progress arrives through the
 * "update_progress" message and is shown both as a number and as a percent string. After success
 * it records the time, stores the new version, waits 20 seconds and routes to the start page with
 * init=true so the start screen reconnects.
 */
using Velmeto.Apps.EAS3;
using Velmeto.Apps.EAS3.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
  public class UpdateViewModel : BaseViewModel
  {
    protected string mExistingVersion = string.Empty;
    protected string mAvailableVersion = string.Empty;
    protected bool mUpdateRunning;
    protected bool mUpdateNecessary;
    protected bool mFinished;
    protected bool mEntryMode = true;
    protected string mHeader = string.Empty;
    protected int mProgress;
    protected string mProgressPercent = string.Empty;

    protected IPowerManagerService mPowerManagerService;

    public Command UpdateCommand { get; }

    public bool EntryMode { get { return mEntryMode; } set { SetProperty(ref mEntryMode, value); } }
    /// <summary>
    /// Each progress value also sets the percent text, for example 42 becomes "42%".
    /// </summary>
    public int Progress { get { return mProgress; } set { SetProperty(ref mProgress, value); ProgressPercent = string.Format("{0}%", value); } }
    public string ProgressPercent { get { return mProgressPercent; } set { SetProperty(ref mProgressPercent, value); } }

    /// <summary>
    /// EntryMode always takes the opposite of the value set here.
    /// </summary>
    public bool UpdateRunning { get { return mUpdateRunning; } set { SetProperty(ref mUpdateRunning, value); EntryMode = !value; } }
    public string ExistingVersion { get { return mExistingVersion; } set { SetProperty(ref mExistingVersion, value); } }
    public string AvailableVersion { get { return mAvailableVersion; } set { SetProperty(ref mAvailableVersion, value); } }
    public string Header { get { return mHeader; } set { SetProperty(ref mHeader, value); } }
    public bool Finished { get { return mFinished; } set { SetProperty(ref mFinished, value); } }
    public bool UpdateNecessary { get { return mUpdateNecessary; } set { SetProperty(ref mUpdateNecessary, value); } }

    public UpdateViewModel(IEas3ActionService eas3ActionService, IProtocolService protocolService, IPowerManagerService powerManagerService) : base(protocolService, eas3ActionService)
    {
      UpdateCommand = new Command(OnUpdateClicked);
      mPowerManagerService = powerManagerService;
      if (Eas3Globals.BurningPhase)
        SetMessage(AppResource.BurnupActive);

      // Progress values from the action service are applied on the main thread; the delay after
      // the assignment holds back nothing else.
      MessagingCenter.Subscribe<Eas3ActionService, int>(this, "update_progress", (Eas3ActionService sender, int arg) =>
      {
        Device.BeginInvokeOnMainThread(async () =>
        {
          Progress = arg;
          await Task.Delay(50);
        });
      });
    }

    protected override Task InitStatusValues()
    {
      // The available version is a fixed string, the same one written to ExistingVersion and the
      // global firmware version after a successful update.
      AvailableVersion = "3.25";
      ExistingVersion = Eas3Globals.Eas3FirmwareVersion;
      Header = Eas3Globals.EasUpdateNecessary() ? AppResource.UpdateNecessary : AppResource.UpdateNotNecessary;
      UpdateNecessary = Eas3Globals.EasUpdateNecessary();
      // The door hint shows when the stored preference (default true) allows it and the global
      // flag does not mark it closed.
      DoorHintOpen = Preferences.Get("DoorOpenHint", true) && !Eas3Globals.DoorHintClosed;
      return base.InitStatusValues();
    }

    private async void OnUpdateClicked(object obj)
    {
      mProtocolService.Add("Start home WLAN login..", Eas3Globals.PROT_INF);
      if (Eas3Globals.BurningPhase)
      {
        SetMessage(AppResource.BurnupActive);
        return;
      }
      // Taps while an update is running return without effect.
      if (UpdateRunning)
        return;

      UpdateRunning = true;
      var startTime = DateTime.Now;
      Eas3Globals.Eas3UpdateRunning = true;
      try
      {
        mPowerManagerService.PreventSleepMode();
        SetMessage(AppResource.DoLogin);
        var rc = await mEas3ActionService.EasUpdate(false);
        // Duration is in fractional minutes; the user message truncates it, so 7.8 shows as 7 min.
        var duration = (DateTime.Now - startTime).TotalMinutes;
        if (rc == Eas3Globals.RC_SUCCESS)
        {
          mProtocolService.Add($"Update successful ({ duration} min)", Eas3Globals.PROT_INF);
          SetMessage($"{AppResource.UpdateSuccessful}, {AppResource.Duration}: {(int)duration} min.");
          Header = AppResource.UpdateFinished;
          Preferences.Set("LastUpdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
          UpdateRunning = false;
          EntryMode = false;
          Finished = true;
          UpdateNecessary = false;
          ExistingVersion = "3.25";
          Eas3Globals.Eas3FirmwareVersion = "3.25";
          // The 20-second wait and the routing complete before the finally block runs. That block
          // then releases the sleep lock and resets Finished to false and EntryMode to true.
          await Task.Delay(20 * 1000);
          RouteToPage("StartPage", true, "init=true", 0);
        }
        else
        {
          mProtocolService.Add($"Update not successful (duration {duration} min), rc: '{Eas3Globals.GetTextForRC(rc)}')!", Eas3Globals.PROT_WARN);
          SetMessage(AppResource.UpdateError);
        }
      }
      finally
      {
        mPowerManagerService.AllowSleepMode();
        UpdateRunning = false;
        Eas3Globals.Eas3UpdateRunning = false;
        Finished = false;
        EntryMode = true;
      }
    }
  }
}
