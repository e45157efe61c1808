namespace RalteNex.VK {
    public struct VKToken
    {
        public string UserId;
        public string AccessToken;
        public bool SameUser(ref VKToken token) { return UserId == token.UserId && AccessToken == token.AccessToken; }
    }
}
