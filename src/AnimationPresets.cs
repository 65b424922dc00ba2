/*
 * Extension methods that load a fixed preset into a distortion label animation. The preset uses
 * the home distortion ramp texture, runs for 0.3 seconds with no start delay and linear easing,
 * and distorts only horizontally. The second overload then scales that distortion by a power.
 */
using UnityEngine;

public static class AnimationPresets
{
    public static UIAnimationShaderDistortionTextureLabel SetupPresetForText(this UIAnimationShaderDistortionTextureLabel anim)
    {
        anim.distortionTexture = Singleton.nui.effectsManager.distortionRampHome;
        anim.textureProjection = new Vector2(10, 1);
        anim.textureRotation = 90f;
        anim.distortionFactor = new Vector2(0.159f, 0f);
        anim.textureShiftFactor = 4f;
        anim.textureMoveDirection = new Vector2(1, 0f);
        anim.delayAfterStart = 0.0f;
        anim.duration = 0.3f;
        anim.destroyOnFinish = false;
        anim.easingType = Interpolators.EasingType.Linear;
        return anim;
    }

    public static UIAnimationShaderDistortionTextureLabel SetupPresetForText(this UIAnimationShaderDistortionTextureLabel anim, float power)
    {
        SetupPresetForText(anim);
        // Only x is nonzero in the preset, so a power of 2 gives (0.318, 0).
        anim.distortionFactor *= power;
        return anim;
    }
}
