/*
 * Keeps one reference-counted cache entry per texture path and loads each texture from Resources
 * (synchronously or asynchronously), through WWW from streaming assets or a URL, or from file
 * bytes. Requests return a Texture at once, which may be a placeholder while loading is in
 * progress. A single Load coroutine polls the pending entries each frame and calls each registered
 * listener's TextureUpdated when an entry finishes. Releasing a texture lowers its count. At zero,
 * the entry is unloaded at once when asked to, or later by UnloadUnusedTextures once its batch
 * stamp is older than the current batch.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using RalteNex;

public sealed class PPTextureManager : GlobalSingletonWithBehaviour<PPTextureManager, PPTextureManager.Behaviour>
{
    /// <summary>
    /// One entry per distinct path. The same object is handed out as the opaque handle in the
    /// handle-based overloads.
    /// </summary>
    private class TextureResource
    {
        /// <summary>
        /// Hash of the texture path.
        /// </summary>
        public int pathHash;

        /// <summary>
        /// Path to the texture. Does not need to have extension specified.
        /// </summary>
        public string path;

        /// <summary>
        /// Number of external references to this texture.
        /// </summary>
        public int refCount;

        /// <summary>
        /// State of this texture (loaded/loading/unknown/error).
        /// </summary>
        public PPTextureState state;

        /// <summary>
        /// WWW loader instance. Only valid if in loading state.
        /// </summary>
        public WWW loader;

        /// <summary>
        /// Texture instance.
        /// </summary>
        public Texture texture;

        /// <summary>
        /// Asset request instance. Only valid if loading asynchronousely is in progress.
        /// </summary>
        [System.NonSerialized]
        public ResourceRequest resourceRequest;

        /// <summary>
        /// Storage type for this texture.
        /// </summary>
        public PPTextureStorage storage;

        /// <summary>
        /// List of the callbacks.
        /// </summary>
        public System.Collections.Generic.List<IPPTextureEventListener> listeners = new System.Collections.Generic.List<IPPTextureEventListener>(2);

        /// <summary>
        /// Use counter, used for unloading unused textures.
        /// </summary>
        public int batch;

        /// <summary>
        /// If set, the texture will be unloaded once all the references are removed.
        /// </summary>
        public bool requiresUnload;
    }

    public sealed class Behaviour : GlobalSingletonHelper<PPTextureManager, PPTextureManager.Behaviour>
    {

    }

    /// <summary>
    /// Built once by streamingTexturesPath and reused for every streaming load.
    /// </summary>
    [NonSerialized]
    private string _streamingTexturesPath;

    [NonSerialized]
    private Texture2D _dummyTexture;

    [NonSerialized]
    private Texture2D _dummyErrorTexture;

    /// <summary>
    /// Current generation. Each request stamps its entry with this value, and UnloadUnusedTextures
    /// only drops unreferenced entries stamped before it. Example: an entry requested in batch 3
    /// and released to zero references is dropped after IncrementBatch moves to 4. If it is
    /// requested again in batch 4, it survives.
    /// </summary>
    [NonSerialized]
    private int _batch;

    /// <summary>
    /// Forces unloading textures after ReleaseTexture call even if it was not requested.
    /// </summary>
    [NonSerialized]
    private bool _forceUnload = false;

    /// <summary>
    /// Set while the Load coroutine is running, so that LoadTexture does not start a second one.
    /// </summary>
    [NonSerialized]
    private bool _isLoading = false;

    [NonSerialized]
    private int _loadingFrames = 0;

    /// <summary>
    /// Entries waiting on a resource request or a WWW loader; every entry here is also in
    /// _textures.
    /// </summary>
    [NonSerialized]
    private List<TextureResource> _loading = new List<TextureResource>();

    [NonSerialized]
    private List<TextureResource> _textures = new List<TextureResource>();

    /// <summary>
    /// Counts every cached entry, including ones still loading or in the error state.
    /// </summary>
    public int loadedTextures
    {
        get
        {
            return _textures.Count;
        }
    }

    public bool isLoading
    {
        get
        {
            return _isLoading;
        }
    }

    /// <summary>
    /// A 1x1 clear texture shared by all asynchronous Resources loads until they finish.
    /// Apply(false, true) makes it non-readable after upload.
    /// </summary>
    public Texture2D dummyTexture
    {
        get
        {
            if (_dummyTexture != null)
            {
                return _dummyTexture;
            }

            _dummyTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            _dummyTexture.SetPixel(0, 0, UnityEngine.Color.clear);
            _dummyTexture.Apply(false, true);            
            return _dummyTexture;
        }
    }

    /// <summary>
    /// A 1x1 black texture shared by Resources loads that failed.
    /// </summary>
    public Texture2D dummyErrorTexture
    {
        get
        {
            if (_dummyErrorTexture != null)
            {
                return _dummyErrorTexture;
            }

            _dummyErrorTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            _dummyErrorTexture.SetPixel(0, 0, UnityEngine.Color.black);
            _dummyErrorTexture.Apply(false, true);
            return _dummyErrorTexture;
        }
    }

    public void IncrementBatch()
    {
        _batch++;
    }

    string streamingTexturesPath
    {
        get
        {
            if (_streamingTexturesPath == null)
            {
                string path = Application.streamingAssetsPath;

                path = path.Replace('\\', '/');

                char last = path[path.Length - 1];

                if (last != '/')
                {
                    path = path + "/";
                }

                if (path.StartsWith("/"))
                {
                    path = "file://" + path;
                }

                _streamingTexturesPath = path;
            }

            return _streamingTexturesPath;
        }
    }

    public void DumpTextures()
    {
        var sb = new System.Text.StringBuilder();

        for (int i = 0; i < _textures.Count; i++)
        {
            sb.AppendLine(_textures[i].path);
        }

        UnityEngine.Debug.Log(sb.ToString());
        sb.Length = 0;
    }

    protected override void DoAwake()
    {
    }

    /// <summary>
    /// Unreferenced entries from older batches are unloaded first. After that, _forceUnload makes
    /// every later ReleaseTexture unload an entry as soon as its count reaches zero.
    /// </summary>
    protected override void DoDestroy()
    {
        UnloadUnusedTextures();
        _forceUnload = true;

        if (_dummyTexture != null)
        {
            UnityEngine.Object.DestroyImmediate(_dummyTexture);
            _dummyTexture = null;
        }

        if (_dummyErrorTexture != null)
        {
            UnityEngine.Object.DestroyImmediate(_dummyErrorTexture);
            _dummyErrorTexture = null;
        }
    }

    /// <summary>
    /// Returns null when nothing is loading. Otherwise it writes one line per pending entry, newest
    /// first, with its path and either the resource request status, the WWW status or the storage
    /// type, and returns the frames counted so far by Load.
    /// </summary>
    public int? LogLoading(StringBuilder s)
    {
        if (!_isLoading)
        {
            return null;
        }

        bool first = true;

        for (int i = _loading.Count - 1; i >= 0; i--)
        {
            if (!first)
            {
                s.Append('\n');
            }

            first = false;

            TextureResource tr = _loading[i];

            s.Append(tr.path);

            if (tr.resourceRequest != null)
            {
                s.Append(", RA");
                s.Append(tr.resourceRequest.isDone ? ", done" : ", pending");
                s.Append(tr.resourceRequest.allowSceneActivation ? ", allow" : ", disallow");
            }
            else if (tr.loader != null)
            {
                s.Append(", WWW");
                s.Append(tr.loader.isDone ? ", done" : ", pending");
            }
            else
            {
                s.Append(", ");
                s.Append(tr.storage);
            }
        }

        return _loadingFrames;
    }

    /// <summary>
    /// Runs while any entry is pending and waits one frame before each pass. Every finished
    /// resource request is applied in the same frame, but only one WWW or other entry is finished
    /// per frame. Lists are walked backwards so that RemoveAt does not shift entries still to be
    /// visited.
    /// </summary>
    IEnumerator Load()
    {
        _isLoading = true;
        _loadingFrames = 0;

        while (_loading.Count > 0)
        {
            yield return null;
            _loadingFrames++;

            // Check if any resource request was done, and apply its texture
            for (int i = _loading.Count - 1; i >= 0; i--)
            {
                TextureResource tr = _loading[i];

                if (tr.resourceRequest != null && tr.resourceRequest.isDone)
                {
                    // Unity's object-to-bool conversion treats both a null and a destroyed asset
                    // as a failed load.
                    if (!tr.resourceRequest.asset)
                    {
                        tr.state = PPTextureState.Error;
                        tr.texture = dummyErrorTexture;
                    }
                    else
                    {
                        tr.state = PPTextureState.Loaded;
                        tr.texture = tr.resourceRequest.asset as Texture;
                    }

                    // Clearing the request lets EnsureTexture and LogLoading see the entry as
                    // finished.
                    tr.resourceRequest = null;

                    OnTextureUpdated(tr);
                    _loading.RemoveAt(i);
                }
            }

            // Check if any loader is done; so far we only handle 1 loader per frame.
            for (int i = _loading.Count - 1; i >= 0; i--)
            {
                TextureResource tr = _loading[i];

                if (tr.resourceRequest != null)
                    continue;

                // An entry with neither a request nor a loader is filled synchronously from the
                // PNG at its streaming path, into the texture it already holds.
                if (tr.loader == null)
                {
                    String path = streamingTexturesPath + tr.path + ".png";
                    Byte[] fileData = null;

                    fileData = PPFile.ReadAllBytes(path);
                    Texture2D Texture = (Texture2D)tr.texture;
                    Texture.LoadImage(fileData);
                    fileData = null;
                    GC.Collect();
                    tr.state = PPTextureState.Loaded;
                }
                else
                {
                    if (!tr.loader.isDone)
                    {
                        continue;
                    }

                    if (!System.String.IsNullOrEmpty(tr.loader.error))
                    {
                        tr.state = PPTextureState.Error;

                        // Any exception from turning the placeholder black is ignored, so the
                        // entry still gets its listeners notified and leaves the pending list.
                        try
                        {
                            (tr.texture as Texture2D).SetPixel(0, 0, UnityEngine.Color.black);
                            (tr.texture as Texture2D).Apply(false, true);
                        }
                        catch
                        {
                        }

                        UnityEngine.Debug.LogError("Error loading " + tr.path + " from " + tr.loader.url);
                    }
                    else
                    {
                        // Loads the image into the same texture object that was handed out
                        // earlier, so callers holding that reference see the new image without
                        // re-requesting.
                        tr.loader.LoadImageIntoTexture(tr.texture as Texture2D);
                        tr.state = PPTextureState.Loaded;
                    }

                    tr.loader.Dispose();
                    tr.loader = null;
                }

                OnTextureUpdated(tr);
                _loading.RemoveAt(i);

                // Stops after one finished entry, which limits image decoding to one per frame.
                break;
            }
        }

        // Cleared so that the next LoadTexture call starts a new coroutine.
        _isLoading = false;
    }

    /// <summary>
    /// Returns state of the given texture.
    /// </summary>
    public PPTextureState GetTextureState(object handle)
	{
		if (handle == null)
        {
            return PPTextureState.Unknown;
        }

        // The handle must be the object returned through RequestTexture's out parameter; any other
        // type makes the cast throw.
        TextureResource tr = (TextureResource)handle;
		return tr.state;
	}

	/// <summary>
	/// Checks if the texture is loaded without requesting it.
	/// </summary>
	public bool EnsureTexture(String path, PPTextureStorage storage, PPTextureLoadingMode loadingMode = PPTextureLoadingMode.Default)
	{
        // No reference is added, but the entry is still created, stamped with the current batch
        // and loaded if it has no texture. The result is true once no WWW or resource request is
        // pending, which includes entries in the error state.
        TextureResource tr = LoadTextureInternal(path, storage, false, null, loadingMode);
        return tr != null && tr.loader == null && tr.resourceRequest == null;
	}

	public Texture RequestTexture(String path, PPTextureStorage storage, IPPTextureEventListener listener, PPTextureLoadingMode loadingMode = PPTextureLoadingMode.Default)
    {
        // Adds one reference and registers the listener. The texture returned may be a placeholder
        // until the listener's TextureUpdated call.
        TextureResource tr = LoadTextureInternal(path, storage, true, listener, loadingMode);
        return tr.texture;
    }

    /// <summary>
    /// Extended version of RequestTexture that gives a handle for faster processing.
    /// </summary>
    public Texture RequestTexture(String path, PPTextureStorage storage, IPPTextureEventListener listener, out object handle, PPTextureLoadingMode loadingMode = PPTextureLoadingMode.Default)
    {
        TextureResource tr = LoadTextureInternal(path, storage, true, listener, loadingMode);
        // The handle lets ReleaseTexture, GetTextureState and RequireTextureUnload skip the path
        // search.
        handle = tr;
        return tr.texture;
    }

    /// <summary>
    /// True for any cached entry, even one with zero references or one created by EnsureTexture.
    /// </summary>
    public bool IsRequested(String path)
	{
        TextureResource found = null;

        // The hash is only a quick filter; the string comparison that follows resolves hash
        // collisions.
        int hash = path.GetHashCode();

		for (int i = _textures.Count - 1; i >= 0; i--)
		{
			TextureResource p = _textures[i];

            if (p.pathHash == hash && p.path == path)
            {
                found = p;
                break;
            }
        }

        return found != null;
    }

    public void ReleaseTexture(String path, bool immediately, IPPTextureEventListener listener)
    {
        // Unloading needs immediately or _forceUnload plus a count of zero or below. Otherwise the
        // entry stays cached for UnloadUnusedTextures.
        immediately |= _forceUnload;

		int hash = path.GetHashCode();

		for (int i = _textures.Count - 1; i >= 0; i--)
		{
			TextureResource tr = _textures[i];

            if (tr.pathHash == hash && tr.path == path)
            {
                tr.refCount--;

                // Check if any of listeners need to be removed
                for (int j = tr.listeners.Count - 1; j >= 0; j--)
                {
                    // Drops the caller's listener by reference identity, together with any null
                    // entries.
                    if (tr.listeners[j] == null || (object)tr.listeners[j] == (object)listener)
                    {
                        tr.listeners.RemoveAt(j);
                    }
                }

                // Check if we should unload the whole thing
                if (immediately && tr.refCount <= 0)
                {
                    UnloadTexture(tr);
                    _textures.RemoveAt(i);
                }
                break;
            }
        }
    }

    public void ReleaseTexture(object handle, bool immediately, IPPTextureEventListener listener)
    {
        immediately |= _forceUnload;

        TextureResource needle = handle as TextureResource;

        if (needle == null)
        {
            return;
        }
        
        // A texture flagged by RequireTextureUnload is unloaded as soon as its count reaches zero.
        immediately |= needle.requiresUnload;

        for (int i = _textures.Count - 1; i >= 0; i--)
        {
            TextureResource tr = _textures[i];

            if ((object)tr == (object)needle)
            {
                tr.refCount--;

                // Check if any of listeners need to be removed
                for (int j = tr.listeners.Count - 1; j >= 0; j--)
                {
                    if (tr.listeners[j] == null || (object)tr.listeners[j] == (object)listener)
                    {
                        tr.listeners.RemoveAt(j);
                    }
                }

                // Check if we should unload the whole thing
                if (immediately && tr.refCount <= 0)
                {
                    UnloadTexture(tr);
                    _textures.RemoveAt(i);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Mark the texture for unloading as soon as the reference count allows it.
    /// </summary>
    public void RequireTextureUnload(object handle)
    {
        if (handle == null)
        {
            return;
        }

        TextureResource t = (TextureResource)handle;
        t.requiresUnload = true;
    }

    /// <summary>
    /// Null or empty paths are ignored. A referenced entry is flagged; an unreferenced one is
    /// unloaded and removed at once.
    /// </summary>
    public void RequireTextureUnload(String path)
    {
		if (string.IsNullOrEmpty(path))
		{
			return;
		}

		int hash = path.GetHashCode();

		for (int i = _textures.Count - 1; i >= 0; i--)
		{
			TextureResource tr = _textures[i];

			if (tr.pathHash == hash && tr.path == path)
			{
				if (tr.refCount > 0)
				{
					tr.requiresUnload = true;
				}
				else
				{
					UnloadTexture(tr);
					_textures.RemoveAt(i);
				}
                
                break;
            }
        }
    }

    /// <summary>
    /// Drops entries that have no references and were last requested before the current batch.
    /// </summary>
    public void UnloadUnusedTextures()
    {
        for (var i = _textures.Count - 1; i >= 0; i--)
		{
			if (_textures[i].refCount <= 0 && _textures[i].batch < _batch)
			{
				UnloadTexture(_textures[i]);
                _textures.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Copies filter, anisotropy and wrap settings from an earlier texture. When there is none, it
    /// only sets bilinear filtering.
    /// </summary>
    static void ConfigureTexture(Texture target, Texture source)
    {
        if (source == null)
        {
            target.filterMode = FilterMode.Bilinear;
        }
        else
        {
            target.filterMode = source.filterMode;
            target.anisoLevel = source.anisoLevel;
            target.wrapMode = source.wrapMode;
        }
    }

    /// <summary>
    /// Finds or creates the entry, optionally counts a reference, stamps the batch and adds the
    /// listener once. It starts a load only when the entry has no texture yet.
    /// </summary>
    TextureResource LoadTextureInternal(String path, PPTextureStorage storage, bool incrementReference, IPPTextureEventListener listener, PPTextureLoadingMode loadingMode)
    {
		TextureResource tr = null;

        int hash = path.GetHashCode();

		for (int i = _textures.Count - 1; i >= 0; i--)
		{
			TextureResource p = _textures[i];

			if (p.pathHash == hash && p.path == path)
			{
				tr = p;
                break;
            }
        }

        if (tr == null)
        {
            tr = new TextureResource();
            tr.pathHash = hash;
            tr.path = path;
            tr.refCount = 0;

            _textures.Add(tr);
        }

        if (incrementReference)
        {
            tr.refCount++;
        }

        // Every request or check refreshes the stamp, so recently touched entries survive
        // UnloadUnusedTextures.
        tr.batch = _batch;

        if (listener != null)
        {
            if (!tr.listeners.Contains(listener))
            {
                tr.listeners.Add(listener);
            }
        }

        // Entries that are still loading already hold a placeholder, so repeat requests do not
        // start another load.
        if (tr.texture != null)
        {
            return tr;
        }

        // The storage type is fixed by the first load; later requests for the same path reuse it
        // whatever storage they pass.
        tr.storage = storage;
        LoadTexture(tr, loadingMode);

        tr.texture.name = path;

        return tr;
    }

    /// <summary>
    /// Walks listeners backwards, dropping nulls, and passes the entry itself as the handle.
    /// </summary>
    private void OnTextureUpdated(TextureResource tr)
    {
        if (tr != null)
        {
            // Iterate listeners and call their callbacks
            for (int i = tr.listeners.Count - 1; i >= 0; i--)
            {
                if (tr.listeners[i] == null)
                {
                    tr.listeners.RemoveAt(i);
                    continue;
                }

                tr.listeners[i].TextureUpdated(tr, tr.texture);
            }
        }
    }

    private Texture2D CreateDummyTexture(Texture properties)
    {
        Texture2D t = new Texture2D(1, 1, TextureFormat.ARGB32, false);

        ConfigureTexture(t, properties);

        t.SetPixel(0, 0, UnityEngine.Color.clear);
        // Uploads with mipmaps and makes the texture non-readable.
        t.Apply(true, true);
        return t;
    }

    /// <summary>
    /// Streaming and WWW storage load asynchronously into a placeholder that this class owns. File
    /// storage is read synchronously. Any other storage goes through Resources, asynchronously when
    /// the mode is Default or Async and the platform configuration allows it, and synchronously
    /// otherwise.
    /// </summary>
    void LoadTexture(TextureResource tr, PPTextureLoadingMode loadingMode)
    {
        Texture defaultProperties = tr.texture;

        if (tr.storage == PPTextureStorage.StreamingAsset ||
            tr.storage == PPTextureStorage.WWW)
        {
            if (tr.storage == PPTextureStorage.StreamingAsset)
            {
                String pathToFile = streamingTexturesPath + tr.path + ".png";
                tr.loader = new WWW(pathToFile);
            }
            else
            {
                tr.loader = new WWW(tr.path);
            }

            if (tr.texture == null)
            {
                tr.texture = CreateDummyTexture(defaultProperties);
            }

            tr.state = PPTextureState.Loading;
            _loading.Add(tr);

            if (!_isLoading)
            {
                _helper.StartCoroutine(Load());
            }
        }
        else if (tr.storage == PPTextureStorage.File)
        {
            Texture2D t = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            t.name = tr.path;
            ConfigureTexture(t, defaultProperties);

            t.Apply(false, true);
            // LoadImage replaces the 1x1 contents with the decoded image and its size.
            t.LoadImage(PPFile.ReadAllBytes(tr.path));

            tr.texture = t;
            tr.state = PPTextureState.Loaded;
        }
        else
        {
            if ((loadingMode == PPTextureLoadingMode.Default || loadingMode == PPTextureLoadingMode.Async) && PlatformConfiguration.current.shouldLoadAsync)
            {
                tr.texture = dummyTexture;
                tr.resourceRequest = Resources.LoadAsync<Texture>(tr.path);
                tr.state = PPTextureState.Loading;
                _loading.Add(tr);

                if (!_isLoading)
                {
                    _helper.StartCoroutine(Load());
                }
            }
            else
            {
                tr.texture = Resources.Load<Texture>(tr.path);
                tr.state = PPTextureState.Loaded;

                // A missing resource leaves the entry in the error state with the shared black
                // texture.
                if (tr.texture == null)
                {
                    tr.state = PPTextureState.Error;
                    tr.texture = dummyErrorTexture;
                }
            }
        }
    }

    /// <summary>
    /// Destroys textures this class created for streaming, WWW and file storage. For Resources it
    /// only unloads a loaded asset, so the shared placeholders are never destroyed. The entry also
    /// leaves the pending list so that Load no longer processes it.
    /// </summary>
    private void UnloadTexture(TextureResource t)
    {
        if (t.storage == PPTextureStorage.StreamingAsset ||
            t.storage == PPTextureStorage.WWW ||
            t.storage == PPTextureStorage.File)
        {
            UnityEngine.Object.DestroyImmediate(t.texture);
        }
        else if (t.storage == PPTextureStorage.Resource && t.state == PPTextureState.Loaded)
        {
            Resources.UnloadAsset(t.texture);
        }

        t.listeners.Clear();

        if (t.loader != null)
        {
            t.loader.Dispose();
            t.loader = null;
        }

        _loading.Remove(t);
    }
}
