using UnityEngine;
using System;

// A set of post effect settings: the PostEffectSettings components on this object and its children, one for
// each kind of post effect.
[AddComponentMenu("Renneren/PostProcess/PostProcessConfiguration")]
public class PostProcessConfiguration : MonoBehaviour
{
    public PostEffectSettings GetSettings(Type postEffectType)
    {
        foreach (var settings in GetComponentsInChildren<PostEffectSettings>(true))
        {
            if (settings.GetPostEffectType() == postEffectType)
            {
                return settings;
            }
        }
        return null;
    }

    public PostEffectSettings[] GetAllSettings()
    {
        return GetComponentsInChildren<PostEffectSettings>(true);
    }
}
