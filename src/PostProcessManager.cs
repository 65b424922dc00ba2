using System;
using System.Collections.Generic;
using UnityEngine;

// Runs the post effects of a camera. It keeps one PostEffect for each kind of settings in the current
// configuration, ticks them every frame (an effect shows or hides itself by its settings), and when the camera
// hands over its picture it runs the passes of the visible effects and lets them patch the compose material.
// Disabling the manager hides every effect.
[AddComponentMenu("Renneren/PostProcess/PostProcessManager")]
public class PostProcessManager : MonoBehaviour
{
    private const string COMPOSE_SHADER = "Renneren/Post Effect/Compose";

    public PostProcessConfiguration defaultConfiguration;

    private readonly List<PostEffect> _effects = new List<PostEffect>();
    private PostProcessConfiguration _effectsConfiguration;
    private Material _composeMaterial;

    public PostProcessConfiguration CurrentConfiguration
    {
        get { return defaultConfiguration; }
    }

    public static void GetScreenSize(out int width, out int height)
    {
        width = Mathf.Max(1, Screen.width);
        height = Mathf.Max(1, Screen.height);
    }

    private void OnDisable()
    {
        foreach (var effect in _effects)
        {
            if (effect.isVisible)
            {
                effect.Hide();
            }
        }
    }

    private void LateUpdate()
    {
        var configuration = CurrentConfiguration;
        if (configuration != _effectsConfiguration)
        {
            CreateEffects(configuration);
        }
        if (configuration == null)
        {
            return;
        }

        foreach (var effect in _effects)
        {
            effect.Tick(configuration);
        }
    }

    private void CreateEffects(PostProcessConfiguration configuration)
    {
        OnDisable();
        _effects.Clear();
        _effectsConfiguration = configuration;
        if (configuration == null)
        {
            return;
        }

        var types = new HashSet<Type>();
        foreach (var settings in configuration.GetAllSettings())
        {
            Type type = settings.GetPostEffectType();
            if (type == null || !types.Add(type))
            {
                continue;
            }

            var effect = (PostEffect)Activator.CreateInstance(type, true);
            effect.Init();
            effect.Hide();
            _effects.Add(effect);
        }
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        var configuration = CurrentConfiguration;
        if (configuration == null || configuration != _effectsConfiguration)
        {
            Graphics.Blit(source, destination);
            return;
        }

        if (_composeMaterial == null)
        {
            _composeMaterial = new Material(Shader.Find(COMPOSE_SHADER));
        }

        var sourceWrapper = new RenderTextureWrapper(source);
        foreach (var effect in _effects)
        {
            if (!effect.isVisible)
            {
                continue;
            }
            for (int pass = 0; pass < effect.GetPassCount(); pass++)
            {
                effect.DoPass(configuration, sourceWrapper, pass);
            }
            effect.PatchCompose(configuration, _composeMaterial);
        }

        Graphics.Blit(source, destination, _composeMaterial);
    }
}
