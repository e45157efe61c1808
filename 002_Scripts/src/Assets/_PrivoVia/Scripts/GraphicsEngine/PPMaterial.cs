/*
 * Reference-counted wrapper around a Unity material and the textures it requests from
 * PPTextureManager. One constructor wraps an existing material, either owned with a count of one
 * or unowned with the count pinned at int.MaxValue. Another builds from a base material, requests
 * a main texture and an optional alpha texture, and binds them. Retain and Release move the count;
 * at zero the material is destroyed, each texture handle released and the factory told. Texture
 * updates arrive through IPPTextureEventListener and are rebound to the matching property.
 */
using UnityEngine;
using System.Collections.Generic;
using RalteNex;

public class PPMaterial : IPPTextureEventListener, IRefCountObject
{
    public const string MainTexture = "_MainTex";

    /// <summary>
    /// Live instance count: the constructors that set a material increment it, and Release
    /// decrements it when it frees a material.
    /// </summary>
    public static int loadedMaterials { get; private set; }

    private int _retainCount;
    protected IPPMaterialFactory _factory;
    public Material material { get; private set; }
    /// <summary>
    /// The first entry is the main texture whenever a texture list exists.
    /// </summary>
    public Texture texture { get { return (_textures != null && _textures.Count > 0) ? (_textures[0].texture) : (null); } }
    
    /// <summary>
    /// One binding: material property, current texture, manager handle and storage.
    /// </summary>
    protected struct TextureInfo
    {
        public string property;
        public Texture texture;
        public object handle;
        public PPTextureStorage storage;
    }
    protected List<TextureInfo> _textures;

    /// <summary>
    /// True while any held texture handle is in the Loading state.
    /// </summary>
    public bool isLoading
    {
        get
        {
            if (_textures == null || _textures.Count == 0) return false;
            for (int i = _textures.Count - 1; i >= 0; --i)
            {
                if (PPTextureManager.current.GetTextureState(_textures[i].handle) == PPTextureState.Loading)
                    return true;
            }
            return false;
        }
    }

    public PPMaterial(IPPMaterialFactory factory, Material material, bool ownMaterial)
    {
        this._factory = factory;
        if (ownMaterial)
        {
            _retainCount = 1;
            material.hideFlags = HideFlags.HideAndDontSave;
        }
        else
        {
            // int.MaxValue marks an unowned material; Retain and Release leave that count
            // unchanged, so it never reaches zero.
            _retainCount = int.MaxValue;
        }
        this.material = material;
        loadedMaterials++;
    }

    public PPMaterial(IPPMaterialFactory factory, Shader shader)
    {
        this._factory = factory;
    }

    public PPMaterial(IPPMaterialFactory factory, Material baseMaterial, string texture, string alphaTexture, PPTextureStorage storage, PPTextureLoadingMode loadingMode = PPTextureLoadingMode.Default)
    {
        this._factory = factory;
        this._retainCount = 1;
        loadedMaterials++;
        this.material = baseMaterial;
        material.hideFlags = HideFlags.DontSave | HideFlags.DontSaveInEditor;

        if (_textures == null)
        {
            // Capacity is 2 when an alpha texture is given, otherwise 1.
            _textures = new List<TextureInfo>(!string.IsNullOrEmpty(alphaTexture) ? (2) : (1));
        }
        TextureInfo info = new TextureInfo();

        // This object is passed as the listener for the handle returned in info.handle.
        info.texture = PPTextureManager.current.RequestTexture(texture, storage, this, out info.handle, loadingMode);
        info.storage = storage;
        info.property = MainTexture;
        _textures.Add(info);

        if (!string.IsNullOrEmpty(alphaTexture))
        {
            // The list holds a copy of the struct, so reusing info here does not alter the first
            // entry.
            info.texture = PPTextureManager.current.RequestTexture(alphaTexture, storage, this, out info.handle, loadingMode);
            info.storage = storage;
            info.property = "_AlphaTex";
            _textures.Add(info);
        }

        for (int i = 0; i < _textures.Count; ++i)
        {
            TextureInfo internalInfo = _textures[i];
            // Textures are bound only to properties the material has, and each binding is followed
            // by the half-texel offset correction.
            if (material.HasProperty(internalInfo.property))
            {
                material.SetTexture(internalInfo.property, internalInfo.texture);
                PPGraphicsCore.current.CorrectMaterialTextureOffset(material, internalInfo.property);
            }
        }
    }

    public PPMaterial Retain()
    {
        // Returns this so calls can chain.
        if (_retainCount != int.MaxValue)
            ++_retainCount;
        return this;
    }

    public void Release()
    {
        if (_retainCount != int.MaxValue)
            --_retainCount;

        // A negative count is only logged, and the zero check below does not run the teardown
        // again.
        if (_retainCount < 0)
            Debug.LogError("Too many material releases");
        if (_retainCount == 0)
        {
            
            GameObject.DestroyImmediate(material);
            material = null;
            --loadedMaterials;

            if (_textures != null)
            {
                // Handles are released in reverse, then the list is dropped so that isLoading and
                // texture report none.
                for (int i = _textures.Count - 1; i >= 0; --i)
                {
                    TextureInfo info = _textures[i];
                    PPTextureManager.current.ReleaseTexture(info.handle, false, this);
                }
                _textures.Clear();
                _textures = null;
            }
            if (_factory != null)
                _factory.FreeMaterial(this);
        }
    }

    /// <summary>
    /// Ensures the main texture and, if a path is given, the alpha texture; returns true only if
    /// every ensure call succeeds.
    /// </summary>
    public static bool Preload(string path, string alphaPath, PPTextureStorage storage, PPTextureLoadingMode loadingMode = PPTextureLoadingMode.Default)
    {
        bool result = PPTextureManager.current.EnsureTexture(path, storage, loadingMode);
        if (!string.IsNullOrEmpty(alphaPath))
            result &= PPTextureManager.current.EnsureTexture(alphaPath, storage, loadingMode);
        return result;
    }

    /// <summary>
    /// True when the main path is requested and the alpha path is empty or also requested; storage
    /// is not consulted.
    /// </summary>
    public static bool IsPreloadRequested(string path, string alphaPath, PPTextureStorage storage)
    {
        return PPTextureManager.current.IsRequested(path) && (string.IsNullOrEmpty(alphaPath) || PPTextureManager.current.IsRequested(alphaPath));
    }

    public static void RequireUnload(string path, string alphaPath)
    {
        PPTextureManager.current.RequireTextureUnload(path);
        if (!string.IsNullOrEmpty(alphaPath))
            PPTextureManager.current.RequireTextureUnload(alphaPath);
    }

    /// <summary>
    /// Marks each held handle for unloading without changing the count.
    /// </summary>
    public void RequireUnload()
    {
        if (_textures == null) return;
        for (int i = _textures.Count - 1; i >= 0; --i)
        {
            TextureInfo info = _textures[i];
            PPTextureManager.current.RequireTextureUnload(info.handle);
        }
    }

    public bool BelongsToFactory(IPPMaterialFactory factory)
    {
        return _factory == factory;
    }

    /// <summary>
    /// Every entry whose handle matches gets the new texture, is rebound and is written back,
    /// because the loop works on a struct copy.
    /// </summary>
    void IPPTextureEventListener.TextureUpdated(object handle, Texture texture)
    {
        if (_textures == null) return;
        for (int i = _textures.Count - 1; i >= 0; --i)
        {
            TextureInfo internalInfo = _textures[i];
            if (internalInfo.handle != handle)
                continue;

            internalInfo.texture = texture;
            if(material.HasProperty(internalInfo.property))
            {
                material.SetTexture(internalInfo.property, texture);
                PPGraphicsCore.current.CorrectMaterialTextureOffset(material, internalInfo.property);
            }
            _textures[i] = internalInfo;
        }
    }

    /// <summary>
    /// The explicit interface form delegates to Retain, which keeps the typed return for direct
    /// callers.
    /// </summary>
    IRefCountObject IRefCountObject.Retain()
    {
        return Retain();
    }
}
