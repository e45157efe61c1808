/*
 * A user id and access token pair; Empty is the default, with both fields null.
 */
namespace RalteNex.VK {
    public struct VKToken
    {
        public static readonly VKToken Empty;
        public string UserId;
        public string AccessToken;
        /// <summary>
        /// Compares both strings by value, so two Empty tokens count as the same user.
        /// </summary>
        public bool SameUser(ref VKToken token) { return UserId == token.UserId && AccessToken == token.AccessToken; }
    }
}
