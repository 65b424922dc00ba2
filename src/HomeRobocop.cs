/*
 * Drives the home-screen robot model. Each frame it brightens lens-flare lamps by how squarely
 * they face the HomeRobocopCamera, and it pulses the glow of ShaderHelperAlphaAdditive. When a
 * weapon is equipped, GiveWeapon builds that weapon's prefab, moves its "weapon1" and "weapon2"
 * parts into the matching hand slots and textures them, adds glow materials, and sets the Animator
 * "state" integer to the hold pose. The equip event is subscribed in Awake and removed in
 * OnDestroy under the same condition.
 */
using UnityEngine;
using System.Collections.Generic;

public class HomeRobocop : MonoBehaviour
{
	private Animator _animator = null;
	private HomeRobocopCamera _homeCamera = null;
	private ShaderHelperShopScreen _shaderHelperShopScreen = null;
	private ShaderHelperAlphaAdditive _shaderHelperAlphaAdditive = null;
	
    public LensFlare[] lampGlows;
    /// <summary>
    /// Paired with lampGlows by index; Update leaves the lamps untouched when the two arrays differ
    /// in length.
    /// </summary>
    public float[] lampGlowsMaxBrightness;

	private List<Material> _glowMaterials = new List<Material>();
	
	private int _state = 0;
	private float _glowTime = 0.0f;

	public Transform GetHead() { return _animator.GetBoneTransform(HumanBodyBones.Head); }
	public Transform GetSpine() { return _animator.GetBoneTransform(HumanBodyBones.Spine); }
	public Transform GetLeftHand() { return _animator.GetBoneTransform(HumanBodyBones.LeftHand); }
	public Transform GetRightHand() { return _animator.GetBoneTransform(HumanBodyBones.RightHand); }
	
	private void Awake()
	{
		_animator = GetComponent<Animator>();
		_shaderHelperAlphaAdditive = GetComponent<ShaderHelperAlphaAdditive>();
		_shaderHelperShopScreen = GetComponent<ShaderHelperShopScreen>();

		if (Singleton.Exists() && HomeRobocopView.enabledFullRobocop)
		{
			Singleton.playerInfo.weapons.onWeaponEquipped += GiveWeapon;
		}
	}

	private void Update()
	{
		if (lampGlows != null && lampGlows.Length > 0 && lampGlowsMaxBrightness.Length == lampGlows.Length)
		{
			if (!_homeCamera)
			{
				_homeCamera = FindObjectOfType(typeof(HomeRobocopCamera)) as HomeRobocopCamera;
			}

			if (_homeCamera)
			{
				for (int i = 0; i < lampGlows.Length; i++)
				{
					// Both vectors are unit length, so dot is the cosine of their angle and its
					// square runs from 0 to 1; at 60 degrees dot is 0.5 and the lamp gets a
					// quarter of its maximum.
					var dot = Vector3.Dot(lampGlows[i].transform.up, _homeCamera.transform.forward);
					lampGlows[i].brightness = dot * dot * lampGlowsMaxBrightness[i];
				}
			}
		}

		_glowTime += Time.deltaTime;
		// The clamp keeps glow and alpha at zero for the first second, then ramps them to full
		// over the next second (0.5 at 1.5 s); after that the sine term makes the glow oscillate
		// between 0 and 1.
		_shaderHelperAlphaAdditive.glowIntensity = 0.5f * (1.0f + Mathf.Sin(Mathf.Cos(_glowTime) + 2.0f * _glowTime)) * Mathf.Clamp01(_glowTime - 1.0f);
		_shaderHelperAlphaAdditive.alphaIntensity = Mathf.Clamp01(_glowTime - 1.0f);
	}
	
	private void OnDestroy()
	{
		if (Singleton.Exists() && HomeRobocopView.enabledFullRobocop)
		{
			Singleton.playerInfo.weapons.onWeaponEquipped -= GiveWeapon;
		}
	}

	public void SetState(int state)
	{
		_animator.SetInteger(Animator.StringToHash("state"), state);
	}
	
	public void GiveWeapon(string weapon)
	{
		// An unknown weapon id leaves the current weapon and pose untouched.
		if (!Singleton.data.weapons.ContainsKey(weapon))
		{
			return;
		}
		
		WeaponData weaponData = Singleton.data.weapons[weapon];	
		
		// Builds a fresh glow material per renderer: the mask comes from the id-th comma-separated
		// glow mask path, and the tint from four invariant-culture numbers such as "1,0.5,0,1",
		// which also colour the shop screen light. Any other count only logs a warning. The
		// material starts at zero glow and alpha.
		System.Action<int, MeshRenderer, WeaponData> SetupShaderMaterial = delegate(int id, MeshRenderer renderer, WeaponData data)
		{
			Material newMaterial = new Material(Resources.Load("Shaders/CKZ2-Alpha-Additive") as Shader);
			Texture2D texture02 = null;
			string[] texturesGlow = Util.Split(data.modelTextureGlowMaskPath, ",");
			newMaterial.mainTexture = texture02 = Util.GetCachedOrLoad<Texture2D>(ref texture02, texturesGlow[id].Trim());
			
			string[] glowColor = Util.Split(data.modelGlowColor, ",");
			if (glowColor.Length == 4)
			{
				Color color = new Color((float)System.Convert.ToDouble(glowColor[0], System.Globalization.CultureInfo.InvariantCulture), (float)System.Convert.ToDouble(glowColor[1], System.Globalization.CultureInfo.InvariantCulture), (float)System.Convert.ToDouble(glowColor[2], System.Globalization.CultureInfo.InvariantCulture), (float)System.Convert.ToDouble(glowColor[3], System.Globalization.CultureInfo.InvariantCulture));
				newMaterial.SetColor("_Color", color);
				_shaderHelperShopScreen.light02.light.color = color;
			}
			else
			{
				Debug.LogWarning("Wrong color defined (" + data.modelGlowColor + ") for weapon " + data.modelPath);
			}
			
			newMaterial.SetFloat("_GlowIntensity", 0.0f);
			newMaterial.SetFloat("_AlphaIntensity", 0.0f);
			
			Singleton.visual.AddMaterial(renderer, newMaterial);
			
			_glowMaterials.Add(newMaterial);
		};
		
		// Id 0 takes the first comma-separated texture path; other ids take the second only when
		// the list has a comma. Every call here passes 0, so both hands get the first texture.
		System.Action<int, MeshRenderer, WeaponData> SetupTexture = delegate(int id, MeshRenderer renderer, WeaponData data)
		{
			Texture2D texture = null;
			if (id == 0)
			{
				Util.GetCachedOrLoad<Texture2D>(ref texture, Util.Split(data.modelTexturePath, ",")[0].Trim());
			}
			else if (data.modelTexturePath.Contains(","))
			{
				Util.GetCachedOrLoad<Texture2D>(ref texture, Util.Split(data.modelTexturePath, ",")[1].Trim());
			}
			if (texture)
			{
				renderer.material.mainTexture = texture;
			}
		};
		
		Clear();
		
		_state = 0;
		// OneHanded and DualWield give pose 2, TwoHanded gives 1, and any other operation type
		// keeps 0.
		if (weaponData != null)
		{
			switch ((WeaponData.OperationType)weaponData.operation)
			{
				case WeaponData.OperationType.OneHanded:
					_state = 2;
					break;
				case WeaponData.OperationType.TwoHanded:
					_state = 1;
					break;
				case WeaponData.OperationType.DualWield:
					_state = 2;
					break;
			}
			
			GameObject obj = Util.CreateGameObject(weaponData.modelPath);
			
			foreach (var rend in obj.GetComponentsInChildren<MeshRenderer>(true))
			{
				rend.useLightProbes = true;
			}
			
			Transform weapon1 = Util.FindTransform(obj.transform, "weapon1");
			Transform weapon2 = Util.FindTransform(obj.transform, "weapon2");

			foreach (var rend in obj.GetComponentsInChildren<MeshRenderer>(true))
			{
				rend.useLightProbes = true;
			}
			
			Transform visualRight = Util.FindTransform(GetRightHand(), "weapon1", true);
			Transform visualLeft = Util.FindTransform(GetLeftHand(), "weapon2", true);

			if (visualRight != null)
			{
				for (int i = 0; i < visualRight.childCount; i++)
				{
					// Object.Destroy is deferred to the end of the frame, so the old children
					// vanish after the new part is already parented.
					Object.Destroy(visualRight.GetChild(i).gameObject);	
				}

				if (weapon1 != null)
				{
					Util.SetParentAndReset(weapon1.transform, visualRight);
					
					foreach (MeshRenderer renderer in weapon1.GetComponentsInChildren<MeshRenderer>(true))
					{
						SetupTexture(0, renderer, weaponData);
					} 	
					
					if (weaponData.modelTextureGlowMaskPath != string.Empty)
					{
						foreach (MeshRenderer renderer in weapon1.GetComponentsInChildren<MeshRenderer>(true))
						{
							SetupShaderMaterial(0, renderer, weaponData);
						} 
					}
				}
			}

			if (visualLeft != null)
			{
				for (int i = 0; i < visualLeft.childCount; i++)
				{
					Object.Destroy(visualLeft.GetChild(i).gameObject);	
				}

				if (weapon2 != null)
				{
					Util.SetParentAndReset(weapon2.transform, visualLeft);

					foreach (MeshRenderer renderer in weapon2.GetComponentsInChildren<MeshRenderer>(true))
					{
						SetupTexture(0, renderer, weaponData);
					} 	
					
					if (weaponData.modelTextureGlowMaskPath != string.Empty)
					{
						foreach (MeshRenderer renderer in weapon2.GetComponentsInChildren<MeshRenderer>(true))
						{
							SetupShaderMaterial(0, renderer, weaponData);
						} 
					}						
				}
			}

			// The weapon parts were reparented to the hand slots above, so destroying the leftover
			// prefab root does not remove them.
			DestroyObject(obj);
		}
		
		SetState(_state);

		_shaderHelperAlphaAdditive.RefreshMaterialsList();
		_shaderHelperShopScreen.RefreshMaterialsList();
		// Update recomputes both values from _glowTime on the next frame, and _glowTime is not
		// reset here.
		_shaderHelperAlphaAdditive.glowIntensity = 0.0f;
		_shaderHelperAlphaAdditive.alphaIntensity = 0.0f;
	}

	private void Clear() 
	{
		_glowMaterials.Clear();
	}

	/// <summary>
	/// Reapplies the last chosen pose whenever the object is enabled again, for example after
	/// ShowRobocop(true).
	/// </summary>
	private void OnEnable()
	{
		SetState(_state);
	}
}
