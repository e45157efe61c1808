using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.Callbacks;
#endif

public abstract class PPTextureBundleBase : ScriptableObject, IPPMaterialFactory
{
	public abstract PPMaterial AcquireMaterial();

	public abstract bool SetInstanceMaterialTextures(PPInstanceMaterial material);

	protected abstract void FreeMaterial(PPMaterial material);

	void IPPMaterialFactory.FreeMaterial(PPMaterial material)
	{
		this.FreeMaterial(material);
	}
}
