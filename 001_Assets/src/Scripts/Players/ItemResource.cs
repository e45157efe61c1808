/*
 * An item resource id with its count, as Player stores it.
 */
namespace BravelandOnline.Core
{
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
