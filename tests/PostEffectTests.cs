// The post effects: the game camera's colour correction blends from its normal settings towards the low-health or
// the overload settings, the overload taking over; the cheats popup's debug page turns the post effects on and sets
// them in a mission.
using System.Linq;
using UnityEngine;
using Xunit;

public class PostEffectTests
{
    public PostEffectTests() { World.NewDevice(); }

    // the colour corrections a level's camera names in its inspector
    static void SetColorCorrections(GamePostEffects effects)
    {
        effects.colorCorrectionNormal = ColorCorrection(effects, "Normal", Color.white, 1f);
        effects.colorCorrectionLowHealth = ColorCorrection(effects, "LowHealth", Color.red, 0f);
        effects.colorCorrectionOverloaded = ColorCorrection(effects, "Overloaded", Color.blue, 2f);
    }

    static ColorCorrectionPostEffectSettings ColorCorrection(GamePostEffects effects, string name, Color tint, float saturation)
    {
        var go = new GameObject(name);
        go.transform.parent = effects.transform;
        var settings = go.AddComponent<ColorCorrectionPostEffectSettings>();
        settings.tint = tint;
        settings.saturation = saturation;
        return settings;
    }

    static ColorCorrectionPostEffectSettings Current(GamePostEffects effects)
    {
        return (ColorCorrectionPostEffectSettings)effects.GetComponent<PostProcessManager>().CurrentConfiguration.GetSettings(typeof(ColorCorrectionPostEffect));
    }

    [Fact]
    public void The_colour_correction_blends_towards_low_health_and_the_overload_takes_over()
    {
        World.Boot();
        Singleton.quality.PostEffects = true;  // a device whose quality level has post effects
        var camera = new GameObject("GameCamera");
        camera.SetActive(false);
        camera.AddComponent<Camera>();
        camera.AddComponent<PostProcessManager>();
        var effects = camera.AddComponent<GamePostEffects>();
        SetColorCorrections(effects);
        camera.SetActive(true);
        var current = Current(effects);

        effects.SetLowHealthColorCorrectionFactor(0.25f);
        Assert.Equal(Color.Lerp(Color.white, Color.red, 0.25f), current.tint);
        Assert.Equal(0.75f, current.saturation, 3);

        effects.SetOverloadedColorCorrectionFactor(0.5f);
        Assert.Equal(Color.Lerp(Color.white, Color.blue, 0.5f), current.tint);
        effects.SetLowHealthColorCorrectionFactor(1f);  // no low health while overloaded
        Assert.Equal(1.5f, current.saturation, 3);

        effects.SetOverloadedColorCorrectionFactor(0f);
        Assert.Equal(Color.white, current.tint);
        Assert.Equal(1f, current.saturation, 3);
        World.Run(0.1f);
        World.NoExceptions();
    }

    [Fact]
    public void The_cheats_debug_page_sets_the_missions_colour_correction()
    {
        Level.StartFromHome("escalation-1-1");
        var effects = Scene.PostEffects;
        SetColorCorrections(effects);
        Singleton.nui.ShowCheatsPopup();
        World.Run(0.5f);
        var cheats = Singleton.nui.windowManager.FindActiveWindowOfType<CheatsPopup>();

        Tap(cheats, "Debug");
        Tap(cheats, "Toggle post effects");  // this device's quality level has none
        Tap(cheats, "Set CC Low Health 1");
        Assert.Equal(Color.red, Current(effects).tint);
        Tap(cheats, "Set CC Overloaded 1");
        Assert.Equal(Color.blue, Current(effects).tint);
        Tap(cheats, "Set CC Overloaded 0");
        Assert.Equal(Color.white, Current(effects).tint);
        World.NoExceptions();
    }

    static void Tap(CheatsPopup cheats, string text)
    {
        var button = cheats.GetComponentsInChildren<UISimpleButton>().First(b => b.textLabel.text == text);
        Assert.True(UICamera.Tap(button.gameObject));
        World.Run(0.2f);
    }
}
