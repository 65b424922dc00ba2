/*
 * Renders the material's main texture through the material once into a render texture, then puts
 * that texture on the target renderer. Awake sizes the render texture from the main texture, so
 * both must already be set. Update draws on the first frame and clears material, so later frames
 * skip the draw unless material is assigned again.
 */
using UnityEngine;

public class TextureBuilder : MonoBehaviour 
{
    public Material material;
    public Renderer target;

    private RenderTexture _renderTexture;

    public TextureBuilder()
    {
    
    }

    void Awake()
    {
        _renderTexture =  new RenderTexture(material.mainTexture.width, material.mainTexture.height, 16, RenderTextureFormat.ARGB32);
        _renderTexture.Create();
        _renderTexture.filterMode = FilterMode.Trilinear;
    }
    
	void Update () 
	{
        if (material)
        {
            RenderTexture.active = _renderTexture;

            GL.PushMatrix();
            // Bottom is the height and top is 0, so pixel coordinates start at the top-left
            // corner.
            GL.LoadPixelMatrix(0, _renderTexture.width, _renderTexture.height, 0);
            Graphics.SetRenderTarget(_renderTexture);
            GL.Clear(true, true, Color.black);

            Graphics.DrawTexture(new Rect(0, 0, _renderTexture.width, _renderTexture.height), material.mainTexture, material);
            GL.PopMatrix();

            RenderTexture.active = null;
            material = null;

            target.material.mainTexture = _renderTexture;
        }
	}
}
