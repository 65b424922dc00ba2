/*
 * Swaps the material of a UI widget and caches material copies keyed by source material and
 * texture, so widgets sharing both also share one instance. The static Apply overloads pick the
 * subclass for sprite, label or texture widgets, add it as a component and call its Init. A string
 * loads a material from Resources, a Material goes through the cache, and a Shader builds a
 * material outside the cache. Awake reverts every other such component on the same object, so the
 * newest swap wins. Release lowers the shared count and drops the cache entry at zero; Revert and
 * OnDestroy call it at most once, guarded by _released.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class NUIChangeShader : MonoBehaviour
{
    /// <summary>
    /// Cache entry pairing a shared material with the number of components using it; a new entry
    /// starts at one user.
    /// </summary>
    public class MaterialRefCount
    {
        public Material material;
        public int refs;

        public MaterialRefCount(Material mat)
        {
            material = mat;
            refs = 1;
        }
    }
    public Material material;

    string _materialName;
    Texture _texture;
    /// <summary>
    /// Set only when the material came from the cache; while it is null, Release has no count to
    /// lower.
    /// </summary>
    KeyValuePair<Material, Texture>? _materialKey;
    bool _released;
    /// <summary>
    /// Static, so the cache and its counts are shared across every instance and subclass.
    /// </summary>
    static Dictionary<KeyValuePair<Material, Texture>, MaterialRefCount> _materials =
                new Dictionary<KeyValuePair<Material, Texture>, MaterialRefCount>();

    public static NUIChangeShader Apply(UISpriteCustom sprite, string materialName)
    {
        return sprite.gameObject.AddComponent<NUIChangeShaderSprite>().Init(sprite, materialName);
    }

    public static NUIChangeShader Apply(UISpriteCustom sprite, Material sourceMaterial)
    {
        return sprite.gameObject.AddComponent<NUIChangeShaderSprite>().Init(sprite, sourceMaterial, true);
    }

    public static NUIChangeShader Apply(UISpriteCustom sprite, Shader shader)
    {
        return sprite.gameObject.AddComponent<NUIChangeShaderSprite>().Init(sprite, Util.NewMaterial(sprite.material, shader));
    }

    public static NUIChangeShader Apply(UILabelCustom label, string materialName)
    {
        return label.gameObject.AddComponent<NUIChangeShaderLabel>().Init(label, materialName);
    }

    public static NUIChangeShader Apply(UILabelCustom label, Material sourceMaterial)
    {
        return label.gameObject.AddComponent<NUIChangeShaderLabel>().Init(label, sourceMaterial, true);
    }

    public static NUIChangeShader Apply(UILabelCustom label, Shader shader)
    {
        return label.gameObject.AddComponent<NUIChangeShaderLabel>().Init(label, Util.NewMaterial(label.material, shader));
    }

    public static NUIChangeShader Apply(UITexture uiTexture, string materialName)
    {
        return uiTexture.gameObject.AddComponent<NUIChangeShaderTexture>().Init(uiTexture, materialName);
    }

    public static NUIChangeShader Apply(UITexture uiTexture, Material sourceMaterial)
    {
        return uiTexture.gameObject.AddComponent<NUIChangeShaderTexture>().Init(uiTexture, sourceMaterial, true);
    }

    public static NUIChangeShader Apply(UITexture uiTexture, Shader shader)
    {
        return uiTexture.gameObject.AddComponent<NUIChangeShaderTexture>().Init(uiTexture, Util.NewMaterial(uiTexture.material, shader));
    }

    /// <summary>
    /// Dispatch checks sprite, then label, then texture; any other widget type gets null and no
    /// component is added.
    /// </summary>
    public static NUIChangeShader Apply(UIWidget widget, string materialName)
    {
        if (widget is UISpriteCustom)
        {
            return NUIChangeShader.Apply(widget as UISpriteCustom, materialName);
        }
        if (widget is UILabelCustom)
        {
            return NUIChangeShader.Apply(widget as UILabelCustom, materialName);
        }
        if (widget is UITexture)
        {
            return NUIChangeShader.Apply(widget as UITexture, materialName);
        }
        return null;
    }

    public static NUIChangeShader Apply(UIWidget widget, Material sourceMaterial)
    {
        if (widget is UISpriteCustom)
        {
            return NUIChangeShader.Apply(widget as UISpriteCustom, sourceMaterial);
        }
        if (widget is UILabelCustom)
        {
            return NUIChangeShader.Apply(widget as UILabelCustom, sourceMaterial);
        }
        if (widget is UITexture)
        {
            return NUIChangeShader.Apply(widget as UITexture, sourceMaterial);
        }
        return null;
    }

    public static NUIChangeShader Apply(UIWidget widget, Shader shader)
    {
        if (widget is UISpriteCustom)
        {
            return NUIChangeShader.Apply(widget as UISpriteCustom, shader);
        }
        if (widget is UILabelCustom)
        {
            return NUIChangeShader.Apply(widget as UILabelCustom, shader);
        }
        if (widget is UITexture)
        {
            return NUIChangeShader.Apply(widget as UITexture, shader);
        }
        return null;
    }

    /// <summary>
    /// Reverting the others releases their cache references and restores their widgets before this
    /// component's Init applies its own material.
    /// </summary>
    void Awake()
    {
        var components = gameObject.GetComponents<NUIChangeShader>();
        foreach (NUIChangeShader comp in components)
        {
            if (comp != this)
            {
                comp.Revert();
            }
        }
    }

    protected Material GetOrCreateMaterial(string materialName, Texture texture)
    {   
        return GetOrCreateMaterial(Resources.Load(materialName) as Material, texture);
    }

    /// <summary>
    /// Example: two sprites with the same source material and atlas texture. The first call creates
    /// a copy with count 1, and the second gets the same instance and raises the count to 2.
    /// </summary>
    protected Material GetOrCreateMaterial(Material sourceMaterial, Texture texture)
    {
        _materialKey = new KeyValuePair<Material, Texture>(sourceMaterial, texture);
        MaterialRefCount materialRef;
        _materials.TryGetValue(_materialKey.Value, out materialRef);
        Material material;
        if (materialRef != null)
        {
            materialRef.refs++;
            material = materialRef.material;
            
        }
        else
        {
            // The copy takes the widget's texture as its main texture, which is why the texture is
            // part of the cache key.
            material = new Material(sourceMaterial);
            material.mainTexture = texture;
            _materials.Add(_materialKey.Value, new MaterialRefCount(material));
        }

        return material;
    }

    /// <summary>
    /// Subclasses restore their widget and then call this. The material object is only removed from
    /// the cache at zero and is not destroyed here.
    /// </summary>
    protected virtual void Release()
    {
        if (_materialKey.HasValue)
        {
            MaterialRefCount materialRef;
            _materials.TryGetValue(_materialKey.Value, out materialRef);
            materialRef.refs--;
            if (materialRef.refs <= 0)
            {
                _materials.Remove(_materialKey.Value);
            }
        }
        material = null;

        _released = true;
    }

    void OnDestroy()
    {
        if (!_released)
        {
            Release();
        }
    }

    /// <summary>
    /// The _released flag stops the OnDestroy that follows Destroy from lowering the count a second
    /// time.
    /// </summary>
    public void Revert()
    {
        if (!_released)
        {
            Release();
        }
        Destroy(this);
    }
}
