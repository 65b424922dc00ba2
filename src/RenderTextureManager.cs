using System.Collections.Generic;
using UnityEngine;

// Hands out the render textures post effects ask for: a demand that is not exclusive gets the texture already
// made for an equal demand, so that intermediate pictures of several effects share their memory.
public static class RenderTextureManager
{
    private static readonly List<RenderTextureWrapper> _textures = new List<RenderTextureWrapper>();

    public static RenderTextureWrapper RegisterRenderTextureDemand(PostEffectTextureRequirement requirement)
    {
        foreach (var wrapper in _textures)
        {
            if (wrapper.requirement.CanShareWith(requirement))
            {
                return wrapper;
            }
        }

        var result = new RenderTextureWrapper(requirement);
        _textures.Add(result);
        return result;
    }

    public static void Blit(RenderTextureWrapper source, RenderTextureWrapper destination, Material material, int pass)
    {
        Graphics.Blit(source.texture, destination.texture, material, pass);
    }
}
