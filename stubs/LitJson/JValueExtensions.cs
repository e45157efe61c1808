// Replacement for the in-house LitJson JSON API (JValue/JObject/JArray and LitJSON's reader/writer), written from its callers.
namespace LitJson
{
    // Null-safe forms: the receiver itself may be null.
    public static class JValueExtensions
    {
        public static int Int(this JValue value, string key, int def = 0)
        {
            return value == null ? def : value.Int(key, def);
        }

        public static bool IsNull(this JValue value, string key)
        {
            return value == null || value.Value(key) == null;
        }
    }
}
