/*
 * Holds the player's entire save as one SaveData object made of per-area sections and exposes each
 * section's controller. Awake loads the XML save, falling back to a fresh starting profile when
 * reading throws or the version is older. It then requests a save and refreshes mission pools.
 * Each Update ticks stats and upgrades, then writes the save to cloud and local storage when Save
 * was called or, with autosave on, when any controller reports pending changes.
 */
using System;
using Mono.Xml;
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Object=System.Object;

// Logger for save purposes
public class SaveLogger : LoggerSingleton<SaveLogger>
{
    public SaveLogger()
    {
        SetLoggerName("Player.Save");
        SetLevel(Level.Finer);
    }
}

public class PlayerInfo : MonoBehaviourExt
{
    public class SaveData
    {
        /// <summary>
        /// LoadImpl discards any save whose version is below SaveVersion.
        /// </summary>
        [XmlAttribute]
        public int version = 2; //raise up every time you must drop older saves

        public AbilitiesSave abilities = new AbilitiesSave();
        public StatsSave stats = new StatsSave();
        public MissionsSave missions = new MissionsSave();
        public WeaponsSave weapons = new WeaponsSave();
        public ConsumablesSave consumables = new ConsumablesSave();
        public MGMCodesSave mgmCodes = new MGMCodesSave();
        public UpgradesSave upgrades = new UpgradesSave();
        public StatisticsSave statistics = new StatisticsSave();
    }
    
    private const int SaveVersion = 2;

    public bool autoSaveEnabled { get; set; }

    private SaveData _save;

    public AbilitiesSave.Controller abilities { get { return _save.abilities.controller; } }
    public StatsSave.Controller stats { get { return _save.stats.controller; } }
    public MissionsSave.Controller missions { get { return _save.missions.controller; } }
    public WeaponsSave.Controller weapons { get { return _save.weapons.controller; } }
    public ConsumablesSave.Controller consumables { get { return _save.consumables.controller; } }
    public MGMCodesSave.Controller mgmCodes { get { return _save.mgmCodes.controller; } }
    public UpgradesSave.Controller upgrades { get { return _save.upgrades.controller; } }
    public StatisticsSave.Controller statistics { get { return _save.statistics.controller; } }

    private bool _forcedSave;

    /// <summary>
    /// Uses | rather than ||, so CheckFlush is called on every controller even after one returns
    /// true.
    /// </summary>
    private bool CheckFlushAll()
    {
        return  abilities.CheckFlush() |
                stats.CheckFlush() |
                missions.CheckFlush() |
                weapons.CheckFlush() |
                consumables.CheckFlush() |
                mgmCodes.CheckFlush() |
                upgrades.CheckFlush() |
                statistics.CheckFlush()
            ;
    }
    
    /// <summary>
    /// Only sets a flag; the write happens on the next Update, even when autosave is disabled.
    /// </summary>
    public void Save()
    {
        _forcedSave = true;
    }

    public void ReloadSave()
    {
        LoadImpl();
    }

    public CloudStorageManager.CloudSaveData GetCloudSaveData()
    {
        return new CloudStorageManager.CloudSaveData
                   {
                       playerSaveData = _save
                   };
    }

    /// <summary>
    /// LoadImpl has to run first, because every controller property reads _save.
    /// </summary>
    void Awake()
	{
        autoSaveEnabled = true;
	    LogTo("Player.PlayerInfo");
        LoadImpl();
        Save();
        missions.Refresh();
	}

	void Update()
	{
		stats.Update();
		// Upgrades are ticked only while autosave is enabled.
		if (autoSaveEnabled)
			upgrades.Update(false);
        bool save = autoSaveEnabled && CheckFlushAll();
		if (_forcedSave || save)
		{
			SaveImpl();
			_forcedSave = false;
		}
	}

    /// <summary>
    /// Deletes the save file and reloads the first scene.
    /// </summary>
    public void ResetProgress()
    {
        File.Delete(System.IO.Path.Combine(StorageManager.PersistentDataPath, Const.SaveFileName));
        Application.LoadLevel(0);
    }

    /// <summary>
    /// _save is replaced before anything else so that the controller properties below act on the
    /// new sections. The rest grants the starting money, RP, weapon, energy and consumables from
    /// the common data.
    /// </summary>
    void FirstStart()
    {
        _save = new SaveData();
        var common = Singleton.data.common;
        
        stats.EarnMoney("hard", common.startHard, string.Empty, string.Empty, "CREDIT_GC_PURCHASE");
        stats.EarnMoney("soft", common.startSoft, string.Empty, string.Empty, "CREDIT_GC_PURCHASE");
        stats.xp = 1;
        stats.EarnRP(common.startRp, string.Empty, string.Empty);
		stats.tutorialSCReward = common.tutorialSCReward;
        weapons.AddWeapon(common.startWeapon);
        weapons.EquipWeapon(common.startWeapon);
        missions.Refresh();

        stats.FulfillEnergy();
        consumables.AddConsumable("pointShooting", 1);
        consumables.AddConsumable("scan", 1);
        consumables.AddConsumable("medkit", common.startMedkits);
		consumables.AddConsumable("drone", common.startDrones);
        consumables.AddConsumable("revive", 1);
        consumables.AddConsumable("armor", 1);
        
        App.FirstGameLaunch = true;
        Save();
    }

	void LoadImpl()
	{
        bool valid = true;
        try
        {
            // Any exception from reading, such as a corrupted file, leads to a fresh profile
            // below.
            _save = (SaveData) StorageManager.ReadXml(Const.SaveFileName, typeof (SaveData));
        }
        catch (Exception)
        {
            // if file is corrupted or not installed then initialize first start parameters
            valid = false;
        }
        if (_save != null && _save.version < SaveVersion)
            valid = false;
        if (!valid)
			FirstStart();
        
        //everything is okay now, just check persistence
        CheckSavePersistence();
	}
    
	private void SaveImpl()
	{
        // The cloud copy is sent before the local XML file is written, and both happen while
        // holding a lock on the save object.
        lock (_save)
        {
            Singleton.cloudStorage.SaveToCloud(GetCloudSaveData());
		    StorageManager.WriteXml(Const.SaveFileName, _save);
        }
        
	}

    void CheckSavePersistence()
    {
        weapons.CheckPersistence();
    }
}
