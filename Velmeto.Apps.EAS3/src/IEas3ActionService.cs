using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Declare the EAS3 unit (serial) no. to communicate with.
    /// </summary>
    public interface IEas3ActionService
    {
        /// <summary>
        /// Performs a HttpHelperService.HttpCall() operation and checks for JSON structure and e.error 
        /// in Response property content string.
        /// </summary>
        /// <returns>Return code, respond text, PIN level</returns>
        Task<(int RC, string ReturnValue, int PinLevel)> CallAction(int action, int? paramID = null, string paramVal = null, bool isCollectionAction = false, IPAddress address = null);

        /// <summary>
        /// Directed call to login into an existing WLAN network.
        /// </summary>
        Task<int> HomeWlanLogin(string ssid, string password);

        /// <summary>
        /// Change the heater operation PIN level.
        /// </summary>
        Task<(int RC, int ChangedPinLevel)> ChangePinLevel(int level, string servicePassword = null, IPAddress address = null);

        /// <summary>
        /// Extract a distinct sensor value from the dictionary object.
        /// </summary>
        /// <returns>error: 0 = sensor item was found, n &lt; 0: issue</returns>
        Task<(int RC, int SensorValue)> GetSensorValue(int sensor);

        /// <summary>
        /// Get the heater NO status content object and refresh the Getter text with information
        /// about the unit type.
        /// <para>This collection of heater items is lazy loaded. As it does not change often
        /// we can live with the cache content.</para>
        /// </summary>
        Task<(int RC, int No)> GetHeaterNO(bool force = false);

        /// <summary>
        /// Read a single BCOXXX point of the heater statistics collection items.
        /// <para>This is a lazy load collection. As it does not change often we can live with the cache content.</para>
        /// <para>This method has no retry support. If a value was not found is may have a fallback value or error.</para>
        /// <para>Please only call from main or other retry safe methods.</para>
        /// </summary>
        Task<(int RC, int ParamValue)> GetHeaterParameter(int paramID);

        /// <summary>
        /// Set a dedicated heater parameter with retry support.
        /// </summary>
        Task<(int RC, int ParamValue)> SetHeaterParameter(int paramID, string paramVal);

        /// <summary>
        /// Query a bundle of values in one direction.
        /// <para>Wrap call in a pin level change request based on <paramref name="neededPinLevel"/>. Only expert level and above
        /// needs this explicit level change, but there is already an automatic level change for expert level in this method.
        /// The level is reset to user after the bundle was read.</para>
        /// </summary>
        Task<(int RC, IEnumerable<int> Values)> GetBundle(int action, int neededPinLevel = Eas3Constants.EAS3_PIN_ENDUSER);

        /// <summary>
        /// Clear all current EAS3 error codes using a GET call.
        /// </summary>
        Task<int> ClearEasErrors();

        /// <summary>
        /// Broadcast in Hotspot.
        /// <para>call.err and eas.err maybe set if EAS3 controlling one to fwd the message to the controlled one and
        /// the call to this one fails.</para>
        /// </summary>
        Task<int> EasUpdate(bool emulate = false);

        /// <summary>
        /// Set the EAS3 default NO. as reported by Flash-2-Flash request. This NO is used implicit if NO 
        /// is needed for sending or receiving EAS3 data to or from other units in wider EAS3 network.
        /// <para>The address is needed if this call is reused to accept new address from another WLAN control unit.</para>
        /// </summary>
        Task<(int RC, int No)> SetEas3NO(int no, IPAddress address = null);

        /// <summary>
        /// Request the current EAS3 control network serial ID and make it available for implicit use
        /// until it is changed again.
        /// </summary>
        Task<(int RC, int No)> GetEas3NO(IPAddress address = null);
    }
}
