using UnityEngine;

// A render texture used by the post process chain: either one made for a PostEffectTextureRequirement or the
// picture the camera hands over.
public class RenderTextureWrapper
{
    public PostEffectTextureRequirement requirement { get; private set; }
    public RenderTexture texture { get; private set; }

    public RenderTextureWrapper(PostEffectTextureRequirement requirement)
    {
        this.requirement = requirement;
        texture = new RenderTexture(requirement.width, requirement.height, 0, requirement.format);
    }

    public RenderTextureWrapper(RenderTexture texture)
    {
        this.texture = texture;
    }

    public int Width()
    {
        return texture != null ? texture.width : 0;
    }

    public int Height()
    {
        return texture != null ? texture.height : 0;
    }

    // sets the texture and its scale and offset (the whole texture) on a material
    public void ApplyToMaterial(Material material, string textureName, string scaleOffsetName)
    {
        material.SetTexture(textureName, texture);
        material.SetVector(scaleOffsetName, new Vector4(1.0f, 1.0f, 0.0f, 0.0f));
    }
}
