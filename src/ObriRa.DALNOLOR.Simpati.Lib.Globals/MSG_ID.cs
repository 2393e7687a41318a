/*
 * Numbers message identifiers, mostly in blocks of a thousand; WPAGENT_ID_MIN 52000 and
 * WPAGENT_ID_MAX 52999 bound the agent block.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public enum MSG_ID
    {
        COM_ERROR = 50000,
        ID_WATCHDOGDRIVER = 50001,   // internal Messages

        WPAGENT_ID_MIN = 52000,
        WPAGENT_PROFILE_STRUCTURE_CHANGED = 52001,
        WPAGENT_SET_POINT_CHANGED = 52002,
        WPAGENT_WARN_MIN_CHANGED = 52003,
        WPAGENT_WARN_MAX_CHANGED = 52004,
        WPAGENT_ALARM_MIN_CHANGED = 52005,
        WPAGENT_ALARM_MAX_CHANGED = 52006,
        WPAGENT_CHAMBER_CONNECTED = 52007, 
        WPAGENT_CHAMBER_DISCONNECTED = 52008,
        WPAGENT_SIMPATI_CONNECTED = 52009,
        WPAGENT_SIMPATI_DISCONNECTED = 52010,
        WPAGENT_ID_MAX = 52999,

        EXT_MSG_SYS = 53000,
        EXT_MSG_CHB = 54000,

        ID_MSG_INTERN = 55000,

        /// <summary>
        /// CV_ALARM shares 55000 with ID_MSG_INTERN, so the two names are equal as enum values.
        /// </summary>
        CV_ALARM = 55000,
        CV_WARN = 56000,
        MV_ALARM = 57000,
        MV_WARN = 58000,
        CT_ALARM = 59000,
    }
}
