/*
 * Holds distortion materials and a ramp texture assigned in the inspector. On Awake it looks up
 * three UI shaders by name, and Shader.Find returns null for any shader not included in the build.
 */
using UnityEngine;

public class NUIEffectsManager : MonoBehaviour {
    
    public Material fontDistortion;
    public Material atlasHomeDistortion;
    public Texture distortionRampHome;

    public Shader coloredShader
    {
        get;
        private set;
    }
    public Shader coloredGrayScaleShader
    {
        get;
        private set;
    }
    public Shader selfLumShader
    {
        get;
        private set;
    }

    void Awake()
    {
        coloredShader = Shader.Find("RBC/UI/UI-Colored");
        coloredGrayScaleShader = Shader.Find("RBC/UI/UI-Colored-GrayScale");
        selfLumShader = Shader.Find("RBC/UI/UI-Colored-Selflum");
    }
}
