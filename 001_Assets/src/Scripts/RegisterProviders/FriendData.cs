namespace BravelandOnline.Core
{
	/// <summary>A friend of the account who may be invited to the game: network id, name, sex and avatar URLs.</summary>
	public struct FriendData
	{
		public string id;
		public string invName;
		public bool isFemale;
		public string avaUrlNormal;
		public string avaUrlLarge;
	}
}
