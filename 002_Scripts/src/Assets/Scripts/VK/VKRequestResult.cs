/*
 * Holds the outcome of a request: an error code and message, or the response value.
 */
using LitJson;

namespace RalteNex.VK {

    public class VKRequestResult
    {
        public VKErrorCode ErrorCode;
        public string Error;
        public JValue Response;
    }
}
