/*
 * Sound settings asset with volume key names, default volumes and the list of sound configuration
 * files.
 */
using UnityEngine;

public class PPSoundConfiguration : ScriptableObject
{
    [SerializeField] private string[] _configurationFiles;

    public string musicVolumeKey = "MusicVolume";
    public string soundVolumeKey = "SoundVolume";
    public float masterVolume = 1f;
    public float musicVolume = 1f;
    public float soundVolume = 1f;

    public string[] configurationFiles {
        // A null or empty serialized list yields the single default entry "sounds".
        get { return _configurationFiles != null && _configurationFiles.Length > 0 ? _configurationFiles : DefaultConfigurationFiles; }
    }

    public static readonly string[] DefaultConfigurationFiles = new string[] { "sounds" };
}
