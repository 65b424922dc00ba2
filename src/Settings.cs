/*
 * Keeps user preferences in a SavedData object, which is read from and written to an XML settings
 * file. Properties expose the preferences, and most setters raise onSettingsChanged. Several
 * control properties are worked out from AlternativeControls or are fixed constants, not read from
 * their own stored fields. Awake loads the file, saves it back, subscribes UpdateVolume to the
 * event and applies the volumes once.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;

using Zenmetor.SoundManager;

public class Settings : MonoBehaviourExt {

	public class SavedData
	{
		// toggles
		public bool MiniZombieControls;
		public bool InvertYAxis;
		public bool TapToCover;
		public bool HoldToCover;
		public bool AutoFire;
		public bool AutoRotate;
		public bool SwipeToChangeCover;
		public bool AutoChangeCovers;
		public bool AutoSnap;
		public bool TwoZonesControls;
		public bool MaintainSignIn;

		// floats
		public float Sensitivity = 1;
		public float SoundVolume = 1;
		public float MusicVolume = 0.5f;
		public bool Notifications = true;
		public float FireStateFov = 30;

		// old
		public bool LimitedActivePauseTime = true;

		// not saved to xml 
		[XmlIgnore]
		public bool AlternativeControls = true;
	}
	
	/// <summary>
	/// The empty delegate default means raising the event never hits a null delegate, even with no
	/// subscribers.
	/// </summary>
	public event Action onSettingsChanged = delegate {};

	private SavedData _data = new SavedData();


	public bool InvulnerablePlayer;

	public bool ZombieAnimations = true;
	public bool ZombieRender     = true;
	public bool ZombieUpdate     = true;
	public int ZombieSkinQuality;
	
	public bool SwipeBlocksInput;
	public float DragFilterDamping = 0.32f;
	public float DragFilterStart   = 0.25f;

	// accessors
	public float Sensitivity
	{
		get
		{
			return _data.Sensitivity;
		}
		// This setter, unlike the volume ones, does not raise onSettingsChanged.
		set
		{
			_data.Sensitivity = value;
		}
	}

	public float SoundVolume
	{
		get
		{
			return _data.SoundVolume;
		}
		set
		{
			_data.SoundVolume = value;
			onSettingsChanged();
		}
	}
	
	public float MusicVolume
	{
		get
		{
			return _data.MusicVolume;
		}
		set
		{
			_data.MusicVolume = value;
			onSettingsChanged();
		}
	}
	
	public bool Notifications
	{
		get
		{
			return _data.Notifications;
		}
		set
		{
			_data.Notifications = value;
			// Besides storing the value, the setter switches the notification manager and logs an
			// analytics event under a fixed event name.
			ANotificationManager.SetEnabled(value);
			string eventName = "NOTIFICATION_SETTING_CHANGED";
			AStats.Kontagent.LogEvent(eventName, new string[] { "DCP", null, null, null, null });
			AStats.Nanigans.LogEvent(eventName, string.Empty);
			onSettingsChanged();
		}
	}
	
	public float FireStateFov
	{
		get
		{
			return _data.FireStateFov;
		}
		set
		{
			_data.FireStateFov = value;
			onSettingsChanged();
		}
	}
	
	public bool InvertYAxis
	{
		get
		{
			return _data.InvertYAxis;
		}
		set
		{
			_data.InvertYAxis = value;
			onSettingsChanged();
		}
	}
	
	public bool TapToCover
	{
		get
		{
			// TapToCover, HoldToCover and AutoFire ignore their stored SavedData fields and depend
			// only on AlternativeControls.
			return !_data.AlternativeControls;
		}
	}
	
	public bool HoldToCover
	{
		get
		{
			return _data.AlternativeControls;
		}
	}
	
	public bool AutoFire
	{
		get
		{
			return _data.AlternativeControls;
		}
	}
	
	public bool AutoRotate
	{
		get
		{
			// Returns true only when the stored flag is set and hold-to-cover is active.
			return _data.AutoRotate && HoldToCover;
		}
		set
		{
			_data.AutoRotate = value;
			onSettingsChanged();
		}
	}
	
	public bool SwipeToChangeCover
	{
		get
		{
			return false;
		}
	}
	
	public bool AutoChangeCovers
	{
		get
		{
			return _data.AutoChangeCovers;
		}
		set
		{
			_data.AutoChangeCovers = value;
			onSettingsChanged();
		}
	}

	public bool HoldToUseActivePause
	{
		get
		{
			return false;
		}
	}

	public bool LimitedActivePauseTime
	{
		get
		{
			return true;
		}
	}
	
	/// <summary>
	/// The backing field is excluded from XML serialization, so its value is not persisted and each
	/// load brings back the initializer value true.
	/// </summary>
	public bool AlternativeControls
	{
		get
		{
			return _data.AlternativeControls;
		}
		set
		{
			_data.AlternativeControls = value;
			onSettingsChanged();
		}
	}
	
	public bool AutoSnap
	{
		get
		{
			return !AlternativeControls;
		}
	}
	
	public bool TwoZonesControls
	{
		get
		{
			return AlternativeControls;
		}
	}

	public bool MaintainSignIn
	{
		get
		{
			return _data.MaintainSignIn;
		}
		set
		{
			_data.MaintainSignIn = value;
			onSettingsChanged();
		}
	}

	public float GetCameraSensitivity()
	{
		var sens = _data.Sensitivity;
		// The mapping is continuous at 1. For example, 1.5 gives 1+0.5*4=3, 0.5 gives
		// 1/(1+2)=0.33, and 0 gives 0.2.
		return sens > 1 ? 1 + (sens - 1) * 4 : 1 / (1 + (1 - sens) * 4);
	}

	private void Load()
	{
		try
		{
			var file = Path.Combine(StorageManager.PersistentDataPath, Const.SettingsFileName);
			// A successful read replaces _data entirely with the deserialized object.
			_data = (SavedData) StorageManager.ReadXmlFromLocation(file, _data.GetType());
			ANotificationManager.SetEnabled(_data.Notifications);
		}
		catch (Exception e)
		{
			// NOTE: we really don't need to do anything if we don't find a settings file. we need to distinguish
			//       between nested exceptions though so that we can deal with the false positive
			if (e is StorageManager.StorageManagerException)
			{
				// Either way the method returns, and _data keeps whatever value it had when the
				// exception was thrown.
				return;
			}

			// CONTINUE assume someone deleted the settings file behind our back, or did not save. repair
		}
	}
	
	public void Save()
    {
        StorageManager.WriteXml(Const.SettingsFileName, _data);
    }

	private void Awake()
	{
		LogTo("Other.Settings");
		Load();
		// Saving right after loading writes the file back, so defaults reach storage when no file
		// was read.
		Save();
		// UpdateVolume is subscribed before the first call, so later volume setters also reach the
		// sound manager.
		onSettingsChanged += UpdateVolume;
		UpdateVolume();
	}

	private void UpdateVolume()
	{
		// With no sound manager yet, the volumes are applied only on a later settings change.
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.VolumeSounds = SoundVolume;
			SoundManager.Instance.VolumeMusic = MusicVolume;
		}
	}
}
