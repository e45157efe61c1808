/*
 * Lazily loaded platform settings asset, read from Resources or, if that asset is absent, created
 * as a hidden runtime instance. Reading current or calling Initialize triggers loading, and every
 * load runs Configure once. Configure decides async loading from the core count, sets the
 * background loading priority, records the engine's frame rate and vsync, then applies the default
 * FPS mode. SetFps can later switch between 30 and 60 FPS or restore the recorded values, so those
 * values must be captured before the default mode overrides them.
 */
using UnityEngine;

namespace RalteNex
{
    public class PlatformConfiguration : ScriptableObject
    {
        /// <summary>
        /// Checked with Unity's object truthiness, so a destroyed instance also counts as missing
        /// and is reloaded.
        /// </summary>
        [System.NonSerialized] private static PlatformConfiguration s_current;

        /// <summary>
        /// Engine values as they were before Configure overrode them; SetFps with Default restores
        /// them.
        /// </summary>
        [System.NonSerialized] private int _targetFps;
        [System.NonSerialized] private int _vSyncCount;

        [SerializeField] private bool _asyncLoading;
        [SerializeField] private int _ayncLoadingMinCores;
        [SerializeField] private ThreadPriority _asyncLoadingPriority = ThreadPriority.High;
        [SerializeField] private PlatformConfigurationFps _defaultFps;

        public bool shouldLoadAsync
        {
            get;
            private set;
        }

        void Configure()
        {
            // Example: async enabled with 4 minimum cores gives false on a 2-core device; a
            // minimum of 0 gives true on any device.
            shouldLoadAsync = (this._asyncLoading && !(SystemInfo.processorCount < this._ayncLoadingMinCores));

            Application.backgroundLoadingPriority = _asyncLoadingPriority;

            this._targetFps = Application.targetFrameRate;
            this._vSyncCount = QualitySettings.vSyncCount;

            // A Default mode has no case here, so the engine's own settings stay untouched.
            switch (_defaultFps) {
                case PlatformConfigurationFps.Normal:
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = 30;
                    break;
                case PlatformConfigurationFps.High:
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = 60;
                    break;
            }
        }

        public static PlatformConfiguration current {
            get
            {
                var result = PlatformConfiguration.s_current;
                if (!result)
                {
                    result = LoadConfiguration();
                    PlatformConfiguration.s_current = result;
                }

                return result;
            }
        }

        public static void Initialize()
        {
            if (!PlatformConfiguration.s_current)
            {
                PlatformConfiguration.s_current = LoadConfiguration();
            }
        }

        public void SetFps(PlatformConfigurationFps fps)
        {
            // Default maps to the configured mode; if that is Default too, the recorded engine
            // values are restored.
            if (fps == PlatformConfigurationFps.Default)
                fps = _defaultFps;

            switch (fps)
            {
                case PlatformConfigurationFps.Default:
                    QualitySettings.vSyncCount = _vSyncCount;
                    Application.targetFrameRate = _targetFps;
                    break;
                case PlatformConfigurationFps.Normal:
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = 30;
                    break;
                case PlatformConfigurationFps.High:
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = 60;
                    break;
            }
        }

        private static PlatformConfiguration LoadConfiguration()
        {
            var config = Resources.Load<PlatformConfiguration>("Configuration/PPPlatformConfiguration");
            if (!config)
            {
                config = CreateInstance<PlatformConfiguration>();
                // HideAndDontSave keeps the runtime-created instance out of the hierarchy and
                // unsaved.
                config.hideFlags = HideFlags.HideAndDontSave;
            }

            config.Configure();

            return config;
        }
    }
}
