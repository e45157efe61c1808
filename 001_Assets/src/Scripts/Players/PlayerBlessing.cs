/*
 * Tracks a countdown of blessing seconds that Add extends, Step runs down and ReadJson restores.
 * onChangeState fires only when hasBlessing flips between true and false, not on every change of
 * the remaining time.
 */
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	public class PlayerBlessing
	{
		public readonly Event onChangeState = new Event();

		public float secondsLeft { get; private set; }

		public bool hasBlessing
		{
			get { return secondsLeft > 0f; }
		}

		public void Add(float seconds)
		{
			bool had = hasBlessing;
			// Negative amounts count as zero, so Add never shortens a blessing.
			secondsLeft += Mathf.Max(0f, seconds);
			if (had != hasBlessing)
			{
				onChangeState.Fire();
			}
		}

		public void Step(float dt)
		{
			if (!hasBlessing)
			{
				return;
			}
			// Clamped at zero. For example, 2 seconds left and dt 5 gives 0, which ends the
			// blessing and fires the event.
			secondsLeft = Mathf.Max(0f, secondsLeft - dt);
			if (!hasBlessing)
			{
				onChangeState.Fire();
			}
		}

		public JObject WriteJson()
		{
			return new JObject { { "seconds", secondsLeft } };
		}

		public void ReadJson(JValue json)
		{
			bool had = hasBlessing;
			secondsLeft = json == null ? 0f : Mathf.Max(0f, json.Float("seconds"));
			if (had != hasBlessing)
			{
				onChangeState.Fire();
			}
		}
	}
}
