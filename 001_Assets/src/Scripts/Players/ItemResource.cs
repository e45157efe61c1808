namespace BravelandOnline.Core
{
	/// <summary>An amount of one item resource (an id of Tables.ItemResources).</summary>
	public struct ItemResource
	{
		public string id;
		public int count;

		public ItemResource(string id, int count)
		{
			this.id = id;
			this.count = count;
		}
	}
}
