namespace Velmeto.Apps.EAS3
{
    // The protocol levels under the names the callers use. All of them are the levels of
    // Eas3Globals (PROT_TRC, PROT_DBG, PROT_INF, PROT_WARN, PROT_ERR), the ones the protocol
    // service records and the protocol page filters by.

    public static class LogLevel
    {
        public const int DEBUG = Eas3Globals.PROT_DBG;
        public const int INFO = Eas3Globals.PROT_INF;
        public const int WARN = Eas3Globals.PROT_WARN;
        public const int ERROR = Eas3Globals.PROT_ERR;
    }

    public static class Eas3LogLevel
    {
        public const int INFO = Eas3Globals.PROT_INF;
        public const int WARNING = Eas3Globals.PROT_WARN;
        public const int ERROR = Eas3Globals.PROT_ERR;
    }

    public static class eProtocolLevel
    {
        public const int Debug = Eas3Globals.PROT_DBG;
        public const int Error = Eas3Globals.PROT_ERR;
        public const int Fatal = Eas3Globals.PROT_ERR;
    }

    public static class ProtocolLevel
    {
        public const int Debug = Eas3Globals.PROT_DBG;
        public const int Info = Eas3Globals.PROT_INF;
        public const int Warning = Eas3Globals.PROT_WARN;
        public const int Error = Eas3Globals.PROT_ERR;
    }

    public static class Protocol
    {
        public static class ProtocolLevel
        {
            public const int Info = Eas3Globals.PROT_INF;
            public const int Warning = Eas3Globals.PROT_WARN;
            public const int Error = Eas3Globals.PROT_ERR;
        }
    }
}
