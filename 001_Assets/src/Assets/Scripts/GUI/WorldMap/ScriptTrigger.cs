namespace BravelandOnline
{
    /// <summary>Which coroutine of the map's script runs at a stage of the map's start while the variable "trigger" is set.</summary>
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
