/*
 * A PPMaterial whose textures can be swapped at run time. Each texture is requested from
 * PPTextureManager with this material as owner and recorded in _textures by shader property.
 * Setting a property again therefore first releases what that property held. Reconfigure releases
 * every held texture and then loads a new main texture and an optional _AlphaTex.
 */
using UnityEngine;

public class PPInstanceMaterial : PPMaterial
{
    public PPInstanceMaterial(IPPMaterialFactory factory, Material material, string path, string alphaPath, PPTextureStorage storage, PPTextureLoadingMode loadingMode)
        : base(factory, material, path, alphaPath, storage, loadingMode)
    {
    }

    public PPInstanceMaterial(Shader shader)
        : base(null, new Material(shader), true)
    {
    }

    public void Reconfigure(IPPMaterialFactory factory, string path, string alphaPath, PPTextureStorage storage, PPTextureLoadingMode loadingMode)
    {
        ReleaseTextures();
        _factory = factory;
        SetTexture(MainTexture, path, storage, loadingMode);
        if (!string.IsNullOrEmpty(alphaPath))
            SetTexture("_AlphaTex", alphaPath, storage, loadingMode);
    }

    /// <summary>
    /// A plain URL is loaded with WWW storage and the default loading mode.
    /// </summary>
    public void SetTexture(string property, string url)
    {
        SetTexture(property, url, PPTextureStorage.WWW, PPTextureLoadingMode.Default);
    }

    public void SetTexture(string property, string path, PPTextureStorage storage, PPTextureLoadingMode loadingMode)
    {
        if (_textures == null)
            _textures = new System.Collections.Generic.List<TextureInfo>(1);
        // The loop runs backwards so that RemoveAt skips nothing, and every texture recorded for
        // this property is released, not only the first.
        for (int i = _textures.Count - 1; i >= 0; --i)
        {
            if (_textures[i].property != property)
                continue;
            PPTextureManager.current.ReleaseTexture(_textures[i].handle, false, this);
            _textures.RemoveAt(i);
        }
        // An empty or null path only releases the property's textures and loads nothing.
        if (string.IsNullOrEmpty(path))
            return;

        TextureInfo info = new TextureInfo();
        info.texture = PPTextureManager.current.RequestTexture(path, storage, this, out info.handle, loadingMode);
        info.storage = storage;
        info.property = property;
        _textures.Add(info);

        // The texture is recorded and held even when the shader lacks the property; it is assigned
        // to the material only when the property exists.
        if (material.HasProperty(property))
        {
            material.SetTexture(property, info.texture);
            PPGraphicsCore.current.CorrectMaterialTextureOffset(material, property);
        }
    }

    private void ReleaseTextures()
    {
        if (_textures == null)
            return;
        for (int i = _textures.Count - 1; i >= 0; --i)
            PPTextureManager.current.ReleaseTexture(_textures[i].handle, false, this);
        _textures.Clear();
    }
}
