/*
 * Handles how a character looks: a ground shadow built at Start, timed outlines, and dissolve
 * shader effects. Awake picks the skinned mesh nearest the root. Start builds the shadow from a
 * prefab and, for complex shadows, registers trunk and paw bones as occluders. Outline starts a
 * timer that Update watches, removing the overlays when it ends or the character dies. Dissolve
 * swaps renderer shaders and writes start and end times.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterVisual : CharacterComponent
{
    private SkinnedMeshRenderer     skinRenderer = null;
    private GameObject              _shadow;
    private CountdownTimer          outlineTimer = null;

    protected override void Awake()
    {
        base.Awake();

        LogTo("Character.Outline");

        // Of all skinned renderers below this object, the one with the smallest child depth wins;
        // with none, this stays null.
        skinRenderer = GetComponentsInChildren<SkinnedMeshRenderer>()
                        .OrderBy(r => r.gameObject.MeasureChildDepth(gameObject))
                        .FirstOrDefault();
    }

    protected override void Start()
    {
        _shadow = CreateShadow(gameObject);
    }

    protected override void Update()
    {
        if (outlineTimer != null)
        {
            // Clearing the timer after hiding stops the overlays from being hidden again every
            // frame.
            if (!outlineTimer.IsRunning() || _character.IsNotAlive())
            {
                Singleton.visual.HideOverlays(gameObject);
                outlineTimer = null;
            }
        }

        base.Update();
    }

    private GameObject CreateShadow(GameObject biped)
    {
        GameObject  shadow = null;

        float shadow_size;
        float size_trunk;
        float size_paws;
        var occluder_objects = new List<GameObject>();

        // Objects carrying a Chicken get a doubled shadow, larger occluder sizes and three
        // occluders found by name suffix.
        if (biped.GetComponent<Chicken>())
        {
            shadow_size = 2f;
            size_trunk  = 1.55f;
            size_paws   = 0.66f;

            GameObject  object41 = Util.FindCustomChild(this, n => n.name.EndsWith("Object041" ));
            GameObject  object39 = Util.FindCustomChild(this, n => n.name.EndsWith("Object039" ));
            GameObject  object56 = Util.FindCustomChild(this, n => n.name.EndsWith("Object56" ));

            occluder_objects.Add(object41);
            occluder_objects.Add(object39);
            occluder_objects.Add(object56);
        }
        else
        {
            shadow_size = 1f;
            size_trunk  = 0.45f;
            size_paws   = 0.2f;

            // Other rigs try a fixed bone path first, then fall back to a suffix search on
            // lowercased names.
            GameObject      trunk = Util.QuickFindChild(this ,"Point01/HIP_locator/Bip01hip_Bone");
            if (trunk == null)
            {
                trunk = Util.FindCustomChild(this, n => n.name.ToLower().EndsWith("hip_bone" ));
            }

            GameObject      paw01 = Util.QuickFindChild(this ,"Point01/HIP_locator/Bip01hip_Bone/Bip01R_thigh_Bone/Bip01R_leg_Bone/Bip01R_foot_Bone");
            if (paw01 == null)
            {
                paw01 = Util.FindCustomChild(this, n => n.name.ToLower().EndsWith("l_leg_bone" ));
            }

            GameObject      paw02 = Util.QuickFindChild(this ,"Point01/HIP_locator/Bip01hip_Bone/Bip01L_thigh_Bone/Bip01L_leg_Bone/Bip01L_foot_Bone");
            if (paw02 == null)
            {
                paw02 = Util.FindCustomChild(this, n => n.name.ToLower().EndsWith("r_leg_bone" ));
            }

            occluder_objects.Add(trunk);
            occluder_objects.Add(paw01);
            occluder_objects.Add(paw02);
        }

        // If any of the three occluders was not found, no shadow is made and _shadow stays null.
        foreach (var obj in occluder_objects)
        {
            if (!obj)
            {
                return null;
            }
        }

        // The quality setting picks the prefab, and a failed load also leaves no shadow.
        var    shadow_object = Singleton.quality.ComplexShadows
                            ? Resources.Load("Shadow")
                            : Resources.Load("SimpleShadow");

        if (shadow_object)
        {
            shadow = Instantiate(shadow_object) as GameObject;
            // The shadow sits 0.05 above the character's origin and copies its rotation. It is
            // then tipped -90 degrees about its right vector and parented, so it moves with the
            // character.
            shadow.transform.position = biped.transform.position;
            shadow.transform.position += Vector3.up * 0.05f;
            shadow.transform.eulerAngles = biped.transform.eulerAngles;
            shadow.transform.Rotate(shadow.transform.right, -90f);
            shadow.transform.parent = biped.transform;

            // For example, the Chicken factor 2 doubles the prefab's own scale.
            shadow.transform.localScale = shadow.transform.localScale * shadow_size;

            if (Singleton.quality.ComplexShadows)
            {
                OcclusionController occlusion = shadow.GetComponent<OcclusionController>();
                // Both branches add exactly three occluders with the trunk first. Index 0 gets
                // size_trunk, and indices 1 and 2 get size_paws.
                for (int i = 0; i < 3; ++i)
                {
                    occlusion.AddOccluder(occluder_objects[i].transform, i == 0 ? size_trunk : size_paws);
                }
            }
        }

        return shadow;
    }

    public void Outline(float duration, Color color, bool zAlways)
    {
        // A running outline's overlays are hidden first, so a new call replaces the old one rather
        // than stacking, and the timer restarts with the new duration.
        if (outlineTimer != null)
        {
            Singleton.visual.HideOverlays(gameObject);
        }

        Singleton.visual.ShowOutline(gameObject, color, zAlways);

        outlineTimer = new CountdownTimer(duration);
    }

    public void Dissolve<R>(float disappearanceTime, float disappearanceDelay, Color color)
        where R : Renderer
    {
        // Reading renderer.material gives each renderer its own material instance, so the dissolve
        // affects only this character. Renderers already using the named shader are left
        // unchanged.
        foreach (var renderer in GetComponentsInChildren<R>())
        {
            if (renderer.material.shader.name != "CKZ2/Shadow AO (Modulate)")
            {
                renderer.material.shader           = Singleton.visual.characterDissolveShader;
                renderer.material.SetTexture("_Noise", Singleton.visual.noiseTexture); 
                // The shader gets start and end times on the level clock: with timeSinceLevelLoad
                // 10, delay 1 and time 2, _Time0 is 11 and _Time1 is 13.
                renderer.material.SetFloat("_Time0", Time.timeSinceLevelLoad + disappearanceDelay);
                renderer.material.SetFloat("_Time1", Time.timeSinceLevelLoad + disappearanceDelay + disappearanceTime);
                renderer.material.SetColor("_BorderColor", color);
            }
        }
    }

    public void Dissolve(float disappearanceTime, float disappearanceDelay, Color color)
    {
        // Unlike the generic form, this covers only skinned meshes and skips the shader-name
        // check.
        foreach (var renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            renderer.material.shader           = Singleton.visual.characterDissolveShader;
            renderer.material.SetTexture("_Noise", Singleton.visual.noiseTexture); 
            renderer.material.SetFloat("_Time0", Time.timeSinceLevelLoad + disappearanceDelay);
            renderer.material.SetFloat("_Time1", Time.timeSinceLevelLoad + disappearanceDelay + disappearanceTime);
            renderer.material.SetColor("_BorderColor", color);
        }
    }

    public void SetShadowAdaptiveMode(bool flag)
    {
        // Both shadow methods do nothing when CreateShadow returned null.
        if (_shadow  && _shadow.GetComponent<OcclusionController>())
        {
                _shadow.GetComponent<OcclusionController>().SetAdaptiveMode(flag);
        }
    }

    public void ShowShadow(bool show)
    {
        if (_shadow)
        {
            _shadow.SetActive(show);
        }
    }
}
