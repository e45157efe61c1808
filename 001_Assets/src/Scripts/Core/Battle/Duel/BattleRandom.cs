/*
 * An IRandom over a seeded System.Random. It writes every value it returns to the battle log as an
 * "rnd" entry tagged with logTag, unless log is null or notDecide is set.
 */
using LitJson;
using RalteNex;

namespace BravelandOnline
{
	public class BattleRandom : IRandom
	{
		private readonly System.Random _random;

		public BattleRandom(int seed)
		{
			_random = new System.Random(seed);
		}

		public string logTag { get; set; }

		public BattleLog log { get; set; }

		public bool notDecide { get; set; }

		public float value
		{
			get { return Log((float)_random.NextDouble()); }
		}

		public float Range(float min, float max)
		{
			return Log(min + (float)_random.NextDouble() * (max - min));
		}

		public int Range(int min, int max)
		{
			// An empty or reversed int range returns min instead of throwing. Otherwise max is
			// exclusive.
			return max <= min ? Log(min) : Log(_random.Next(min, max));
		}

		private int Log(int value)
		{
			Log((JValue)value);
			return value;
		}

		private float Log(float value)
		{
			Log((JValue)value);
			return value;
		}

		private void Log(JValue value)
		{
			if (log != null && !notDecide)
				log.Log(new JObject(3) { { "t", "rnd" }, { "g", logTag }, { "v", value } });
		}
	}
}
