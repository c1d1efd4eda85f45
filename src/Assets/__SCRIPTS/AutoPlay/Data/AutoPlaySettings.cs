/*
 * Stores the record on/off switch in PlayerPrefs as an int that defaults to 1. Toggling negates
 * the stored value, so any positive value means on.
 */
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.AutoPlay
{
    public static class AutoPlaySettings
    {
        private const string RECORD_ON = "RecordOn";

        public static void SwitchRecordValue()
        {
            PlayerPrefs.SetInt(RECORD_ON, PlayerPrefs.GetInt(RECORD_ON, 1) * -1);
        }
        
        public static bool IsRecordOn()
        {
            return PlayerPrefs.GetInt(RECORD_ON, 1) > 0;
        }
    }
}
