/*
 * Accessory info popup that shows every effect at a level no lower than startLevelShow, and turns
 * the optional particle on or off from showParticle.
 */
using System;
using UnityEngine;

namespace BravelandOnline
{
	public class ItemAccessoryInfoPopup : ItemInfoPopup
	{
		public GameObject particle;

		[NonSerialized] public int startLevelShow;
		[NonSerialized] public bool showParticle;

		protected override void OnConfigure()
		{
			onlyBaseEffect = false;
			itemLevel = Mathf.Max(itemLevel, startLevelShow);
			base.OnConfigure();
			if (particle)
				particle.SetActive(showParticle);
		}
	}
}
