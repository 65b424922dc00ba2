/*
 * Collects the materials on child mesh renderers, inactive ones included, whose shader name is in
 * the subclass's list, so that subclasses can set shader properties on them every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public abstract class ShaderHelper : MonoBehaviour 
{
	protected List<Material> _materials = new List<Material>();

	protected abstract string[] shaderNames {get;}

	protected virtual void Start()
	{
		RefreshMaterialsList();
	}

	/// <summary>
	/// Clears the list and rebuilds it, so call it again whenever renderers or their materials
	/// change after Start.
	/// </summary>
	public void RefreshMaterialsList()
	{
		_materials.Clear();
		foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>(true))
			foreach (Material mat in r.materials)
			if (shaderNames.Contains(mat.shader.name))
				_materials.Add(mat);
	}
}
