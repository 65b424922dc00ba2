using UnityEngine;

// What a post effect asks of a render texture. A texture that is not exclusive may be shared by the effects
// asking for the same size, anti-aliasing and format (it only holds a pass's intermediate picture); an exclusive
// one holds a result that is read later (at compose) and belongs to its effect alone.
public class PostEffectTextureRequirement
{
    public int width { get; private set; }
    public int height { get; private set; }
    public RTAA_METHOD antiAliasing { get; private set; }
    public bool exclusive { get; private set; }
    public RenderTextureFormat format { get; private set; }

    public PostEffectTextureRequirement(int width, int height, RTAA_METHOD antiAliasing, bool exclusive, RenderTextureFormat format)
    {
        this.width = Mathf.Max(1, width);
        this.height = Mathf.Max(1, height);
        this.antiAliasing = antiAliasing;
        this.exclusive = exclusive;
        this.format = format;
    }

    public bool CanShareWith(PostEffectTextureRequirement other)
    {
        return !exclusive && !other.exclusive
            && width == other.width && height == other.height
            && antiAliasing == other.antiAliasing && format == other.format;
    }
}
