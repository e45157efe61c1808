/*
 * Plays one-shot sounds and fading music through a growable pool of AudioSources on the helper's
 * GameObject, and loads clips from the Resources "Sounds/" folder by alias. DoAwake sets up the
 * listener, five sources, the configuration and saved volumes; StartInternal then reads the alias
 * files and resolves requests made before it ran; UpdateInternal loads one queued clip per call.
 * RequestSound and ReleaseSound keep reference counts on both the per-alias PPSound and the
 * per-path PPSoundClip, and a clip whose count reaches zero is unloaded, or deferred to a
 * coroutine while it still plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PPSoundManager : GlobalSingletonWithBehaviour<PPSoundManager, PPSoundManagerHelper>
{
  private const string SoundFileExtension = ".mp3";
  private const string PrefixKey = "@prefix";
  private const float FadeOutSpeed = 0.5f;
  [System.NonSerialized]
  private string _streamingAssetsPath;
  /// <summary>
  /// Checked first in DoAwake; when null the configuration comes from Resources or from a hidden
  /// new instance.
  /// </summary>
  public PPSoundConfiguration customConfiguration;
  [System.NonSerialized]
  private bool _ownConfiguration;
  [System.NonSerialized]
  private float _musicVolumePersistent = 1f;
  [System.NonSerialized]
  private float _musicVolumeLocal = 1f;
  [System.NonSerialized]
  private float _soundVolume = 1f;
  [System.NonSerialized]
  private List<AudioSource> _audioSources;
  /// <summary>
  /// Non-null while music fades in; the volume setters then leave the source alone because the fade
  /// callback recomputes its volume each step.
  /// </summary>
  [System.NonSerialized]
  private ValueAnimation _currentFadeIn;
  [System.NonSerialized]
  private AudioSource _music;
  /// <summary>
  /// Alias name, including any prefix, to path and current sound; Alias is a struct, so changes
  /// must be written back into the dictionary.
  /// </summary>
  [System.NonSerialized]
  private Dictionary<string, PPSoundManager.Alias> _aliases;
  /// <summary>
  /// Held while the unload coroutine runs so ReleaseSound starts at most one.
  /// </summary>
  [System.NonSerialized]
  private IEnumerator _unloadClipsCoroutine;

  [System.NonSerialized]
  private Dictionary<string, PPSoundClip> _clips = new Dictionary<string, PPSoundClip>();

  [System.NonSerialized]
  private Dictionary<string, PPSound> _preloading;
  [System.NonSerialized]
  private bool _isInitialized;

  [System.NonSerialized]
  private List<PPSoundClip> _loading = new List<PPSoundClip>();

  [System.NonSerialized]
  private List<AudioClip> _unloadClips = new List<AudioClip>();

  public int loadedClips
  {
    get
    {
      return this._clips.Count;
    }
  }

  public bool isLoading
  {
    // Reports loading before StartInternal has run, even when the queue is empty.
    get
    {
      if (!this._isInitialized)
        return true;
      return this._loading.Count > 0;
    }
  }

  public AudioListener listener { get; private set; }

  public PPSoundConfiguration configuration { get; private set; }

  public float musicVolumePersistent
  {
    get
    {
      return this._musicVolumePersistent;
    }
    set
    {
      // Clamped before the equality check so an out-of-range write equal to the stored value skips
      // the PlayerPrefs save.
      value = Mathf.Clamp01(value);
      if ((double) this._musicVolumePersistent == (double) value)
        return;
      this._musicVolumePersistent = value;
      PlayerPrefs.SetFloat(this.configuration.musicVolumeKey, value);
      PlayerPrefs.Save();
      // During a fade-in the fade callback reads effectiveMusicVolume each step, so the new value
      // still takes effect.
      if (this._music == null || this._currentFadeIn != null)
        return;
      this._music.volume = this.effectiveMusicVolume;
    }
  }

  public float musicVolumeLocal
  {
    get
    {
      return this._musicVolumeLocal;
    }
    set
    {
      value = Mathf.Clamp01(value);
      if ((double) this._musicVolumeLocal == (double) value)
        return;
      this._musicVolumeLocal = value;
      if (this._music == null || this._currentFadeIn != null)
        return;
      this._music.volume = this.effectiveMusicVolume;
    }
  }

  public float soundVolume
  {
    get
    {
      return this._soundVolume;
    }
    set
    {
      value = Mathf.Clamp01(value);
      if ((double) this._soundVolume == (double) value)
        return;
      this._soundVolume = value;
      PlayerPrefs.SetFloat(this.configuration.soundVolumeKey, value);
      PlayerPrefs.Save();
    }
  }

  private float effectiveMusicVolume
  {
    get
    {
      // Product of all four factors, e.g. local 0.5, persistent 0.8, configuration music 1 and
      // master 0.5 give 0.2.
      return this._musicVolumeLocal * this._musicVolumePersistent * this.configuration.musicVolume * this.configuration.masterVolume;
    }
  }

  private float effectiveSoundVolume
  {
    get
    {
      return this._soundVolume * this.configuration.soundVolume * this.configuration.masterVolume;
    }
  }

  private string streamingAssetsPath
  {
    get
    {
      if (this._streamingAssetsPath != null)
        return this._streamingAssetsPath;
      this._streamingAssetsPath = Application.streamingAssetsPath;
      this._streamingAssetsPath = !this._streamingAssetsPath.StartsWith("/") ? this._streamingAssetsPath + (this._streamingAssetsPath[this._streamingAssetsPath.Length - 1] != '/' ? "/" : null) : "file://" + this._streamingAssetsPath + (this._streamingAssetsPath[this._streamingAssetsPath.Length - 1] != '/' ? "/" : null);
      return this._streamingAssetsPath;
    }
  }

  protected override void DoAwake()
  {
    // Reuses an AudioListener already on the helper and adds one only when none exists.
    this.listener = this._helper.GetComponent<AudioListener>();
    if (this.listener == null)
      this.listener = this._helper.gameObject.AddComponent<AudioListener>();
    this._audioSources = new List<AudioSource>(5);
    // Five sources to start with; PlayClip and PlayMusic add more when all are busy.
    for (int index = 0; index < 5; ++index)
      this._audioSources.Add(this._helper.gameObject.AddComponent<AudioSource>());
    PPSoundConfiguration soundConfiguration = this.customConfiguration;
    if (soundConfiguration == null)
      soundConfiguration = Resources.Load("Configuration/PPSoundConfiguration", typeof (PPSoundConfiguration)) as PPSoundConfiguration;
    if (soundConfiguration == null)
    {
      // HideAndDontSave keeps this fallback out of saved scenes, so it has to be destroyed
      // explicitly, which DoDestroy does.
      soundConfiguration = ScriptableObject.CreateInstance<PPSoundConfiguration>();
      soundConfiguration.hideFlags = HideFlags.HideAndDontSave;
      this._ownConfiguration = true;
    }
    this.configuration = soundConfiguration;
    // Saved volumes default to 1 when no key exists and are clamped in case a stored value is out
    // of range.
    this._musicVolumePersistent = Mathf.Clamp01(PlayerPrefs.GetFloat(soundConfiguration.musicVolumeKey, 1f));
    this._soundVolume = Mathf.Clamp01(PlayerPrefs.GetFloat(soundConfiguration.soundVolumeKey, 1f));
  }

  /// <summary>
  /// The whole body runs in one step; yield break only makes it usable as the helper's Start
  /// coroutine.
  /// </summary>
  public IEnumerator StartInternal()
  {
    string[] configurationFiles = this.configuration.configurationFiles;
    this._aliases = new Dictionary<string, PPSoundManager.Alias>();
    for (int index = 0; index < configurationFiles.Length; ++index)
    {
      TextAsset textAsset = Resources.Load("Sounds/" + configurationFiles[index], typeof (TextAsset)) as TextAsset;
      // A missing text asset parses as an empty string and adds nothing; keys in later files
      // overwrite earlier ones.
      this.ParseConfig(!textAsset ? string.Empty : textAsset.text, this._aliases);
      Resources.UnloadAsset(textAsset);
    }
    if (this._preloading != null)
    {
      foreach (KeyValuePair<string, PPSound> current in this._preloading)
      {
        PPSoundManager.Alias Alias;
        // Preloaded aliases absent from the configuration are dropped, so the PPSound handed out
        // earlier keeps a null clip and plays nothing.
        if (this._aliases.TryGetValue(current.Key, out Alias))
        {
          // The placeholder given to early callers becomes the alias's sound with its reference
          // count intact, so their handle receives the clip once it loads.
          Alias.sound = current.Value;
          PPSoundClip ppSoundClip;
          if (!this._clips.TryGetValue(Alias.path, out ppSoundClip))
          {
            ppSoundClip = new PPSoundClip() { path = Alias.path };
            this._clips[Alias.path] = ppSoundClip;
            this._loading.Add(ppSoundClip);
          }
          ++ppSoundClip.refCount;
          Alias.sound.clip = ppSoundClip;
          this._aliases[current.Key] = Alias;
        }
      }
      this._preloading.Clear();
      this._preloading = null;
    }
    // Set only after the preloads are merged, so from here on RequestSound resolves aliases
    // directly instead of queuing into _preloading.
    this._isInitialized = true;
    yield break;
  }

  /// <summary>
  /// Resources.Load is synchronous, so loading one clip per call spreads the cost over frames. A
  /// clip that fails to load keeps a null audio and is still removed from the queue.
  /// </summary>
  public void UpdateInternal()
  {
    if (this._loading.Count <= 0)
      return;
    PPSoundClip ppSoundClip = this._loading[0];
    ppSoundClip.audio = Resources.Load("Sounds/" + ppSoundClip.path) as AudioClip;
    if (ppSoundClip.audio)
    {
      // If this clip object still waits in the unload list from an earlier release, it is taken
      // out so it is not unloaded while in use again.
      ppSoundClip.audio.name = ppSoundClip.path;
      this._unloadClips.Remove(ppSoundClip.audio);
    }
    this._loading.RemoveAt(0);
  }

  private void ParseConfig(string text, Dictionary<string, PPSoundManager.Alias> aliases)
  {
    int lineStart = 0;
    string prefix = null;
    while (lineStart < text.Length)
    {
      int lineEnd = text.IndexOf('\n', lineStart);
      if (lineEnd < 0)
        lineEnd = text.Length;
      if (lineStart == lineEnd)
      {
        lineStart = lineEnd + 1;
      }
      else
      {
        int contentEnd = lineEnd;
        int searchStart = lineStart;
        while (true)
        {
          // Single slashes, as in "UI/click", are kept; only a slash followed by another slash
          // starts a comment, and a slash at the line's last character cannot.
          int slash = text.IndexOf('/', searchStart, lineEnd - searchStart);
          if (slash == -1 || slash == lineEnd - 1)
            break;
          if (text[slash + 1] == '/')
          {
            contentEnd = slash;
            break;
          }
          searchStart = slash + 1;
        }
        // Searches only before the comment, so an "=" inside a comment does not make a pair.
        int equals = text.IndexOf('=', lineStart, contentEnd - lineStart);
        if (equals == -1)
        {
          lineStart = lineEnd + 1;
        }
        else
        {
          int keyStart = lineStart;
          int keyLength = equals - keyStart;
          RalteNex.PPText.TrimIndex(text, ref keyStart, ref keyLength);
          int valueStart = equals + 1;
          int valueLength = contentEnd - valueStart;
          RalteNex.PPText.TrimIndex(text, ref valueStart, ref valueLength);
          if (keyLength == 0)
          {
            lineStart = lineEnd + 1;
          }
          else
          {
            if (keyLength == "@prefix".Length && string.Compare(text, keyStart, "@prefix", 0, "@prefix".Length, StringComparison.OrdinalIgnoreCase) == 0)
            {
              prefix = valueLength <= 0 ? (string) null : text.Substring(valueStart, valueLength);
              lineStart = lineEnd + 1;
            }
            else if (valueLength == 0)
            {
              lineStart = lineEnd + 1;
            }
            else
            {
              string key = prefix + text.Substring(keyStart, keyLength);
              string path = text.Substring(valueStart, valueLength);
              aliases[key] = new PPSoundManager.Alias()
              {
                path = path
              };
              lineStart = lineEnd + 1;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Destroys the configuration only when DoAwake created it, using Destroy in play mode and
  /// DestroyImmediate in the editor.
  /// </summary>
  protected override void DoDestroy()
  {
    if (!this._ownConfiguration)
      return;
    if (Application.isPlaying)
      UnityEngine.Object.Destroy(this.configuration);
    else
      UnityEngine.Object.DestroyImmediate(this.configuration);
    this.configuration = null;
  }

  public void PlaySound(AudioClip clip)
  {
    if (clip == null)
      return;
    this.PlayClip(clip, this.effectiveSoundVolume);
  }

  /// <summary>
  /// Scales the alias's own Volume by the effective sound volume, e.g. 0.5 times 0.8 plays at 0.4.
  /// </summary>
  public void PlaySound(PPAudioClipAlias alias)
  {
    if (alias == null)
      return;
    AudioClip sound = alias.GetSound();
    if (sound == null)
      return;
    this.PlayClip(sound, alias.Volume * this.effectiveSoundVolume);
  }

  /// <summary>
  /// Plays nothing until UpdateInternal has loaded the clip, or when that load failed.
  /// </summary>
  public void PlaySound(PPSound sound)
  {
    if (sound == null || sound.clip == null || sound.clip.audio == null)
      return;
    this.PlayClip(sound.clip.audio, this.effectiveSoundVolume);
  }

  public void PlayMusic(string resourceId, bool loop)
  {
    // A failed load passes null as the clip.
    this.PlayMusic(Resources.Load(resourceId) as AudioClip, loop);
  }

  /// <summary>
  /// Asking for the clip already set as music does nothing, so it is not restarted. Otherwise the
  /// old source fades out on its own coroutine while an idle source starts at volume 0 and ramps up
  /// over a duration of 2 on the Master time controller; the fading source is still playing, so it
  /// is never picked as the new one.
  /// </summary>
  public void PlayMusic(AudioClip clip, bool loop)
  {
    if (this._music != null)
    {
      if (this._music.clip == clip)
        return;
      this._helper.StartCoroutine(this.FadeOut(this._music));
    }
    AudioSource source = null;
    for (int index = 0; index < this._audioSources.Count; ++index)
    {
      AudioSource audioSource = this._audioSources[index];
      if (!audioSource.isPlaying)
      {
        source = audioSource;
        break;
      }
    }
    if (source == null)
      this._audioSources.Add(source = this._helper.gameObject.AddComponent<AudioSource>());
    this._music = source;
    this._music.pitch = 1f;
    this._music.clip = clip;
    this._music.loop = loop;
    this._music.volume = 0.0f;
    this._music.Play();
    // Only one fade-in may drive _music; an older one would otherwise keep writing the new
    // source's volume.
    if (this._currentFadeIn != null)
      UnityEngine.Object.Destroy(this._currentFadeIn);
    this._currentFadeIn = this._helper.Animate(0.0f, 1f, 2f, fade =>
    {
      // Multiplying by effectiveMusicVolume each step lets volume changes made during the fade
      // take effect.
      this._music.volume = fade.CurrentValue * this.effectiveMusicVolume;
    }, fade =>
    {
      // Clearing the handle lets the volume setters write the source directly again.
      this._currentFadeIn = null;
    }, AutoSingletonBehaviour<TimeManager>.current.GetController(TimeGroup.Master));
  }

  public void StopMusic()
  {
    if (this._currentFadeIn != null)
    {
      UnityEngine.Object.Destroy(this._currentFadeIn);
      this._currentFadeIn = null;
    }
    if (this._music != null)
      this._helper.StartCoroutine(this.FadeOut(this._music));
    // Cleared so a later PlayMusic with the same clip starts it again instead of returning early.
    this._music = null;
  }

  /// <summary>
  /// Adds a reference to the alias's PPSound; each call should be matched by one ReleaseSound.
  /// </summary>
  public PPSound RequestSound(string alias)
  {
    return this.RequestSound(alias, true);
  }

  /// <summary>
  /// The clip reference is dropped only when the sound's count reaches zero; a clip at zero is
  /// unloaded now, or queued for the coroutine while a pooled source still plays it, and is also
  /// taken off the load queue and the path map.
  /// </summary>
  public void ReleaseSound(PPSound sound)
  {
    if (sound == null)
      return;
    --sound.refCount;
    if (sound.refCount > 0)
      return;
    PPSoundClip clip = sound.clip;
    if (clip == null)
      return;
    --clip.refCount;
    if (clip.refCount <= 0)
    {
      if (clip.audio != null)
      {
        if (this.IsPlayingClip(clip.audio))
        {
          this._unloadClips.Add(clip.audio);
          if (this._unloadClipsCoroutine == null)
            this._helper.StartCoroutine(this._unloadClipsCoroutine = this.UnloadClipsCoroutine());
        }
        else
          Resources.UnloadAsset(clip.audio);
        clip.audio = null;
      }
      if (clip.loader != null)
      {
        clip.loader.Dispose();
        clip.loader = null;
      }
      this._loading.Remove(clip);
      this._clips.Remove(clip.path);
    }
    sound.clip = null;
    PPSoundManager.Alias Alias;
    if (!this._aliases.TryGetValue(sound.id, out Alias))
      return;
    // Writes the cleared struct back so the next request builds a fresh PPSound and clip
    // reference.
    Alias.sound = null;
    this._aliases[sound.id] = Alias;
  }

  private IEnumerator UnloadClipsCoroutine()
  {
    // Checks once per frame; iterating backwards keeps indices valid across RemoveAt, and clips
    // already destroyed are just removed.
    while (this._unloadClips.Count > 0)
    {
      yield return null;
      for (int i = this._unloadClips.Count - 1; i >= 0; --i)
      {
        AudioClip unloadClip = this._unloadClips[i];
        if (!unloadClip || !this.IsPlayingClip(unloadClip))
        {
          if (unloadClip)
            Resources.UnloadAsset(unloadClip);
          this._unloadClips.RemoveAt(i);
        }
      }
    }
    this._unloadClipsCoroutine = null;
  }

  /// <summary>
  /// After initialization this holds a clip reference without raising the PPSound count; before it,
  /// it counts like RequestSound.
  /// </summary>
  public void PreloadSound(string alias)
  {
    this.RequestSound(alias, false);
  }

  private PPSound RequestSound(string alias, bool incrementAliasRef)
  {
    if (string.IsNullOrEmpty(alias))
      return null;
    // Before StartInternal has run there is no alias map, so one placeholder per alias is returned
    // and counted whatever incrementAliasRef says.
    if (!this._isInitialized)
    {
      if (this._preloading == null)
        this._preloading = new Dictionary<string, PPSound>();
      PPSound ppSound;
      if (!this._preloading.TryGetValue(alias, out ppSound))
        this._preloading[alias] = ppSound = new PPSound() { id = alias };
      ++ppSound.refCount;
      return ppSound;
    }
    PPSoundManager.Alias Alias;
    if (!this._aliases.TryGetValue(alias, out Alias))
      return null;
    if (Alias.sound == null)
    {
      PPSoundClip ppSoundClip;
      // Clips are shared by path: aliases "a" and "b" both mapped to "x" give one clip with count
      // 2, queued to load once.
      if (!this._clips.TryGetValue(Alias.path, out ppSoundClip))
      {
        ppSoundClip = new PPSoundClip() { path = Alias.path };
        this._clips[Alias.path] = ppSoundClip;
        this._loading.Add(ppSoundClip);
      }
      ++ppSoundClip.refCount;
      Alias.sound = new PPSound() { id = alias, clip = ppSoundClip };
      this._aliases[alias] = Alias;
    }
    if (incrementAliasRef)
      ++Alias.sound.refCount;
    return Alias.sound;
  }

  private IEnumerator FadeOut(AudioSource source)
  {
    while (true)
    {
      // Drops 0.5 volume per second of Time.deltaTime rather than a TimeController, so a source at
      // 1 goes silent in about 2 seconds.
      float vol = source.volume - Time.deltaTime * 0.5f;
      if ((double) vol <= 0.0)
      {
        source.Stop();
        // Stopping and clearing the clip frees the source for reuse and drops its hold on the
        // clip.
        source.clip = null;
        yield break;
      }
      else
      {
        source.volume = vol;
        yield return null;
      }
    }
  }

  /// <summary>
  /// Takes the first idle source and grows the pool when every one is busy; these sounds never
  /// loop.
  /// </summary>
  private void PlayClip(AudioClip clip, float volume)
  {
    if (!clip)
      return;
    AudioSource audioSource = null;
    for (int index = 0; index < this._audioSources.Count; ++index)
    {
      AudioSource source = this._audioSources[index];
      if (!source.isPlaying)
      {
        audioSource = source;
        break;
      }
    }
    if (audioSource == null)
      this._audioSources.Add(audioSource = this._helper.gameObject.AddComponent<AudioSource>());
    audioSource.volume = volume;
    audioSource.clip = clip;
    audioSource.loop = false;
    audioSource.Play();
  }

  /// <summary>
  /// Destroyed sources are skipped.
  /// </summary>
  private bool IsPlayingClip(AudioClip clip)
  {
    if (!clip)
      return false;
    for (int index = 0; index < this._audioSources.Count; ++index)
    {
      AudioSource audioSource = this._audioSources[index];
      if (audioSource && audioSource.isPlaying && audioSource.clip == clip)
        return true;
    }
    return false;
  }

  /// <summary>
  /// Value type, so reads give copies and every change is stored back under its key.
  /// </summary>
  private struct Alias
  {
    public string path;
    public PPSound sound;
  }
}
