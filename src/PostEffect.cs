using UnityEngine;

// One effect of the post process chain. PostProcessManager makes one for each kind of settings its configuration
// holds, ticks it with the configuration every frame and, while it is visible, lets it run its passes and patch
// the compose material. Drawing is the renderer's: an effect keeps its state, its textures and its material values.
public abstract class PostEffect
{
    public bool isVisible { get; private set; }

    public virtual int GetPassCount()
    {
        return 0;
    }

    public virtual void Init()
    {
    }

    public virtual void Show()
    {
        isVisible = true;
    }

    public virtual void Hide()
    {
        isVisible = false;
    }

    protected void AdjustVisibility(bool visible)
    {
        if (visible && !isVisible)
        {
            Show();
        }
        else if (!visible && isVisible)
        {
            Hide();
        }
    }

    public abstract void Tick(PostProcessConfiguration config);

    public virtual void DoPass(PostProcessConfiguration config, RenderTextureWrapper source, int passIdx)
    {
    }

    public virtual void PatchCompose(PostProcessConfiguration config, Material composeMaterial)
    {
    }

    public virtual RenderTextureWrapper GetResultRenderTexture()
    {
        return null;
    }
}
