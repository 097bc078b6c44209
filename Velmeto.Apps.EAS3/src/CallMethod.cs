namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Defines the method to make EAS3 calls.
    /// </summary>
    public enum CallMethod
    {
        /// <summary>
        /// Standard web page layout calls.
        /// </summary>
        Get,

        /// <summary>
        /// Faster calls style as used in the app itself.
        /// </summary>
        Post,

        /// <summary>
        /// Socket call used for installer connections.
        /// </summary>
        Tcp,
    }
}
