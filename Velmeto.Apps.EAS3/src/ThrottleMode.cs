namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// <para>These values directly relate to the current EAS service throttle mode.</para>
    /// <para>By default, the service starts off in an open (100%) mode.</para>
    /// <para>These values represent valid inputs to the throttle override command as well as the state of the EAS line.</para>
    /// </summary>
    public enum ThrottleMode : int
    {
        /// <summary>
        /// <para>This value is not actually used on the service, this value can be used as a flag to bypass throttle commands within the app.</para>
        /// </summary>
        NoThrottle = 0,

        /// <summary>
        /// <para>Open throttle state means 100% and has no throttle override layer in place.</para>
        /// </summary>
        Open = 1,

        /// <summary>
        /// <para>One quarter throttle state</para>
        /// </summary>
        OneQuarter = 2,

        /// <summary>
        /// <para>Half throttle state</para>
        /// </summary>
        Half = 3,

        /// <summary>
        /// <para>Three fourths throttle state</para>
        /// </summary>
        ThreeQuarter = 4,

        /// <summary>
        /// <para>Fully throttled state</para>
        /// </summary>
        Closed = 5,
    }
}
