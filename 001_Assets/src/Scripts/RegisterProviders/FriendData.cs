/*
 * Plain record of a friend's id, invite name, gender flag and two avatar URLs.
 */
namespace BravelandOnline.Core
{
    public struct FriendData
    {
        public string id;
        public string invName;
        public bool isFemale;
        public string avaUrlNormal;
        public string avaUrlLarge;
    }
}
