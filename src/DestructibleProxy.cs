/*
 * Replaces this destructible with an instance of proxyPrefab on its first damage. The proxy takes
 * over this object's panel material, its flashing lights, its scaled hit points, the damage itself
 * and any cover data. Clearing proxyPrefab means only one proxy is ever spawned. Covers that list
 * this destructible are gathered and then notified after this object's destruction is requested.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class DestructibleProxy : Destructible {
	public GameObject proxyPrefab;

	protected override void Start() {
		base.Start();
	}

	/// <summary>
	/// Deactivates destructible and spawns it's proxy, re-links the cover variables
	/// </summary>
	/// <param name="damageInfo">received from OnHit()</param>
	public override void OnDamage(DamageInfo damageInfo) {
		if (proxyPrefab) {
			GameObject proxyGO = Instantiate (proxyPrefab, transform.position, transform.rotation) as GameObject;

			// Find Wrecked Panel renderer in parent; otherwise, proxy renderers will try to link to a new material.
			Renderer parentRenderer = null;
			// The first renderer that uses this exact shader is the one whose material the proxy
			// panels inherit.
			Renderer[] parentPanels = GetComponentsInChildren<Renderer>();
			foreach ( Renderer parentPanel in parentPanels )
			{
				if( parentPanel.material.shader.name == "CKZ2/Color Masks, Microfacet BRDF and Cubemap - CG" )
				{
					parentRenderer = parentPanel;
					break;
				}
			}
			// Assign Proxy Renderers with the destructibles materials. 
			if (parentRenderer) {
				Renderer[] proxyPanels = proxyGO.GetComponentsInChildren<Renderer>();
				foreach ( Renderer proxyPanel in proxyPanels )
				{
					// Renderers on the TransparentFX layer keep their own materials. Proxy panels
					// on either of the two listed shaders take the parent's material.
					if( proxyPanel.gameObject.layer != Const.LayerTransparentFX )
					{
						if( proxyPanel.material.shader.name == "CKZ2/Color Masks, Microfacet BRDF and Cubemap - CG" ||
						    proxyPanel.material.shader.name == "CKZ2/Color Masks with BRDF and Cubemap - CG" )
						{
							proxyPanel.material = parentRenderer.material;

						}
					}
				}
			}

			//reconnect flashing lights if any
			FlashingLights fl1 = GetComponentInChildren<FlashingLights> ();
			if (fl1) {
				FlashingLights fl2 = proxyGO.GetComponentInChildren<FlashingLights>();
				if(fl2) {
					// The existing lights are moved under the proxy in place of the proxy's own
					// copy, which is then destroyed.
					fl1.transform.parent = fl2.transform.parent;
					Destroy(fl2.gameObject);
				}
			}

			Destructible proxyDestructible = proxyGO.GetComponent<Destructible> ();
			if (maxHitPoints >= 0) {
				// For example, own max 200 and proxy max 100 give k = 2. The proxy's max becomes
				// 200 and its hit points are restructured by 2.
				float k = (float)maxHitPoints / (float)proxyDestructible.maxHitPoints;
				proxyDestructible.maxHitPoints = maxHitPoints;
				proxyDestructible.RestructureHitPoints(k);
			}
			// The damage that triggered the swap is forwarded to the proxy with zero delay.
			proxyDestructible.OnDeferredDamage(damageInfo, 0f);
			if (_coverData != null) {
				proxyDestructible.SetCoverData(_coverData);
			}
			proxyPrefab = null;

			// Safeguard
			List<Cover> covers = Scene.Mission.GetCovers(Mission.CoverFilter.All).Where(c => c.GetDestructibles().Contains(this)).ToList();
			Destroy (this.gameObject);
			covers.ForEach(c => c.OnDestructibleChanged(this));
		}
		base.OnDamage (damageInfo);
	}
}
