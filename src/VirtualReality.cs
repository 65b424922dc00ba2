/*
 * Overlays a replacement-shader render of a sphere onto this camera's image for lifeTime seconds.
 * Each frame, OnPreRender renders the scene again with a hidden helper camera into a temporary
 * texture, with the sphere shown only during that render. OnRenderImage then composites that
 * texture with the camera's image and releases it. Update keeps the sphere two units ahead of its
 * parent, with the rotation it had at startup.
 */
using UnityEngine;

public class VirtualReality : MonoBehaviour 
{
    public Material compositeMaterial;
    public Shader vrShader;
    public GameObject vrSphere;
    public float lifeTime = 2.0f;

    private RenderTexture renderTexture;
    private GameObject shaderCamera;
    private Quaternion startupRotation;

    void Awake()
    {
        vrSphere.SetActive(false);
        Transform parent = vrSphere.transform.parent;
        vrSphere.transform.parent = null;
        startupRotation = vrSphere.transform.rotation;
        vrSphere.transform.parent = parent;

        // The component removes itself after lifeTime seconds, and OnDestroy then destroys the
        // helper camera.
        Destroy(this, lifeTime);
    }

    void Update()
    {
       Transform parent = vrSphere.transform.parent;
       vrSphere.transform.parent = null;
       vrSphere.transform.rotation = startupRotation;
       vrSphere.transform.position = parent.position + parent.forward * 2.0f;

       vrSphere.transform.parent = parent;          
    }

	void OnDestroy()
	{
		if (shaderCamera)
			DestroyImmediate(shaderCamera);
	}

	void OnPreRender()
	{
		if(renderTexture != null)
		{
			RenderTexture.ReleaseTemporary(renderTexture);
			renderTexture = null;
		}

		renderTexture = RenderTexture.GetTemporary ((int)camera.pixelWidth, (int)camera.pixelHeight, 16, RenderTextureFormat.ARGB32);

        if (!shaderCamera)
        {
            shaderCamera = new GameObject("ShaderCamera", typeof(Camera));
            shaderCamera.camera.enabled = false;
            // HideAndDontSave keeps the helper out of the hierarchy and out of saves. Unity does
            // not destroy such objects automatically, so OnDestroy removes it.
            shaderCamera.hideFlags = HideFlags.HideAndDontSave;
        }

        var shaderCameraPtr = shaderCamera.camera;
        shaderCameraPtr.CopyFrom(camera);

        shaderCameraPtr.fieldOfView = 90;
        shaderCameraPtr.backgroundColor = new Color(0, 0, 1, 0);
        shaderCameraPtr.clearFlags = CameraClearFlags.SolidColor;
        shaderCameraPtr.targetTexture = renderTexture;

        vrSphere.SetActive(true);
        // Only objects whose shaders carry a matching VR tag are drawn, and the sphere is active
        // only for this call.
        shaderCameraPtr.RenderWithShader(vrShader, "VR");
        vrSphere.SetActive(false);
	}

	protected void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		compositeMaterial.SetTexture ("_MainTex", renderTexture);
        compositeMaterial.SetTexture("_AddTex", source);
        Graphics.Blit (renderTexture, destination, compositeMaterial);

		if(renderTexture != null)
		{
			RenderTexture.ReleaseTemporary(renderTexture);
			renderTexture = null;
		}
	}
}
