/*
 * Serializable record that pairs a trigger type and trigger name with a script name.
 */
namespace BravelandOnline
{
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
