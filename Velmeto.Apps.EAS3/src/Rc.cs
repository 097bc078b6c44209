namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Return codes of the EAS3 action service. They are the codes of <see cref="Eas3Globals"/> (RC_*),
    /// so that <see cref="Eas3Globals.GetTextForRC(int)"/> describes every one of them.
    /// </summary>
    public enum Rc
    {
        OK = Eas3Globals.RC_SUCCESS,
        UNDEFINED_ERROR = Eas3Globals.RC_XML_PARSE_FAILED,
        EAS_RETURN_VALUE_NOT_CHECKED = Eas3Globals.RC_XML_CHECK_FAILED,
        EXCEPTION = Eas3Globals.RC_ACTION_FAILED,
        FAILED_TO_OPEN_SOCKET = Eas3Globals.RC_HTTP_FAILED,
        SERVICE_UNAVAILABLE = Eas3Globals.RC_BURNING_PHASE,
        CONNECTION_ERROR = Eas3Globals.RC_CONNECTION_FAILED,
        UPDT_WRITE_FAULT = Eas3Globals.RC_UPDATE_LINE_WRONG,
    }
}
