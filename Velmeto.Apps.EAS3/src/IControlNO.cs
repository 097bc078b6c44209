namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Helper interface an EAS bundle can provide if there is a secondary control unit and 
    /// needs IP4 and SSID specific to this device but derived from the bundle.
    /// </summary>
    public interface IControlNO
    {
        /// <summary>
        /// A control no. as assigned to the value.
        /// </summary>
        int no { get; }
    }
}
