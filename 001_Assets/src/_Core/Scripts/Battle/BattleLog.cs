using LitJson;

namespace BravelandOnline
{
    /// <summary>
    /// Where a battle sends its log entries.
    /// </summary>
    public abstract class BattleLog
    {
        public abstract void Log(JObject item);
    }
}
