/*
 * Manages the list of up to five stored EAS3 controls and the settings dialog used to add, edit,
 * renumber and remove them. Each control is kept in preferences under keys ending in its 1-based
 * UI number, while the device uses the 0-based number, so conversions of plus or minus one appear
 * throughout. OpenCommand or AddControlCommand fills the dialog fields and the free-number list.
 * SetControlNoCommand commits them and may renumber the device over the network, and
 * LoadMyControls rebuilds the visible list from preferences after every change. PrevUIControlNO is
 * -1 while a new entry is being created and holds the edited control's number otherwise.
 */
using FluentAssertions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Forms;
using static Velmeto.Apps.EAS3.Eas3Globals;


namespace Velmeto.Apps.EAS3
{
    // --------------------------------------------------------------
    //
    public class MyControlsViewModel : ControlBaseViewModel
    {
      //
      // Local
      //
      protected int      mUniqueControlIndex = 1;
      protected int      mPrevControlNO      = -1;
      protected string   mControlName        = string.Empty;
      protected string   mControlAddress     = string.Empty;
      protected bool     mDoorOpen;
      protected bool     mDoorClosed;
      protected bool     mMultipleControls;
      protected bool     mSettingsOpen;
      protected bool     mCanSetEas3NO;

      /// <summary>
      /// 0-based device number of the control in use; a list entry with UI number n is active when
      /// this equals n - 1.
      /// </summary>
      protected int      mActiveEas3NO;
      protected IControlNO mControlItem;

      //
      // Public members vor view usage
      //
      public ICommand OpenCommand { get; }
      public ICommand SetControlNoCommand { get; }
      public ICommand AddControlCommand { get; }
      public ICommand RemoveControlCommand { get; }

      // --------------------------------------------------------------
      //
      public bool DoorOpen
      {
        get => mDoorOpen;
        // Setting DoorOpen also writes the inverse into DoorClosed and raises its change
        // notification, which keeps the two opposite; setting DoorClosed alone does not touch
        // DoorOpen.
        set
        {
          SetProperty(ref mDoorOpen, value);
          SetProperty(ref mDoorClosed, !value, nameof(DoorClosed));
        }
      }
      // --------------------------------------------------------------
      //
      public bool DoorClosed
      {
        get => mDoorClosed;
        set
        {
          SetProperty(ref mDoorClosed, value);
        }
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
      public int UniqueControlIndex
      {
        get => mUniqueControlIndex;
        set => SetProperty(ref mUniqueControlIndex, value);
      }
      // --------------------------------------------------------------
      //
      public int PrevUIControlNO
      {
        get => mPrevControlNO;
        set => SetProperty(ref mPrevControlNO, value);
      }
      // --------------------------------------------------------------
      //
      public string ControlName
      {
        get => mControlName;
        set => SetProperty(ref mControlName, value);
      }
      // --------------------------------------------------------------
      //
          public string ControlAddress
      {
        get => mControlAddress;
        set => SetProperty(ref mControlAddress, value);
      }
      // --------------------------------------------------------------
      //
      public bool MultipleControls
      {
        get => mMultipleControls;
        set
        {
          // Turning off multiple-control mode is refused while more than one control is stored;
          // the user is told to delete one first, and the flag, the list and the preference stay
          // unchanged.
          if (MyControls.Count() > 1 && !value)
          {
            SetMessage(Resources.AppResource.PleaseDeleteAControlFirst);
            return;
          }
          if (mMultipleControls != value)
          {
            // The list is rebuilt with the new value before the field changes, because each
            // entry's CanBeDeleted comes from this flag; for example, turning the mode on makes
            // every entry deletable.
            LoadMyControls(value);
          }
          SetProperty(ref mMultipleControls, value);
          // Persisted so that InitStatusValues restores the mode on the next load.
          Xamarin.Essentials.Preferences.Set("PrefMultipleControls", value);
        }
      }
      // --------------------------------------------------------------
      //
      public bool SettingsOpen
      {
        get => mSettingsOpen;
        set => SetProperty(ref mSettingsOpen, value);
      }
      // --------------------------------------------------------------
      //
      public bool CanSetEas3NO
      {
        get => mCanSetEas3NO;
        set => SetProperty(ref mCanSetEas3NO, value);
      }
      // --------------------------------------------------------------
      //
      public IControlNO ControlItem
      {
        get => mControlItem;
        set => SetProperty(ref mControlItem, value);
      }
      // --------------------------------------------------------------
      //
      public ObservableCollection<ControlListItem> MyControls { get; private set; }
      /// <summary>
      /// ControlNOs mirrors MyControls as plain numbers; FreeControlNOs is the choice list for the
      /// settings dialog, holding the unused numbers plus, when editing, the control's own number.
      /// </summary>
      public ObservableCollection<IControlNO>      ControlNOs { get; private set; }
      public ObservableCollection<IControlNO>      FreeControlNOs { get; private set; }

      // --------------------------------------------------------------
      //
      public MyControlsViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService)
          : base(protocolService, eas3ActionService, broadcastService)
      {
        MyControls = new ObservableCollection<ControlListItem>();
        ControlNOs = new ObservableCollection<IControlNO>();
        FreeControlNOs = new ObservableCollection<IControlNO>();

        // Opens the settings dialog for an existing entry; all field updates run on the main
        // thread because they drive bound UI.
        OpenCommand = new Command<ControlListItem>((ControlListItem control) =>
          {
            Device.BeginInvokeOnMainThread(() =>
            {
              SettingsOpen   = true;
              ControlName    = control.ControlName;
              CanSetEas3NO   = true;
              ControlAddress = control.ControlAddress;
              PrevUIControlNO= control.UIControlNO;
              // Passing the 0-based number makes LoadFreeControls include this control's own UI
              // number among the free ones, so keeping the current number stays selectable; for
              // example, editing control 2 with 1, 2 and 3 stored gives 2, 4, 5.
              LoadFreeControls(FreeControlNOs, control.UIControlNO - 1); // add current EAS3 NO
              // Queued on the main thread after LoadFreeControls, so the index is looked up in the
              // freshly filled list.
              SetUniqueControlIndex(control.UIControlNO);
            });
          });
        // --------------------------------------------------------------
        // SetControlNoCommand is executed always at the end of the settings dialog (ok pressed)
        //
        SetControlNoCommand = new Command(async () =>
        {
          // UniqueControlIndex is a position in FreeControlNOs, not a control number; the selected
          // entry's number is the 1-based UI number, and eas3NO is the device's 0-based form.
          int uiEas3NO = FreeControlNOs.ElementAt(UniqueControlIndex).no;
          int eas3NO   = uiEas3NO - 1;
          var success  = false;
          if (!IPAddress.TryParse(ControlAddress, out var address))
          {
            SetMessage(string.Format(Resources.AppResource.InvalidIpAddress, ControlAddress));
            return;
          }
          // The device is renumbered only when an existing control is edited and a different
          // number was chosen; for example, editing control 2 and picking 4 calls SetEas3NO(3, 4,
          // address), and on success the preferences stored under 2 are dropped.
          if (CanSetEas3NO && uiEas3NO != PrevUIControlNO && PrevUIControlNO != -1)
          {
            success = await SetEas3NO(eas3NO, uiEas3NO, address);
            if (success)
            {
              RemoveControlPreferences(PrevUIControlNO);
              SetMessage(Resources.AppResource.Eas3NoSetSuccessfully);
            }
            else
            {
              SetMessage(Resources.AppResource.Error);
            }
          }
          // After a failed renumbering nothing is saved, so the entry stays under its old number;
          // the list is still reloaded and the dialog closed below.
          if (success || uiEas3NO == PrevUIControlNO || PrevUIControlNO == -1)
          {
            // save settings if setting the EAS3 NO is successful or if the name or IP adress are changed or a new entry is created
            //
            AddControlPreferences(uiEas3NO, ControlName, ControlAddress);
          }
          // Reloaded on the main thread because MyControls is bound to the view; PrevUIControlNO
          // is then reset so that no entry counts as being edited.
          Device.BeginInvokeOnMainThread(() => { LoadMyControls(MultipleControls); });
          PrevUIControlNO = -1;
          SettingsOpen    = false;
          // The shared ControlsChanged flag is raised after every commit, including one whose
          // renumbering failed.
          Eas3Globals.ControlsChanged = true;
        });
        // --------------------------------------------------------------
        //
        RemoveControlCommand = new Command<int>((int uiNO) =>
          {
            // The preferences are removed at once, while the list reload and any change of the
            // active control are queued to the main thread.
            RemoveControlPreferences(uiNO);

            Device.BeginInvokeOnMainThread(() =>
            {
              LoadMyControls(MultipleControls);
              // If the removed control was the active one, the first remaining entry becomes
              // active in the globals, in UIActiveControlNO and in the local copy; with no entries
              // left, nothing is reassigned.
              if (ActiveEas3NO == uiNO - 1)
              {
                var control = MyControls.FirstOrDefault();
                if (control != null)
                {
                  Eas3Globals.ActiveEas3NO = control.UIControlNO - 1;
                  Eas3Globals.Eas3Address = IPAddress.Parse(control.ControlAddress);
                  UIActiveControlNO = control.UIControlNO;
                  ActiveEas3NO = Eas3Globals.ActiveEas3NO;
                }
              }
            });
            Eas3Globals.ControlsChanged = true;
          });
        // --------------------------------------------------------------
        //
        AddControlCommand = new Command(() =>
          {
            // Nothing happens when all five numbers are taken, because GetFreeControlNO then
            // returns -1.
            var freeNO = GetFreeControlNO();
            if (freeNO > 0)
            {
              SettingsOpen   = true;
              // A new entry is named after its proposed number, for example "EAS3 3", and starts
              // without an address, so SetControlNoCommand rejects it until a valid IP address is
              // entered.
              ControlName    = string.Format("EAS3 {0}", freeNO);
              CanSetEas3NO   = true;
              ControlAddress = string.Empty;
              PrevUIControlNO= -1;
              // PrevUIControlNO - 1 is -2, so the match test in LoadFreeControls compares against
              // -1 and only unused numbers are listed.
              LoadFreeControls(FreeControlNOs, PrevUIControlNO - 1); // a new control has no previous EAS3 NO
              SetUniqueControlIndex(freeNO);
            }
          });
      }
      // --------------------------------------------------------------
      //
      protected override async Task InitStatusValues()
      {
        try
        {
          // The UI updates and the device query are queued on the main thread;
          // BeginInvokeOnMainThread returns at once, so base.InitStatusValues runs without waiting
          // for them.
          Device.BeginInvokeOnMainThread(async () =>
          {
            DoorOpen = Eas3Globals.Eas3DoorOpen;
            if (!DoorOpen)
            {
              SetMessage(Resources.AppResource.DoorClosedInServiceAP);
            }
            // Read current EAS3 number
            //
            var (rc, actNo)            = await mEas3ActionService.GetEas3NO();
            // The door hint is shown only when the preference allows it and it has not been closed
            // globally.
            DoorHintOpen               = Xamarin.Essentials.Preferences.Get("DoorOpenHint", true) && !Eas3Globals.DoorHintClosed;
            // The device's own number is preferred; if the read fails, the number kept in the
            // globals is used.
            ActiveEas3NO               = (rc == Eas3Globals.RC_SUCCESS) ? actNo : Eas3Globals.ActiveEas3NO;
            // The setter reloads the list only when the value changes, so the explicit call below
            // makes sure the list is built in every case.
            MultipleControls           = Xamarin.Essentials.Preferences.Get("PrefMultipleControls", false);
            LoadMyControls(MultipleControls);
          });
          await base.InitStatusValues();  // super init
        }
        catch (Exception e)
        {
          SetMessage(Resources.AppResource.InternalError);
          mProtocolService.Add($"InitStatusValues: initialization failed: {e.Message}.", Eas3Globals.PROT_ERR);
        }
      }
      // --------------------------------------------------------------
      //
      protected override async Task BundleListener(Eas3BundleData data)
      {
        await base.BundleListener(data);
        // After the base class handles a received bundle, the door state is refreshed from the
        // globals, which also updates DoorClosed.
        DoorOpen = Eas3Globals.Eas3DoorOpen;
      }
      // --------------------------------------------------------------
      // Dynamically add controls to my controls list
      //
      protected void LoadMyControls(bool multipleControls)
      {
        // Both lists are rebuilt from scratch out of preferences, so removed keys disappear and
        // the order always follows UI numbers 1 to 5.
        MyControls.Clear();
        ControlNOs.Clear();
        var uiNumbers = new List<int>() { 1, 2, 3, 4, 5 };
        
        uiNumbers.ForEach(no =>
        { 
          // A slot counts as stored only if its PrefControlNO key exists; name or address keys on
          // their own add no entry.
          if (Xamarin.Essentials.Preferences.ContainsKey("PrefControlNO" + no.ToString()))
          {
            var name = string.Format("EAS3 Nr. {0}", no);
            // get or use default
            //
            if (Xamarin.Essentials.Preferences.ContainsKey("PrefControlName" + no.ToString()))
            {
              name = Xamarin.Essentials.Preferences.Get("PrefControlName" + no.ToString(), name);
            }
            string addressText = null;
            if (Xamarin.Essentials.Preferences.ContainsKey("PrefControlAddress" + no.ToString()))
            {
              addressText = Xamarin.Essentials.Preferences.Get("PrefControlAddress" + no.ToString(), name);
            }
            // For example, with ActiveEas3NO 1 the entry for UI number 2 is active and shown bold,
            // and if it has no stored address it takes the address from the globals; other entries
            // without one get an empty address.
            var activeControl = (ActiveEas3NO == (no - 1));
            MyControls.Add(
              new ControlListItem
              {
                UIControlNO = no,
                ControlName = name,
                ControlAddress = addressText ?? (activeControl ? Eas3Globals.Eas3Address.ToString() : string.Empty),
                CanBeDeleted = multipleControls,
                ActiveControl = activeControl,
                FontAttributes = activeControl ? "Bold" : string.Empty
              });
          }
        });
        MyControls.ToList().ForEach(control =>
        {
          ControlNOs.Add(new ControlNO(control.UIControlNO));
        });
      }
      // --------------------------------------------------------------
      //
      protected void LoadFreeControls(ObservableCollection<IControlNO> freeControlNOs, int eas3NO)
      {
        // Yields every UI number from 1 to 5 that has no entry in MyControls, plus eas3NO + 1 when
        // eas3NO is the 0-based number of the control being edited.
        freeControlNOs.Clear();

        var uiNumbers = new List<int>() { 1, 2, 3, 4, 5 };
        uiNumbers.ForEach(no =>
        {
          var item = MyControls.FirstOrDefault(control => control.UIControlNO == no);
          if (item == null || no == (eas3NO + 1))
          {
            freeControlNOs.Add(new ControlNO(no));
          }
        });
      }
      // --------------------------------------------------------------
      // return the next free control NO
      //
      protected int GetFreeControlNO()
      {
        // Returns the lowest UI number without an entry, for example 3 when 1, 2 and 4 are stored,
        // or -1 when all five are used.
        int freeNO = -1;

        var uiNumbers = new List<int>() { 1, 2, 3, 4, 5 };
        uiNumbers.ForEach(no =>
        {
          var item = MyControls.FirstOrDefault(control => control.UIControlNO == no);
          if (item == null && freeNO < 0)
          {
            freeNO = no;
          }
        });
        return freeNO;
      }
      // --------------------------------------------------------------
      // Set the EAS3 number in the device
      //
      protected async Task<bool> SetEas3NO(int no, int uiNO, IPAddress address)
      {
        // These FluentAssertions checks throw when the number lies outside 0 to 4, so the caller
        // gets an exception rather than a false result.
        no.Should().BeGreaterThanOrEqualTo(0);
        no.Should().BeLessThanOrEqualTo(4); // max 5 controls

        // Whether the edited control is the active one is decided before the device call, so that
        // on success the active number can follow it.
        var active = (PrevUIControlNO - 1 == Eas3Globals.ActiveEas3NO);
        var (rc, eas3NO) = await mEas3ActionService.SetEas3NO(no, address);
        if (rc != Eas3Globals.RC_SUCCESS)
        {
          mProtocolService.Add($"SetEas3NO: Error while setting the EAS3 number to '{no}', return code: '{rc}'.", Eas3Globals.PROT_ERR);
          SetMessage(Resources.AppResource.ErrorWhileSettingEas3No);
          return false;
        }
        // verify the number of EAS3
        //
        await Task.Delay(750);
        (rc, eas3NO) = await mEas3ActionService.GetEas3NO(address);
        if (rc != Eas3Globals.RC_SUCCESS)
        {
          mProtocolService.Add($"SetEas3NO: Error while verifying the EAS3 number to '{no}', return code: '{rc}'.", Eas3Globals.PROT_ERR);
          SetMessage(Resources.AppResource.ErrorWhileSettingEas3No);
          return false;
        }
        // The renumbering counts only when a read-back from the same address, taken after a 750 ms
        // pause, reports the requested number; any mismatch logs a warning and returns false.
        if (eas3NO != no)
        {
          mProtocolService.Add($"SetEas3NO: verifying the EAS3 number '{no}' failed, current number is: '{eas3NO}'.", Eas3Globals.PROT_WARN);
          SetMessage(Resources.AppResource.ErrorWhileSettingEas3No);
          return false;
        }
        mProtocolService.Add($"SetEas3NO: Successfully switched to new EAS3 number '{no}'.", Eas3Globals.PROT_INF);
        // The global and local active numbers change only when the active control was the one
        // renumbered.
        if (active)
        {
          Eas3Globals.ActiveEas3NO = no;
          ActiveEas3NO = no;
        }
        return true;
      }
      // --------------------------------------------------------------
      //
      public bool IsActiveEas(int uiNO)
      {
        // Converts the 0-based active device number to 1-based UI numbering for the comparison.
        return uiNO == ActiveEas3NO + 1;
      }
      // --------------------------------------------------------------
      // Add control from preferences
      //
      protected void AddControlPreferences(int uiEas3NO, string name, string address)
      {
        // Keys are a prefix plus the UI number, for example PrefControlName4; an empty address is
        // not written, so an address already stored under the same number is kept.
        Xamarin.Essentials.Preferences.Set("PrefControlNO" + uiEas3NO.ToString(), uiEas3NO);
        if (!string.IsNullOrEmpty(address))
        {
          Xamarin.Essentials.Preferences.Set("PrefControlAddress" + uiEas3NO.ToString(), address);
        }
        // An empty name is replaced by "EAS3 n", which differs from the "EAS3 Nr. n" fallback that
        // LoadMyControls uses when no name is stored.
        if (!string.IsNullOrEmpty(name))
          Xamarin.Essentials.Preferences.Set("PrefControlName" + uiEas3NO.ToString(), name);
        else
          Xamarin.Essentials.Preferences.Set("PrefControlName" + uiEas3NO.ToString(), string.Format("EAS3 {0}", uiEas3NO));
      }
      // --------------------------------------------------------------
      // Remove control from preferences
      //
      protected void RemoveControlPreferences(int uiNO)
      {
        // Each of the three keys is removed only if it is present, so calling this for an unused
        // number does nothing.
        if (Xamarin.Essentials.Preferences.ContainsKey("PrefControlNO" + uiNO.ToString()))
        {
          Xamarin.Essentials.Preferences.Remove("PrefControlNO" + uiNO.ToString());
        }
        if (Xamarin.Essentials.Preferences.ContainsKey("PrefControlName" + uiNO.ToString()))
        {
          Xamarin.Essentials.Preferences.Remove("PrefControlName" + uiNO.ToString());
        }
        if (Xamarin.Essentials.Preferences.ContainsKey("PrefControlAddress" + uiNO.ToString()))
        {
          Xamarin.Essentials.Preferences.Remove("PrefControlAddress" + uiNO.ToString());
        }
      }
      // --------------------------------------------------------------
      //
      public void SetUniqueControlIndex(int uiNO)
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          // Runs on the main thread so that it sees FreeControlNOs after the queued
          // LoadFreeControls; ControlItem receives the matching entry and UniqueControlIndex its
          // position, for example 1 for number 4 in the list 2, 4, 5.
          var item = FreeControlNOs.FirstOrDefault(o => o.no == uiNO);
          ControlItem = item;
          var index = FreeControlNOs.IndexOf(item);  // note: main thread
          UniqueControlIndex = index;
        });
      }
    }  // class
  }  // Velmeto
