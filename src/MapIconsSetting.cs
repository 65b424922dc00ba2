/*
 * Holds a serialized list of per-mission-type colors, sprite names and scales, which
 * MapIcon.RefreshView looks up by type name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapIconsSetting : MonoBehaviour
{
    #region Serialization classes

    [Serializable]
    public class IconSetting
    {
        public string missionTypeName;
        public Color backColor;
        public string backSpriteName;
        public string iconSpriteName;

        public float backScale = 1f;
        public float iconScale = 1.5f;
    }
    #endregion

    public List<IconSetting> settingsList = new List<IconSetting>();

    public IconSetting GetSettingForType(string missionTypeName)
    {
        // Compares names case-insensitively and returns the first match, or null when none
        // matches.
        return settingsList.Find(s => s.missionTypeName.ToLower() == missionTypeName.ToLower());
    }
}
