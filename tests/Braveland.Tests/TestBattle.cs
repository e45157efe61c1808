using System;
using System.Reflection;
using RalteNex;
using UnityEngine;

namespace Braveland.Tests
{
	/// <summary>Pieces shared by the battle tests.</summary>
	public static class TestBattle
	{
		/// <summary>
		/// currentStack is private, so it is read by reflection. If the field is renamed, GetField
		/// returns null and Current throws.
		/// </summary>
		static readonly FieldInfo CurrentStackField = typeof(BattleScene).GetField("currentStack", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>The stack whose turn it is.</summary>
		public static CreatureStack Current(BattleScene scene)
		{
			return (CreatureStack)CurrentStackField.GetValue(scene);
		}

		public static void TapTile(FieldTile tile)
		{
			TestScene.Tap(Camera.main.WorldToScreenPoint(tile.transform.position), 0);
		}

		/// <summary>Dice that always roll the same share of their range: at 0 every chance comes true and every roll is the lowest.</summary>
		public sealed class Dice : IRandom
		{
			readonly float _roll;

			public Dice(float roll) { _roll = roll; }

			public float value { get { return _roll; } }

			public float Range(float min, float max) { return min + (max - min) * _roll; }

			/// <summary>
			/// Math.Min keeps a roll of 1 below max. Range(0, 6) at 1 gives 6, kept to 5; at 0.5 it
			/// gives 3.
			/// </summary>
			public int Range(int min, int max) { return Math.Min(max - 1, min + (int)((max - min) * _roll)); }
		}
	}
}
