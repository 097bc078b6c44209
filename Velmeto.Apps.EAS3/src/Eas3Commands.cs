namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// EAS3 commands (cmd_id) sent by the option settings.
    /// </summary>
    public static class Eas3Commands
    {
        public enum Commands
        {
            /// <summary>
            /// Sets the broadcast speed (param_val).
            /// </summary>
            cmdSetSpeed = 600,
        }
    }
}
