using UnityEngine;
using System;

// The values of one post effect, kept as a component of a PostProcessConfiguration (or of its children).
// Clone copies these values into another settings object of the same kind; Blend sets these values between two
// other settings of the same kind.
public abstract class PostEffectSettings : MonoBehaviour
{
    public abstract void Clone(PostEffectSettings other);

    public abstract Type GetPostEffectType();

    public abstract PostEffectSettings CreateInstance();

    public abstract void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime);
}
