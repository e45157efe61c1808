/*
 * Chest shop popup. Each button passes a chest-opening coroutine to Open, which lets only one
 * opening run at a time. Opening gathers results from two sources: lists yielded by the opening
 * coroutine, and ChestOperation exchange operations raised while it runs. If anything was
 * gathered, it saves and shows a result popup. Labels for timers, counts and costs are refreshed
 * every frame.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
	public class Shop2Popup : Popup
	{
		public PPButtonBase closeButton;
		public PPButtonBase freeButton;
		public PPButtonBase normalButton;
		public PPButtonBase premiumButton;
		public PPButtonBase premiumSmallButton;
		public PPButtonBase duelsButton;
		public PPTextMesh freeLabel;
		public PPTextMesh normalLabel;
		public PPTextMesh duelsLabel;
		public CostGroup normalCost;
		public CostGroup premiumCost;
		public CostGroup premiumSmallCost;

		/// <summary>
		/// True while an opening runs; taps on any chest button are ignored until it is cleared.
		/// </summary>
		private bool _opening;

		protected override void OnConfigure()
		{
			closeButton.Tap = CloseHandler;
			freeButton.Tap = b => Open(OpenFree());
			normalButton.Tap = b => Open(OpenNormal());
			// Both arguments are evaluated when the button is tapped, before OpenPremium checks
			// canPay.
			premiumButton.Tap = b => Open(OpenPremium(player.chestPremium.CheckCost(), player.chestPremium.Consume()));
			premiumSmallButton.Tap = b => Open(OpenPremium(player.chestPremiumSmall.CheckCost(), player.chestPremiumSmall.Consume()));
			duelsButton.Tap = b => Open(OpenDuels());
			premiumCost.Set(new GameCost(GameCurrency.Diamonds, player.chestPremium.cost));
			premiumSmallCost.Set(new GameCost(GameCurrency.Diamonds, player.chestPremiumSmall.cost));
			Refresh();
		}

		private void Update()
		{
			Refresh();
		}

		private void Refresh()
		{
			ChestFree free = player.chestFree;
			// While free chests are stored this shows count/max; otherwise it shows the time to
			// the next one.
			freeLabel.text = free.count > 0 ? free.count + "/" + ChestFree.MaxChests : Utilities.MakeTime(free.secondsToChest);
			ChestNormal normal = player.chestNormal;
			normalLabel.text = normal.isAvailable ? string.Empty : Utilities.MakeTime(normal.secondsToChest);
			normalCost.Set(normal.cost);
			ChestDuels duels = player.chestDuels;
			// Medal progress, followed by the time to the next chest only when none is available.
			duelsLabel.text = duels.medalsTotal + "/" + ChestDuels.MedalsToUnlock + (duels.count > 0 ? string.Empty : " " + Utilities.MakeTime(duels.secondsToChest));
		}

		private void Open(IEnumerator opening)
		{
			if (_opening)
			{
				return;
			}
			_opening = true;
			StartCoroutine(Opening(opening));
		}

		/// <summary>
		/// The listener is added before collecting and removed after, so only operations raised
		/// during this opening are gathered.
		/// </summary>
		private IEnumerator Opening(IEnumerator opening)
		{
			List<ChestResult> results = new List<ChestResult>();
			System.Action<ExchangeOperation> taken = op =>
			{
				ChestOperation chest = op as ChestOperation;
				if (chest != null && chest.results != null)
				{
					results.AddRange(chest.results);
				}
			};
			player.onExchangeOperation.AddListener(taken);
			yield return player.hostBehaviour.StartCoroutine(Collect(opening, results));
			player.onExchangeOperation.RemoveListener(taken);
			// Cleared before the empty check, so an opening refused with an alert or a shop
			// redirect frees the buttons again.
			_opening = false;
			if (results.Count == 0)
			{
				yield break;
			}
			player.Save(false);
			CommonUI.current.MakeChestResultPopup(results, ChestResultType.Chest);
		}

		/// <summary>
		/// Drains the opening enumerator by hand. A yielded List&lt;ChestResult&gt; is taken as
		/// results; any other value is yielded upward so the coroutine runner waits on it.
		/// </summary>
		private static IEnumerator Collect(IEnumerator opening, List<ChestResult> results)
		{
			while (opening.MoveNext())
			{
				List<ChestResult> done = opening.Current as List<ChestResult>;
				if (done != null)
				{
					results.AddRange(done);
				}
				else
				{
					yield return opening.Current;
				}
			}
		}

		private IEnumerator OpenFree()
		{
			ChestFree chest = player.chestFree;
			if (chest.count == 0)
			{
				AlertPopup.Create(string.Format(Localization.GetMessage("Shop2Popup.FreeNotReady"), Utilities.MakeTime(chest.secondsToChest)));
				yield break;
			}
			// After Consume finishes, chest.result is handed up as a list for Collect to gather.
			yield return player.hostBehaviour.StartCoroutine(chest.Consume());
			if (chest.result != null)
			{
				yield return chest.result;
			}
		}

		private IEnumerator OpenNormal()
		{
			ChestNormal chest = player.chestNormal;
			if (!chest.isAvailable)
			{
				AlertPopup.Create(string.Format(Localization.GetMessage("Shop2Popup.NormalNotReady"), Utilities.MakeTime(chest.secondsToChest)));
				yield break;
			}
			GameCost cost = chest.cost;
			if (!chest.CheckCost())
			{
				if (cost.currency == GameCurrency.Gold)
				{
					// Offers to buy the missing gold and retries this chest from the callback;
					// e.g. a cost of 500 with 320 gold asks for 180.
					CurrencyShopPopup.ShowNotEnoughGold(cost.value - player.gold, "ChestNormal", () => Open(OpenNormal()));
				}
				else
				{
					DiamondShopPopup.ShowNotEnough();
				}
				yield break;
			}
			yield return player.hostBehaviour.StartCoroutine(chest.Consume());
			if (chest.result != null)
			{
				yield return chest.result;
			}
		}

		private IEnumerator OpenPremium(bool canPay, IEnumerator consume)
		{
			if (!canPay)
			{
				DiamondShopPopup.ShowNotEnough();
				yield break;
			}
			yield return player.hostBehaviour.StartCoroutine(consume);
		}

		private IEnumerator OpenDuels()
		{
			ChestDuels chest = player.chestDuels;
			// Needs both a stored chest and at least MedalsToUnlock medals.
			if (chest.count == 0 || chest.medalsTotal < ChestDuels.MedalsToUnlock)
			{
				AlertPopup.Create(string.Format(Localization.GetMessage("Shop2Popup.DuelsNotReady"), ChestDuels.MedalsToUnlock));
				yield break;
			}
			// The duel chest is given the league for the player's cached rating.
			yield return player.hostBehaviour.StartCoroutine(chest.Consume(Tables.GetPlayerLeague(player.cache.rating), new ValueRef<bool>()));
		}
	}
}
