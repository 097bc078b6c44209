/*
 * Drives an EAS3 device through numbered web actions. Each public operation builds a
 * cmd_id/param_id/param_val query in CallAction, sends it over raw TCP or HTTP GET through
 * EasCall, and reads the XML reply through ParseEasResult and CheckEasResult into a return code, a
 * value string and the PIN level the device reports. Operations that need rights first call
 * ChangePinLevel, which may also move the phone onto the device's service WLAN and repoint
 * Eas3Globals.Eas3Address. Shared state lives in Eas3Globals (address, current PIN level, cached
 * heater number, burning phase), and callers overwrite it after each step. The firmware update
 * streams a compressed embedded .srec resource line by line and resumes from the position the
 * device reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

using FluentAssertions;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Tells the Xamarin linker to keep every member of this class, so members reached only through
    /// the interface or by reflection survive linking in release builds.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Eas3ActionService : IEas3ActionService
    {
        /// <summary>
        /// Service codes (param_id) of service commands.
        /// </summary>
        public enum Eas3ServiceCode
        {
            /// <summary>
            /// The only member takes its number from Eas3Constants.EAS3_PIN_OWNER, so it follows
            /// that constant whenever the constant changes.
            /// </summary>
            access_owner = Eas3Constants.EAS3_PIN_OWNER,
        }

        #region fields

        /// <summary>
        /// Transport for raw TCP calls in EasCall, which is the path used on every platform except
        /// UWP.
        /// </summary>
        protected ITcpHelperService mTcpHelperService;
        /// <summary>
        /// Log sink. Every step writes here with a severity (PROT_DBG, PROT_INF, PROT_WARN,
        /// PROT_ERR), and failures are reported through Rc codes rather than thrown to the caller.
        /// </summary>
        protected IProtocolService mProtocolService;
        /// <summary>
        /// Transport for the HTTP GET path in EasCall, used only when GetCallMethodForRuntime picks
        /// Get.
        /// </summary>
        protected IHttpHelperService mHttpHelperService;
        /// <summary>
        /// Phone-side WLAN control: ChangePinLevel uses it to join the service network and
        /// HomeWlanLogin uses it to join the home network.
        /// </summary>
        protected IWlanHelperService mWlanHelperService;

        #endregion

        #region .ctor

        /// <summary>
        /// Receives the four collaborators by injection and stores them without checks, so a null
        /// service only fails when a method first uses it.
        /// </summary>
        public Eas3ActionService(ITcpHelperService tcpHelperService,
            IProtocolService protocolService, IHttpHelperService httpHelperService,
            IWlanHelperService wlanHelperService) 
        {
            this.mTcpHelperService = tcpHelperService;
            this.mProtocolService = protocolService;
            this.mHttpHelperService = httpHelperService;
            this.mWlanHelperService = wlanHelperService;
        }

        #endregion

        #region IEas3ActionService implementation

        #region ChangePinLevel

        /// <summary>
        /// Changes the current pin level to given level.
        /// </summary>
        /// <param name="level">Level: 1=user/installer, 2=specialist, 3=EAS-service.</param>
        /// <param name="servicePassword">Service password (optional).</param>
        /// <param name="address">EAS3 address (default: set it via Globals.Eas3Address).</param>
        /// <returns>Task with int.</returns>
        public async Task<(int RC, int ChangedPinLevel)> ChangePinLevel(int level,
            string servicePassword = null, IPAddress address = null)
        {
            // The FluentAssertions check runs before the try block, so a level outside 0..3 throws
            // to the caller instead of becoming an Rc code.
            level.Should().BeGreaterOrEqualTo(0).And.BeLessOrEqualTo(3);

            this.mProtocolService.Add($"Start ChangePinLevel to level '{level}'.", Eas3Globals.PROT_DBG);

            try
            {
                // This first round trip only reads the level the device currently grants; the
                // parsed value decides whether a login is sent at all.
                var (rc, s, _) = await this.CallAction((int)ActionCodeExt.GET_USER_LEVEL,
                    isCollectionAction: false, address: address);

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add("ChangePinLevel: Existing PIN level cannot be detected.",
                        Eas3Globals.PROT_ERR);

                    // On failure the globally cached level is returned, not a fresh one. This
                    // method never writes Eas3Globals.CurrentPinLevel itself, so callers store
                    // whatever level it returns.
                    return (rc, Eas3Globals.CurrentPinLevel);
                }

                // if existing pin level is higher than our target we are ok
                if (!int.TryParse(s, out var existingPinLevel))
                {
                    this.mProtocolService.Add($"ChangePinLevel: Existing PIN level cannot be parsed: '{s}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, Eas3Globals.CurrentPinLevel);
                }

                // Example: the device reports 2 and level 1 is requested; since 2 >= 1 no login is
                // sent and the higher reported level 2 is returned.
                if (existingPinLevel >= level)
                {
                    this.mProtocolService.Add($"ChangePinLevel: PIN level '{level} already available'.",
                        Eas3Globals.PROT_INF);

                    return (rc, existingPinLevel);
                }

                // user/installer
                var action = 0;
                var newLevel = 0;

                // Levels 2 and 3 map to the same login action code, and the requested level is
                // sent as paramID in the call below. Level 0 reaches this switch only when the
                // device reported a negative level; the default branch then throws, the catch
                // below handles it, and the caller gets Rc.EXCEPTION.
                switch (level)
                {
                    case 1:
                        action = (int)ActionCodeExt.USER_LOGIN;

                        break;

                    // specialist
                    case 2:
                        action = (int)ActionCodeExt.SPECIALIST_LOGIN;

                        break;

                    // service
                    case 3:
                        action = (int)ActionCodeExt.SPECIALIST_LOGIN;

                        break;

                    default:

                        throw new NotImplementedException(
                            $"Unknown / not supported pin level detected: {level}!");
                }


                // Waits 750 ms between reading the level and sending the login. newLevel is the
                // 'p' attribute of the login reply as parsed by CheckEasResult, so it is the level
                // the device reports after the login.
                await Task.Delay(750);
                (rc, s, newLevel) = await this.CallAction(action, level,
                    isCollectionAction: false, address: address);

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"ChangePinLevel: PIN level cannot be set to '{level}'.",
                        Eas3Globals.PROT_ERR);

                    // A failed login returns the level that was read before the attempt.
                    return (rc, existingPinLevel);
                }

                // Only the service level needs the phone on the device's own service WLAN. After
                // this block, every later call without an explicit address goes to
                // ConnectService.AccessPointAddress through Eas3Globals.Eas3Address.
                if (level >= Eas3Constants.EAS3_PIN_SERVICE)
                {
                    // When the phone is already on EAS3SERVICE, the 20 s wait and the login are
                    // skipped, but the address is still switched below.
                    if (this.mWlanHelperService.GetCurrentWifiNetwork() != "EAS3SERVICE")
                    {
                        // big delay needed by internal device handling...
                        await Task.Delay(20000);

                        // The step counts as failed only when WlanLogin returns false and the
                        // phone is still not on EAS3SERVICE. A false result is tolerated if the
                        // network was joined anyway.
                        if (!await this.mWlanHelperService
                                .WlanLogin("EAS3SERVICE", servicePassword)
                                && this.mWlanHelperService.GetCurrentWifiNetwork() !=
                                "EAS3SERVICE")
                        {
                            // The CONNECTION_ERROR result carries the requested level, not a level
                            // confirmed by the device.
                            return ((int)Rc.CONNECTION_ERROR, level);
                        }
                    }

                    Eas3Globals.Eas3Address = ConnectService.AccessPointAddress;
                }

                // rc is OK at this point, and the level reported by the login reply is returned
                // after a final 750 ms pause.
                await Task.Delay(750);

                return (rc, newLevel);
            }
            catch (Exception e)
            {
                // Any exception, including the unsupported-level one from the switch, ends here
                // and yields Rc.EXCEPTION with the cached global level.
                this.mProtocolService.Add($"Unknown error in ChangePinLevel: '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION, Eas3Globals.CurrentPinLevel);
            }
        }

        #endregion

        #region GetSensorValue

        /// <summary>
        /// Gets the sensor value for given sensor.
        /// </summary>
        /// <param name="sensor">Sensor no: 0=VZ, 1=HG, 2=E-SV, 3=Aussen-Temp., 4=EchtzeitStatus, 5=MittelStatus, 6=9.0).</param>
        /// <returns>Task with string.</returns>
        public async Task<(int RC, int SensorValue)> GetSensorValue(int sensor)
        {
            // Valid sensor numbers are 0..7, one more than the summary lists. The assertion throws
            // before the try, so out-of-range input is not converted to a return code.
            sensor.Should().BeGreaterOrEqualTo(0).And.BeLessOrEqualTo(7);

            this.mProtocolService.Add($"Start GetSensorValue for sensor '{sensor}'.", Eas3Globals.PROT_DBG);

            try
            {
                var rc = (int)Rc.OK;

                // change pin level
                (rc, var level) = await this.ChangePinLevel(Eas3Constants.EAS3_PIN_OWNER);
                // The level returned by ChangePinLevel is stored before rc is checked, so the
                // global follows the last known device level even when the change failed.
                Eas3Globals.CurrentPinLevel = level;

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetSensorValue: PIN level could not be changed to 'owner'.",
                        Eas3Globals.PROT_WARN);

                    return (rc, 0);
                }

                // get sensor value
                string s = string.Empty;
                (rc, s, _) = await this.CallAction((int)ActionCodeExt.GET_TEMPERATURE,
                    paramID: sensor, isCollectionAction: false);

                // The sensor number is sent as param_id with an empty param_val, and the reply's
                // 'v' attribute holds the raw value string.
                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetSensorValue: Sensor value cannot be read.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                // A non-numeric reply gives value 0 together with the call's OK code, so a 0 with
                // OK can mean a real reading of 0 or an unparsable reply.
                if (!int.TryParse(s, out var val))
                {
                    this.mProtocolService.Add($"GetSensorValue: Sensor value cannot be parsed: '{s}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                return (rc, val);
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in GetSensorValue: '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION, 0);
            }
        }

        #endregion

        #region SetEAS3NO

        /// <summary>
        /// Set EAS3 NO. Must be between 0 and 4.
        /// </summary>
        /// <param name="no"></param>
        /// <param name="address">EAS3 address.</param>
        /// <returns>Return code.</returns>
        public async Task<(int RC, int No)> SetEas3NO(int no, IPAddress address = null)
        {
            // Accepts 0..4. As with the other assertions, this one throws outside the try block.
            no.Should().BeGreaterOrEqualTo(0).And.BeLessOrEqualTo(4);

            this.mProtocolService.Add($"Start SetEas3NO with no. '{no}'.", Eas3Globals.PROT_DBG);

            try
            {
                var rc = (int)Rc.OK;

                // change pin level
                (rc, var level) = await this.ChangePinLevel(Eas3Constants.EAS3_PIN_OWNER, address: address);
                // Stored before the rc check, as in the other operations that raise to owner
                // level.
                Eas3Globals.CurrentPinLevel = level;

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"SetEas3NO: PIN level could not be changed to 'owner'.",
                        Eas3Globals.PROT_WARN);

                    return (rc, 0);
                }

                // set EAS no
                string s = string.Empty;
                (rc, s, _) = await this.CallAction((int)ActionCodeExt.SET_EAS_NO,
                    paramVal: no.ToString(), isCollectionAction: false, address: address);

                // The number is sent as param_val with the default param_id from CallAction. The
                // address parameter is passed to both the PIN change and the write, so a device
                // other than the global one can be configured.
                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"SetEas3NO: EAS no. cant be set.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                // The value the device sends back is parsed and returned, so the caller gets the
                // device's echo rather than the requested number.
                if (!int.TryParse(s, out var val))
                {
                    this.mProtocolService.Add($"SetEas3NO: Return value cannot be parsed: '{s}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                return (rc, val);
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in SetEas3NO: '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION, 0);
            }
        }

        #endregion

        #region GetEAS3NO

        /// <summary>
        /// Reads the EAS number without raising the PIN level first, optionally from an explicit
        /// address. Failures and unparsable replies return 0 together with the call's code.
        /// </summary>
        public async Task<(int RC, int No)> GetEas3NO(IPAddress address = null)
        {
            this.mProtocolService.Add($"Start GetEas3NO.", Eas3Globals.PROT_DBG);

            try
            {
                var (rc, s, _) = await this.CallAction((int)ActionCodeExt.GET_EAS_NO,
                    isCollectionAction: false, address: address);

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetEas3NO: Error while getting EAS no.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                if (!int.TryParse(s, out var val))
                {
                    this.mProtocolService.Add($"GetEas3NO: Return value cannot be parsed: '{s}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                return (rc, val);
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in GetEas3NO: '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION, 0);
            }
        }

        #endregion

        #region ClearEasErrors

        /// <summary>
        /// Clears hardware errors.
        /// </summary>
        /// <returns>Return code.</returns>
        public async Task<int> ClearEasErrors()
        {
            this.mProtocolService.Add($"Start ClearEasErrors.", Eas3Globals.PROT_DBG);

            try
            {
                // This is the one action that CallAction still sends to the global address during
                // Eas3Globals.BurningPhase; every other action without an explicit address gets
                // SERVICE_UNAVAILABLE then.
                var (rc, _, _) = await this.CallAction((int)ActionCodeExt.EAS_CLEAR_ERRORS,
                    isCollectionAction: false);

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"ClearEasErrors: Failure.", Eas3Globals.PROT_ERR);

                    return rc;
                }

                // Any reply value is ignored; only the return code matters.
                return (int)Rc.OK;
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in ClearEasErrors: '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION);
            }
        }

        #endregion

        #region EasUpdate

        /// <summary>
        /// Updates the EasFirmware.
        /// </summary>
        /// <param name="emulate">True for testin purposes.</param>
        public async Task<int> EasUpdate(bool emulate = false)
        {
            this.mProtocolService.Add($"Start EasUpdate.", Eas3Globals.PROT_DBG);

            try
            {
                // get file content from embedded resource
                var content = await Eas3Globals.GetFromResource("velmeto_eas3_3_25.srec");

                // convert file content to array of single lines
                if (!string.IsNullOrEmpty(content))
                {
                    // Splits on CRLF and on the platform newline and drops empty entries, so blank
                    // lines and trailing line breaks add no records.
                    var lines = content.Split(new string[] { "\r\n", Environment.NewLine },
                        StringSplitOptions.None).Where(l => !string.IsNullOrEmpty(l)).ToArray();

                    var progress = 0;
                    // The factor comes from Eas3Globals and sets how many data lines CompressLines
                    // joins into one request.
                    var factor = Eas3Globals.GetUpdateFactor();

                    // A device position above 0 resumes the transfer. count starts one past that
                    // position, so the line index sent as paramID continues where the device
                    // stopped. Example: position 10 gives count 11, and the first 11 compressed
                    // lines are skipped.
                    var startLine = await this.GetUpdatePos();
                    var count = startLine > 0 ? startLine + 1 : 0;
                    // Pause after each successful or final line: 600 ms on iOS, 400 ms elsewhere.
                    var waitTime = Device.RuntimePlatform == Device.iOS ? 600 : 400;

                    // compress data lines
                    lines = this.CompressLines(lines, factor);

                    // max is taken after compression but before skipping, so progress and the
                    // last-line test use indexes into the full compressed list.
                    var max = lines.Length;

                    // reduce lines to given start line
                    if (startLine > 0)
                    {
                        // Skipping happens after compression because the resume position counts
                        // compressed lines, the same indexes that were sent as paramID.
                        lines = lines.Skip(count).ToArray();
                    }

                    // send every single line in the array to the EAS3 EasWebLib API
                    foreach (var line in lines)
                    {
                        var rc = (int)Rc.OK;
                        var res = string.Empty;
                        var error = 0;
                        // The final line is sent once and never retried or counted as a failure,
                        // so its outcome does not affect the result.
                        var isLastLine = count == max - 1;

                        do
                        {
                            // Emulation fakes a successful echo of the current line index, which
                            // runs the delays and progress reporting without any device traffic.
                            if (emulate)
                            {
                                rc = (int)Rc.OK;
                                res = count.ToString();
                            }
                            else
                            {
                                (rc, res, _) = await this.CallAction((int)ActionCodeExt.EAS_UPDATE,
                                    paramID: count, paramVal: line.Trim(), isCollectionAction: false);
                            }

                            // Each failed call adds one error and waits 1 s before the retry; a
                            // successful call waits the platform pause instead.
                            if (rc != (int)Rc.OK && !isLastLine)
                            {
                                error++;

                                this.mProtocolService.Add($"EasUpdate: Failure, line: '{count}', err: '{error}', content: '{line}'.",
                                    Eas3Globals.PROT_WARN);

                                await Task.Delay(1000);
                            }
                            else
                            {
                                await Task.Delay(waitTime);
                            }

                            // The device must echo the line index it stored. An OK call with a
                            // different echo adds an error and sets rc to UPDT_WRITE_FAULT, so the
                            // loop sends the same line again.
                            if (rc == (int)Rc.OK && res != count.ToString() && !isLastLine)
                            {
                                error++;
                                rc = (int)Rc.UPDT_WRITE_FAULT;
                            }
                        }
                        while (rc != (int)Rc.OK && error < 17 && !isLastLine);

                        // A line is retried until it succeeds or 17 errors accumulate. After 17
                        // errors the whole update stops and returns that line's code.
                        if (rc != (int)Rc.OK && !isLastLine)
                        {
                            this.mProtocolService.Add($"EasUpdate: Error on line '{count}'.", Eas3Globals.PROT_ERR);

                            return rc;
                        }

                        count++;

                        // Integer percentage over the full compressed list: count 50 of max 200
                        // gives 25, and the value reaches 100 after the last line. Subscribers
                        // receive it through MessagingCenter under 'update_progress'.
                        progress = count * 100 / max; // 0...100%
                        MessagingCenter.Send<Eas3ActionService, int>(this, "update_progress", progress);
                    }
                }

                // Also reached when the resource content is empty, so an empty firmware text
                // reports OK without sending anything.
                this.mProtocolService.Add($"Update finished.", Eas3Globals.PROT_DBG);

                return (int)Rc.OK;
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in EasUpdate: '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION);
            }
        }

        /// <summary>
        /// Gets the current update position.
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<int> GetUpdatePos()
        {
            try
            {
                // Returns 0, meaning start from the first line, when Eas3Globals reports no
                // position, when the call fails, when the value is not numeric, or on any
                // exception.
                if (!Eas3Globals.UpdatePosAvailable())
                {
                    return 0;
                }

                var rc = (int)Rc.OK;
                string s = string.Empty;

                (rc, s, _) = await this.CallAction((int)ActionCodeExt.EAS_UPDATE_POS,
                    isCollectionAction: false);

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetUpdatePos: Error getting update pos, return code: '{Eas3Globals.GetTextForRC(rc)}'.",
                        Eas3Globals.PROT_WARN);

                    return 0;
                }
                else
                {
                    this.mProtocolService.Add($"GetUpdatePos:  update pos is '{s}'.",
                        Eas3Globals.PROT_INF);

                    if (int.TryParse(s, out var lines))
                    {
                        return lines;
                    }
                }
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"GetUpdatePos: failed: {e.Message}",
                  Eas3Globals.PROT_ERR);
            }

            return 0;
        }

        #endregion

        #region GetBundle

        /// <summary>
        /// Gets the bundle for the given action.
        /// </summary>
        /// <param name="action">EAS action to call.</param>
        /// <param name="neededPinLevel">Needed pin level for given value.</param>
        /// <returns>Task with bundle values.</returns>
        public async Task<(int RC, IEnumerable<int> Values)> GetBundle(int action, int neededPinLevel = Eas3Constants.EAS3_PIN_ENDUSER)
        {
            // Both assertions run before the try, so a bad action code or level throws to the
            // caller.
            action.Should().BeGreaterThan(0).And.BeLessThan(99999);
            neededPinLevel.Should().BeGreaterOrEqualTo(0).And.BeLessOrEqualTo(3);

            this.mProtocolService.Add($"Start GetBundle for action '{action}'.", Eas3Globals.PROT_DBG);

            try
            {
                // Only levels above EAS3_PIN_ENDUSER trigger ChangePinLevel; at the default
                // end-user level the read runs with whatever level is current.
                var rc = (int)Rc.OK;

                // change pin level
                if (neededPinLevel > Eas3Constants.EAS3_PIN_ENDUSER)
                {
                    (rc, var level) = await this.ChangePinLevel(neededPinLevel);
                    Eas3Globals.CurrentPinLevel = level;

                    if (rc != (int)Rc.OK)
                    {
                        this.mProtocolService.Add($"GetBundle: PIN level could not be changed to '{neededPinLevel}'.",
                            Eas3Globals.PROT_WARN);

                        return (rc, new List<int>());
                    }
                }

                // get values
                var s = string.Empty;

                (rc, s, _) = await this.CallAction(action, isCollectionAction: true);

                // The call uses isCollectionAction true, so CheckEasResult returns the bundle text
                // (bdle or par/data) instead of the 'v' attribute.
                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetBundle: Sensor value cannot be read.",
                        Eas3Globals.PROT_ERR);

                    return (rc, new List<int>());
                }

                // Eas3BundleData.ParseData turns that text into integers. An empty result is
                // logged but still returned with the OK code, so callers must check the count.
                var data = Eas3BundleData.ParseData(s);

                if (data.Count() == 0)
                {
                    this.mProtocolService.Add($"GetBundle: data collection cannot be parsed: '{s}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, data);
                }

                return (rc, data);
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in GetBundle: '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION, new List<int>());
            }
        }

        #endregion

        #region GetHeaterNO

        public async Task<(int RC, int No)> GetHeaterNO(bool force = false)
        {
            this.mProtocolService.Add($"Start GetHeaterNO.", Eas3Globals.PROT_DBG);

            // A cached heater number above 0 is returned without device traffic unless force is
            // set. This method never writes the cache; GetHeaterParameter and SetHeaterParameter
            // store its result.
            if (!force && Eas3Globals.CurrentHeaterNO > 0)
            {
                return ((int)Rc.OK, Eas3Globals.CurrentHeaterNO);
            }

            try
            {
                var rc = (int)Rc.OK;

                // change pin level
                (rc, var level) = await this.ChangePinLevel(Eas3Constants.EAS3_PIN_OWNER);
                Eas3Globals.CurrentPinLevel = level;

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetHeaterNO: PIN level could not be changed to 'owner'.",
                        Eas3Globals.PROT_WARN);

                    return (rc, 0);
                }

                // get sensor value
                string s = string.Empty;
                (rc, s, _) = await this.CallAction((int)ActionCodeExt.HWG, 11,
                    isCollectionAction: false);

                // The number is read through the HWG action with paramID 11, after raising the PIN
                // level to owner.
                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetHeaterNO: Heater no cannot be read.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                if (!int.TryParse(s, out var val))
                {
                    this.mProtocolService.Add($"GetHeaterNO: Heater no cannot be parsed: '{s}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                return (rc, val);
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in GetHeaterNO: '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION, 0);
            }
        }

        #endregion

        #region GetHeaterParameter

        public async Task<(int RC, int ParamValue)> GetHeaterParameter(int paramID)
        {
            this.mProtocolService.Add($"Start GetHeaterParameter, paramID: '{paramID}'.",
                Eas3Globals.PROT_DBG);

            try
            {
                var (rc, no) = await this.GetHeaterNO();
                // The result is cached before rc is checked. A failed lookup therefore stores 0,
                // and the next GetHeaterNO call reads the device again instead of using the cache.
                Eas3Globals.CurrentHeaterNO = no;

                await Task.Delay(750);

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetHeaterParameter: Could not get current heater no.",
                        Eas3Globals.PROT_WARN);

                    return (rc, 0);
                }

                var s = string.Empty;
                // Heater-specific actions are consecutive codes starting at HEATER_PARAM_GET_1:
                // heater 1 uses GET_1 itself and heater 3 uses GET_1 + 2. paramID selects the
                // parameter.
                var action = (int)ActionCodeExt.HEATER_PARAM_GET_1 + Eas3Globals.CurrentHeaterNO - 1;

                (rc, s, _) = await this.CallAction(action, paramID);

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetHeaterParameter: Param '{paramID}' could not be get for Heater with NO '{Eas3Globals.CurrentHeaterNO}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                if (!int.TryParse(s, out var val))
                {
                    this.mProtocolService.Add($"GetHeaterParameter: Parameter value cannot be parsed: '{s}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                return (rc, val);
            }
            catch (Exception)
            {
                // Exceptions are returned as Rc.EXCEPTION without a log entry, unlike the other
                // operations.
                return ((int)Rc.EXCEPTION, 0);
            }
        }

        #endregion

        #region SetHeaterParameter

        public async Task<(int RC, int ParamValue)> SetHeaterParameter(int paramID, string paramVal)
        {
            this.mProtocolService.Add($"Start SetHeaterParameter, paramID: '{paramID}', paramVal: '{paramVal}'.",
                Eas3Globals.PROT_DBG);

            try
            {
                var (rc, no) = await this.GetHeaterNO();
                Eas3Globals.CurrentHeaterNO = no;

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"GetHeaterParameter: Could not get current heater no.",
                        Eas3Globals.PROT_WARN);

                    return (rc, 0);
                }

                // Here the 750 ms pause comes after the rc check, so a failed heater lookup
                // returns at once.
                await Task.Delay(750);

                var s = string.Empty;
                // Uses the same consecutive-code scheme starting at HEATER_PARAM_SET_1. paramVal
                // is sent as param_val, and the value in the device's reply is parsed as the
                // result.
                var action = (int)ActionCodeExt.HEATER_PARAM_SET_1 + Eas3Globals.CurrentHeaterNO - 1;

                (rc, s, _) = await this.CallAction(action, paramID, paramVal);

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"SetHeaterParameter: Param '{paramID}' with value '{paramVal}', action: '{action}' could not be set for Heater with NO '{Eas3Globals.CurrentHeaterNO}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                if (!int.TryParse(s, out var val))
                {
                    this.mProtocolService.Add($"GetHeaterParameter: Parameter value cannot be parsed: '{s}'.",
                        Eas3Globals.PROT_ERR);

                    return (rc, 0);
                }

                return (rc, val);
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in SetHeaterParameter, param '{paramID}' with value '{paramVal}': '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION, 0);
            }
        }

        #endregion

        #region HomeWlanLogin

        /// <summary>
        /// Settings EAS3 for home WLAN, then login home WLAN.
        /// </summary>
        /// <param name="ssid">Home WLAN SSID.</param>
        /// <param name="password">Home WLAN password.</param>
        /// <returns></returns>
        public async Task<int> HomeWlanLogin(string ssid, string password)
        {
            // An empty SSID or password throws before the try block.
            ssid.Should().NotBeNullOrEmpty();
            password.Should().NotBeNullOrEmpty();

            this.mProtocolService.Add($"Start HomeWlanLogin for ssid '{ssid}.'.", Eas3Globals.PROT_DBG);

            try
            {
                // change pin level
                var (rc, level) = await this.ChangePinLevel(Eas3Constants.EAS3_PIN_OWNER);
                Eas3Globals.CurrentPinLevel = level;

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"HomeWlanLogin: PIN level could not be changed to 'owner'.",
                        Eas3Globals.PROT_WARN);

                    return rc;
                }

                // Each device step below is spaced by 750 ms and copies the reply's PIN level into
                // the global. A failed CallAction returns the cached level, which leaves the
                // global as it was.
                await Task.Delay(750);
                (rc, _, level) = await this.CallAction((int)ActionCodeExt.HOME_WLAN_SSID_SET,
                    Eas3Constants.NO_PARAM_ID, ssid, false);
                Eas3Globals.CurrentPinLevel = level;

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"HomeWlanLogin: Setting home WLAN SSID '{ssid}' failed.",
                        Eas3Globals.PROT_WARN);

                    return rc;
                }

                await Task.Delay(750);

                // The device receives the encoded password while the log masks it; the plain
                // password is kept for the phone's own WlanLogin at the end.
                var encoded = Eas3Globals.EncodeWlanPassword(password);
                (rc, _, level) = await this.CallAction((int)ActionCodeExt.HOME_WLAN_PASSWORD_SET,
                    Eas3Constants.NO_PARAM_ID, encoded, false);
                Eas3Globals.CurrentPinLevel = level;

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"HomeWlanLogin: Setting home WLAN password failed.",
                        Eas3Globals.PROT_WARN);

                    return rc;
                }

                await Task.Delay(750);
                (rc, _, level) = await this.CallAction((int)ActionCodeExt.WLAN_MODE_SET, Eas3Constants.NO_PARAM_ID,
                    ((int)Eas3Constants.WLAN.HOME).ToString(), false);
                Eas3Globals.CurrentPinLevel = level;

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"HomeWlanLogin: Changing WLAN mode to home failed.",
                        Eas3Globals.PROT_WARN);

                    return rc;
                }

                await Task.Delay(750);
                (rc, _, level) = await this.CallAction((int)ActionCodeExt.WLAN_RESTART);
                Eas3Globals.CurrentPinLevel = level;

                if (rc != (int)Rc.OK)
                {
                    this.mProtocolService.Add($"HomeWlanLogin: Restart WLAN failed.",
                        Eas3Globals.PROT_WARN);

                    return rc;
                }

                // Only after the device restart does the phone join the same SSID; a failure here
                // yields CONNECTION_ERROR.
                if (!await this.mWlanHelperService.WlanLogin(ssid, password))
                {
                    this.mProtocolService.Add($"HomeWlanLogin: Login to home WLAN failed.",
                        Eas3Globals.PROT_WARN);

                    return (int)Rc.CONNECTION_ERROR;
                }

                this.mProtocolService.Add($"HomeWlanLogin for ssid '{ssid}.' successful.",
                    Eas3Globals.PROT_DBG);

                return (int)Rc.OK;
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in HomeWlanLogin: '{e.Message}'!",
                    Eas3Globals.PROT_ERR);

                return (int)Rc.EXCEPTION;
            }
        }

        #endregion

        #endregion

        #region internal

        /// <summary>
        /// Calls an EAS web action with given parameters.
        /// </summary>
        /// <param name="action">The EAS3 action code.</param>
        /// <param name="paramID">Additional parameter (optional).</param>
        /// <param name="paramVal">Additional parameter value (optional).</param>
        /// <param name="isCollectionAction">Is it a multi value action.</param>
        /// <param name="address">EAS3 address.</param>
        /// <returns></returns>
        public async Task<(int RC, string ReturnValue, int PinLevel)> CallAction(int action, int? paramID = null,
            string paramVal = null, bool isCollectionAction = false, IPAddress address = null)
        {
            // An explicit address overrides Eas3Globals.Eas3Address. The assertion below throws
            // outside the try when neither is set.
            var easAddress = address ?? Eas3Globals.Eas3Address;

            action.Should().BeGreaterThan(0).And.BeLessThan(99999);
            easAddress.Should().NotBeNull("CallAction: EAS3 address must be available!");

            // The value of the home WLAN password action is replaced by *** in the log.
            var logVal = action == (int)ActionCodeExt.HOME_WLAN_PASSWORD_SET ? "***" : paramVal;
            this.mProtocolService.Add($"Start CallAction for action '{action}' with paramID: '{paramID}', paramVal: {logVal}.", Eas3Globals.PROT_DBG);

            var returnVal = string.Empty;
            // pinLevel starts as the cached global and is replaced only by a parsed reply, so
            // every early return reports the cached level.
            var pinLevel = Eas3Globals.CurrentPinLevel;

            try
            {
                // During the burning phase, calls to the global address are refused except for
                // error clearing; calls with an explicit address bypass this check.
                if (address == null &&
                    Eas3Globals.BurningPhase &&
                    action != (int)ActionCodeExt.EAS_CLEAR_ERRORS)
                {
                    return ((int)Rc.SERVICE_UNAVAILABLE, null, Eas3Globals.CurrentPinLevel);
                }

                // Every request carries all three keys: a null paramID becomes
                // Eas3Constants.NO_PARAM_ID, and a null or empty paramVal becomes an empty string.
                // Example: action 5 with paramID 2 and no value builds
                // cmd_id=5&param_id=2&param_val=.
                var query = new List<KeyValuePair<string, string>>();

                query.Add(new KeyValuePair<string, string>("cmd_id", action.ToString()));

                if (paramID != null)
                {
                    query.Add(new KeyValuePair<string, string>("param_id", paramID.Value.ToString()));
                }
                else
                {
                    query.Add(new KeyValuePair<string, string>("param_id", Eas3Constants.NO_PARAM_ID.ToString()));
                }

                if (!string.IsNullOrEmpty(paramVal))
                {
                    query.Add(new KeyValuePair<string, string>("param_val", paramVal));
                }
                else
                {
                    query.Add(new KeyValuePair<string, string>("param_val", ""));
                }

                // FormUrlEncodedContent percent-encodes the values and EasCall reads it back as a
                // query string; the using block disposes it after the reply is handled.
                using (var formContent = new FormUrlEncodedContent(query))
                {
                    var (easRC, content) = await this.EasCall(easAddress, formContent, this.GetCallMethodForRuntime());

                    // check Eas3 http call result
                    if (easRC != (int)Rc.OK)
                    {
                        // Transport failures return their code with a null value and skip XML
                        // parsing.
                        return (easRC, null, Eas3Globals.CurrentPinLevel);
                    }

                    // parse eas result from Eas3
                    (easRC, returnVal, pinLevel) = this.CheckEasResult(content, action, isCollectionAction);

                    // CheckEasResult also checks that the reply names the same action, so a reply
                    // to another command comes back as EAS_RETURN_VALUE_NOT_CHECKED.
                    this.mProtocolService.Add($"CallAction: return value is '{returnVal}' for content: '{content}'.",
                        Eas3Globals.PROT_DBG);

                    return (easRC, returnVal, pinLevel);
                }
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Unknown error in CallAction: '{e.Message}', PIN level: '{pinLevel}'!",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.EXCEPTION, null, Eas3Globals.CurrentPinLevel);
            }
        }

        /// <summary>
        /// Does the http call to EAS WebService with given formular content.
        /// </summary>
        /// <param name="address">EAS3 address.</param>
        /// <param name="formContent">FormUrlEncodedContent (POST method) or query string from it (GET method).</param>
        /// <returns></returns>
        protected async Task<(int RC, string Content)> EasCall(IPAddress address, FormUrlEncodedContent formContent,
            CallMethod callMethod = CallMethod.Get)
        {
            formContent.Should().NotBeNull();

            this.mProtocolService.Add($"Start EasCall with call method '{callMethod}'.", Eas3Globals.PROT_DBG);

            try
            {
                var query = await formContent.ReadAsStringAsync().ConfigureAwait(false);
                // Queries for the home WLAN password action are logged as *** by matching the
                // leading cmd_id key, which CallAction always adds first.
                var logQuery = query.StartsWith($"cmd_id={(int)ActionCodeExt.HOME_WLAN_PASSWORD_SET}&") ? "***" : query;

                if (callMethod == CallMethod.Tcp)
                {
                    this.mProtocolService.Add($"EasCall: use TCP call for query '{logQuery}'.",
                        Eas3Globals.PROT_DBG);

                    var rc = (int)Rc.OK;
                    var content = string.Empty;
                    var repeat = false;
                    var repeatCount = 0;

                    // The TCP path sends the decoded query text, while the GET path below sends
                    // the still-encoded form.
                    query = WebUtility.UrlDecode(query);

                    do
                    {
                        (rc, content) = await this.mTcpHelperService.HttpCall(address, "/?" + query, true);
                        // Only FAILED_TO_OPEN_SOCKET is retried, up to four attempts in all:
                        // repeatCount 0, 1 and 2 allow a repeat, and 3 does not. Any other code
                        // returns after the first try.
                        repeat = rc == (int)Rc.FAILED_TO_OPEN_SOCKET && repeatCount < 3;

                        if (repeat)
                        {
                            this.mProtocolService.Add($"Repeat TCP call (count: '{repeatCount}').",
                                Eas3Globals.PROT_INF);
                        }

                        repeatCount++;
                    }
                    while (repeat);

                    this.mProtocolService.Add($"EasCall: return with rc: '{Eas3Globals.GetTextForRC(rc)}' and content: '{content}'.",
                        Eas3Globals.PROT_DBG);

                    return (rc, content);
                }
                else
                {
                    this.mProtocolService.Add($"EasCall: use HTTP/GET call for query '{logQuery}'.",
                        Eas3Globals.PROT_DBG);

                    var (rc, content) = await this.mHttpHelperService.HttpCall(address, "/?" + query);

                    this.mProtocolService.Add($"EasCall: return with rc: '{Eas3Globals.GetTextForRC(rc)}' and content: '{content}'.",
                        Eas3Globals.PROT_DBG);

                    return (rc, content);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged at info level and reported as CONNECTION_ERROR with null
                // content.
                this.mProtocolService.Add($"Unknown error in EasCall: '{e.Message}'!",
                    Eas3Globals.PROT_INF);

                return ((int)Rc.CONNECTION_ERROR, null);
            }
        }

        /// <summary>
        /// Parses the EAS result from EAS WebService.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        protected (int RC, XElement PAR, XElement BDLE) ParseEasResult(string content)
        {
            try
            {
                // NUL characters are stripped because XDocument.Parse rejects them. Null content
                // throws here and is caught as UNDEFINED_ERROR.
                content = content.Replace("\0", ""); // remove end of string chars
                // Looks for a body child under the root element, whatever the root's name; absent
                // elements give null rather than an error.
                var xml = XDocument.Parse(content).Root?.Element("body");
                var par = xml?.Element("par");
                var bdle = xml?.Element("bdle");

                // When there is no par element, a d element takes its place, and CheckEasResult
                // reads the same i, v and p attributes from it.
                if (par == null)
                {
                    // try bundle response
                    par = xml?.Element("d");
                }

                // OK only means the text was well-formed XML; par and bdle may still be null,
                // which CheckEasResult then rejects.
                return ((int)Rc.OK, par, bdle);
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"Error parsing EAS result '{content}': {e.Message}",
                    Eas3Globals.PROT_ERR);

                return ((int)Rc.UNDEFINED_ERROR, null, null);
            }
        }

        /// <summary>
        /// Check given content for reponse correctness.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="cmdID"></param>
        /// <param name="isCollectionAction"></param>
        /// <returns></returns>
        protected (int RC, string Value, int PinLevel) CheckEasResult(string content, int? cmdID = null,
            bool isCollectionAction = false)
        {
            try
            {
                // parse content to XML
                var (rc, par, bdle) = this.ParseEasResult(content);

                if (rc != (int)Rc.OK)
                {
                    return (rc, null, Eas3Globals.CurrentPinLevel);
                }

                // read return value
                var retCmdID = par?.Attribute("i")?.Value;
                var retVal = par?.Attribute("v")?.Value;
                var retPinLevel = par?.Attribute("p")?.Value;

                // A reply must carry numeric i and p attributes, and i must match cmdID when one
                // is given; any violation throws into the catch below. Example: <r><body><par
                // i="5" v="12" p="1"/></body></r> checked for action 5 yields (OK, "12", 1).
                if (string.IsNullOrEmpty(retCmdID))
                {
                    throw new System.MissingFieldException("Return value 'i' must not be null!");
                }

                if (!int.TryParse(retCmdID, out var valCmdID))
                {
                    throw new System.Exception($"Return value 'i' ('{retCmdID}') must be numeric!");
                }

                if (!int.TryParse(retPinLevel, out var pinLevel))
                {
                    throw new System.Exception($"Return value 'p' ('{retPinLevel}') must be numeric!");
                }

                if (cmdID != null && cmdID.Value != valCmdID)
                {
                    throw new System.Exception($"Return value 'i' ('{retCmdID}') must be equal to cmdID (action) '{cmdID}'!");
                }

                // special handling for bundle request
                if (isCollectionAction)
                {
                    // For bundle actions the text of bdle wins over par/data, and either one
                    // replaces the 'v' attribute; if neither exists, the 'v' value stays.
                    if (bdle != null)
                    {
                        retVal = bdle.Value;
                    }
                    else
                    {
                        var data = par?.Element("data");

                        if (data != null)
                        {
                            retVal = data.Value;
                        }
                    }
                }

                return ((int)Rc.OK, retVal, pinLevel);
            }
            catch (Exception e)
            {
                // Every check failure maps to EAS_RETURN_VALUE_NOT_CHECKED with the cached PIN
                // level and is logged at info level.
                this.mProtocolService.Add($"CheckEasResult: Error checking EAS result '{content}': {e.Message}",
                    Eas3Globals.PROT_INF);

                return ((int)Rc.EAS_RETURN_VALUE_NOT_CHECKED, null, Eas3Globals.CurrentPinLevel);
            }
        }

        /// <summary>
        /// Gets the call method for Xamarin.Runtime.
        /// TCP not directly callable from Uwp desktop, so use Http/GET instead.
        /// </summary>
        /// <returns>CallMethod enum.</returns>
        protected CallMethod GetCallMethodForRuntime()
        {
            // Every platform other than UWP, including Android and iOS, uses the raw TCP helper.
            return Device.RuntimePlatform == Device.UWP ? CallMethod.Get : CallMethod.Tcp;
        }

        /// <summary>
        /// Compresses given data lines by factor.
        /// </summary>
        /// <param name="data">Lines to compress.</param>
        /// <param name="factor">Compression factor.</param>
        /// <returns>String array (compressed lines).</returns>
        protected string[] CompressLines(string[] data, int factor = 2)
        {
            try
            {
                var length = data.Length;
                var list = new List<string>();
                var total = 0;

                // header
                list.Add(data[total]);
                total++;

                var end = length - 3;

                do
                {
                    var count = factor;

                    // The last group takes whatever lines remain when fewer than factor are left.
                    if (end < count)
                        count = end;

                    var line = string.Empty;

                    for (var i = 0; i < count; i++)
                    {
                        line += data[total + i].Trim();
                    }

                    total += count;
                    end -= count;

                    list.Add(line);
                }
                while (end > 0);

                // footer
                list.Add(data[length - 2]);
                list.Add(data[length - 1]);

                return list.ToArray();
            }
            catch (Exception e)
            {
                this.mProtocolService.Add($"CompressLines: Error while compressing array: {e.Message}",
                    Eas3Globals.PROT_INF);

                // On any exception, such as indexing into an empty array, the input is returned
                // uncompressed, so the update then sends one line per request.
                return data;
            }
        }

        #endregion
    }
}
