/*
 * Gives each child renderer that uses the reflective cubemap lightmap shader a copy of its
 * material, with _EnvTex set to EnvironmentMap, and then removes itself. The dictionary maps each
 * original material to a single copy. Renderers that share a material therefore also share its
 * copy, and each original is duplicated at most once.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneEnvironment : MonoBehaviour 
{
    public Cubemap EnvironmentMap;
    private Dictionary<Material, Material> _sharedMaterialsMap = new Dictionary<Material, Material>();

    private void Awake()
    {
        if (EnvironmentMap)
        {
            var renderers = GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                for (int i = 0; i < renderer.sharedMaterials.Length; i++)
                {
                    var material = renderer.sharedMaterials[i];
                    if (material.shader.name == "CKZ2/Lightmap-ReflectiveCubemap")
                    {
                        Material newMaterial = null;
                        _sharedMaterialsMap.TryGetValue(material, out newMaterial);
                        if (newMaterial == null)
                        {
                            newMaterial = new Material(material);
                            newMaterial.SetTexture("_EnvTex", EnvironmentMap);
                            _sharedMaterialsMap[material] = newMaterial;
                        }

                        var sharedMaterials = renderer.sharedMaterials;
                        sharedMaterials[i] = newMaterial;
                        // The sharedMaterials getter returns a copy of the array, so the edited
                        // array must be assigned back for the swap to take effect.
                        renderer.sharedMaterials = sharedMaterials;
                    }
                }
            }
        }

        Destroy(this);
    }
}
