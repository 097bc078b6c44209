namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Action codes of the EAS3 controller (cmd_id of an action call). Valid codes lie between 1 and 99998.
    /// The heater parameter codes are per heater: HEATER_PARAM_GET_1/SET_1 + heater number - 1.
    /// </summary>
    public enum ActionCodeExt
    {
        GET_USER_LEVEL = 200,
        USER_LOGIN = 201,
        SPECIALIST_LOGIN = 202,
        SET_EAS_NO = 210,
        GET_EAS_NO = 211,
        EAS_CLEAR_ERRORS = 220,
        GET_TEMPERATURE = 230,
        HWG = 240,
        HOME_WLAN_SSID_SET = 300,
        HOME_WLAN_PASSWORD_SET = 301,
        WLAN_MODE_SET = 302,
        WLAN_RESTART = 303,
        EAS_UPDATE = 310,
        EAS_UPDATE_POS = 311,
        HEATER_PARAM_GET_1 = 1000,
        HEATER_PARAM_SET_1 = 1100,
    }
}
