namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Provide powermanager lock service for an .Net standard lib or API app.
    /// </summary>
    public interface IPowerManagerService
    {
        /// <summary>
        /// Prevent this device to power off (aka. sleep).
        /// </summary>
        void PreventSleepMode();

        /// <summary>
        /// Allow this device to power off (aka. sleep) if the OS wants so.
        /// </summary>
        void AllowSleepMode();
    }
}
