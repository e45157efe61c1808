namespace BravelandOnline
{
    /// <summary>When the map runs which of its script's coroutines: at a stage of its start, while the player's variable "trigger" is set.</summary>
    [System.Serializable]
    public class ScriptTrigger
    {
        public ScriptTriggerType type;
        public string trigger;
        public string script;
    }

    public enum ScriptTriggerType
    {
        Configure,
        Activate,
        Start,
    }
}
