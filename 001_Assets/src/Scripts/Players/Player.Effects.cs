/*
 * Stores the player's owned items by name and level, saves and loads them, and gathers their
 * effects for the rest of the game.
 */
using System.Collections.Generic;
using LitJson;

namespace BravelandOnline.Core
{
	public partial class Player
	{
		private readonly List<PlayerItemData> _items = new List<PlayerItemData>();

		public List<PlayerItemData> items
		{
			get { return _items; }
		}

		public PlayerItemData GetItem(Item item)
		{
			// An item that tests false, such as null, gives null without a search.
			return item ? _items.Find(i => i.name == item.name) : null;
		}

		public void GetItemEffects(List<ItemEffect> effects)
		{
			foreach (var data in _items)
			{
				// Names with no item definition add no effects.
				var item = Item.Find(data.name);
				if (item)
				{
					item.GetEffects(data.level, effects);
				}
			}
		}

		partial void ResetEffects()
		{
			_items.Clear();
		}

		partial void WriteEffects(JObject data)
		{
			var array = new JArray(_items.Count);
			foreach (var item in _items)
			{
				array.Add(new JObject { { "name", item.name }, { "level", item.level } });
			}
			data.Add("items", array);
		}

		partial void ReadEffects(JValue json)
		{
			var array = json.Array("items");
			if (array == null)
			{
				return;
			}
			foreach (var item in array)
			{
				// Entries without a level load at level 1.
				_items.Add(new PlayerItemData { name = item.String("name"), level = item.Int("level", 1) });
			}
		}
	}
}
