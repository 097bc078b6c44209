namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// PIN levels of the EAS3 as used for a PIN level change.
    /// </summary>
    public enum EasPinLevel
    {
        /// <summary>
        /// User/installer (owner) level.
        /// </summary>
        Installer = 1,
    }
}
