/*
 * Enumerations for a texture's load state, its storage source, and whether it loads synchronously
 * or asynchronously.
 */
using UnityEngine;
using UnityEngine.Networking;

public enum PPTextureState {
    Unknown,
    Loaded,
    Loading,
	Error
}

public enum PPTextureStorage {
	None,
	Resource,
	StreamingAsset,
	WWW,
	File
}

public enum PPTextureLoadingMode {
    Default,
    Sync,
    Async,
}
