// Replacement for the in-house LitJson JSON API (JValue/JObject/JArray and LitJSON's reader/writer), written from its callers.
namespace LitJson
{
    public enum JValueType
    {
        Null,
        Boolean,
        Int,
        Long,
        Double,
        String,
        Array,
        Object
    }
}
