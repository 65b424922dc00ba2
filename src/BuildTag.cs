/*
 * Returns the trimmed text of the "build_tag" text resource, loading it once and caching it. If
 * the resource is absent, it caches and returns an empty string.
 */
using UnityEngine;


public class BuildTag 
{
    static string _buildTag = null;

    public static string Get()
    {
        if (_buildTag == null)
        {
            var buildTagAsset = Resources.Load("build_tag") as TextAsset;
            if (buildTagAsset != null) 
                _buildTag = buildTagAsset.text;

            if (_buildTag == null) 
                _buildTag = string.Empty;
            
            _buildTag = _buildTag.Trim();
        }
        return _buildTag;
    }
    
}
