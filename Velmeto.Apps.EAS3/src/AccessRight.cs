namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Defines the access right levels for EAS3 operation.
    /// </summary>
    public enum AccessRight
    {
        /// <summary>
        /// Normal user with limited rights.
        /// </summary>
        User = 0,

        /// <summary>
        /// Owner of the fireplace with admin rights for some settings.
        /// </summary>
        Owner = 1,

        /// <summary>
        /// Administration to configure heater specific engine settings.
        /// </summary>
        Handicraft = 2,

        /// <summary>
        /// Service access for extended administration rights.
        /// </summary>
        Service = 3,
    }
}
