/*
 * Lists chest results as rows cloned from a prototype, stacked downward and centred on the rows
 * parent. The title comes from the result type.
 */
using System;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class Shop2ChestResultPopup : Popup
	{
		public PPButtonBase okButton;
		public PPTextMesh titleLabel;
		public Transform rows;
		public GameObject rowPrototype;
		public float rowSpacing = 60f;

		[NonSerialized] public List<ChestResult> results;
		[NonSerialized] public ChestResultType type;

		protected override void OnConfigure()
		{
			okButton.Tap = CloseHandler;
			titleLabel.text = Localization.GetMessage("Shop2ChestResultPopup." + type);
			// Starts half the total span above centre; e.g. 3 rows at spacing 60 sit at y=60, then
			// 0, then -60.
			Vector3 position = new Vector3(0f, 0.5f * rowSpacing * (results.Count - 1), 0f);
			foreach (ChestResult result in results)
			{
				GameObject row = Instantiate(rowPrototype);
				row.transform.AttachTo(rows, position);
				row.SetActive(true);
				PPSprite icon = row.GetComponentInChildren<PPSprite>();
				icon.ChangeBundle(result.iconBundle);
				icon.Play(result.iconSprite);
				row.GetComponentInChildren<PPTextMesh>().text = result.GetText();
				position.y -= rowSpacing;
			}
		}
	}
}
