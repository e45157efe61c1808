namespace BravelandOnline.Core
{
	/// <summary>A friend of the account as the game shows it: the friend's player (id 0 when not playing), rating and clan.</summary>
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
