/*
 * Plain record of a friend entry: name, ids, rating, clan and a self flag.
 */
namespace BravelandOnline.Core
{
    public class MyFriends
    {
        public string name;
        public int id;
        public int rating;
        public int clanId;
        public string clanName;
        public bool isSelf;
    }
}
