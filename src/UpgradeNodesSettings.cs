/*
 * Holds inspector-set colors for upgrade tree buttons and icons, plus per-upgrade-type display
 * settings. GetSetting is the lookup by type.
 */
using UnityEngine;
using FastGUIExcludedDynamic;
using System.Collections.Generic;
using System.Linq;

public class UpgradeNodesSettings : MonoBehaviour {
    public UpgradeTypeSetting[] settings;

    [SerializeField]
    public Color btLockedOutlineColor = Color.grey;
    [SerializeField]
    public Color btUpgradedOutlineColor = Color.white;
    [SerializeField]
    public Color btAvailableOutlineColor = Color.white;
    [SerializeField]
    public Color btLockedColor = Color.grey;
    [SerializeField]
    public Color btUpgradedColor= Color.blue;
    [SerializeField]
    public Color btFailedColor = Color.red;
    [SerializeField]
    public Color upgradeLockedBackColor = Color.grey;
    [SerializeField]
    public Color iconTap2FireColor = Color.blue;
    [SerializeField]
    public Color iconHealthColor = Color.red;

    Dictionary<UpgradeTreeData.UpgradeType, UpgradeTypeSetting> _map;

    public UpgradeTypeSetting GetSetting(UpgradeTreeData.UpgradeType type)
    {
        if (_map == null) {
            // The map is built once, on the first call. Later edits to settings are not picked up.
            // Two entries with the same type make ToDictionary throw, and asking for a type with
            // no entry throws KeyNotFoundException.
            _map = settings.ToDictionary(s => s.type);
        }

        return _map[type];
    }

    [System.Serializable]
    public class UpgradeTypeSetting {
        [SerializeField]
        public UpgradeTreeData.UpgradeType type;
        [SerializeField]
        public string iconName = "HUDIconScan";
        [SerializeField]
        public Color backColor = Color.red;
        [SerializeField]
        public float scale = 1;
        [SerializeField]
        public float iconScale = 1;
    }
}
