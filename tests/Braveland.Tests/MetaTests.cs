/*
 * Drives the metagame popups of a signed-in player by tapping scene objects found by name path. A
 * local test server holds the saved game, parcels, purchases and clans, and each test checks what
 * the popups show and what changes in the player and on the server. All but the last two tests
 * first call City to register user 1 and continue into the city; each later step goes through Tap,
 * which fails unless the object is active and then runs frames so the next popup can open. The
 * last two tests start the engine without a server and step the chest and task timers directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex.GooglePlay.Billing;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>The metagame popups, opened from the city and the map of a signed-in player, against the game server stand-in.</summary>
	public class MetaTests
	{
		/// <summary>
		/// Default save: 3000 gold and 100 diamonds, the starting sums behind the later checks (the
		/// normal chest leaves 2000 gold, a 15-diamond task change leaves 85, a 550-diamond
		/// delivery makes 650).
		/// </summary>
		const string Data = "{\"version\":1,\"faction\":\"Knights\",\"level\":10,\"gold\":3000,\"diamonds\":100}";

		/// <summary>Continues a saved game of the server's player (user 1), which the server has too, into the city.</summary>
		static GameServerPlayer City(TestServer server, string data = Data)
		{
			// The server keeps its own parsed copy of the same JSON, so both sides start from one
			// save.
			var player = server.AddPlayer(p => p.Data = (JsonObject)JsonNode.Parse(data));
			TestEngine.ContinueInTheCity(server, player, data);
			return player;
		}

		/// <summary>The active object at a path of names ("Popup(Clone)/button").</summary>
		static GameObject At(string path)
		{
			// The first name is searched in the whole scene; each later name must be a direct
			// child of the previous object.
			var parts = path.Split('/');
			var go = TestEngine.Find(parts[0]);
			for (int i = 1; go != null && i < parts.Length; i++)
				go = go.transform.Find(parts[i])?.gameObject;
			// An inactive object counts as absent, so NotNull and Null checks on At test what the
			// player can actually see, not just what exists.
			return go != null && go.activeInHierarchy ? go : null;
		}

		/// <summary>Taps the object at the path, then lets the popups that follow settle.</summary>
		static void Tap(string path, int frames = 20)
		{
			var go = At(path);
			// The path is the failure message, so a failed step names the object it could not
			// find.
			Assert.True(go != null, path);
			TestEngine.Tap(go, frames);
		}

		/// <summary>
		/// Throws if the object is absent or has no TextMesh, which also fails the test.
		/// </summary>
		static string Text(string path)
		{
			return At(path).GetComponent<TextMesh>().text;
		}

		static string Message(string key)
		{
			return RalteNex.Localization.GetMessage(key);
		}

		/// <summary>
		/// Taps the yes or no button of the open prompt; the prompt must already be showing.
		/// </summary>
		static void Answer(bool yes)
		{
			Tap("PromptPopup(Clone)/" + (yes ? "yesButton" : "noButton"));
		}

		[Fact]
		public void SettingsOpenTheirPartsSendSupportMailSwitchLanguageAndQuit()
		{
			using (var server = new TestServer())
			{
				City(server);
				TestEngine.Tap("settingsButton");
				EngineLoop.Frames(15);
				Tap("SettingsPopup(Clone)/volumeButton");
				var music = PPSoundManager.current.musicVolumePersistent;
				Tap("SettingsVolumePopup(Clone)/music/left");
				Assert.True(PPSoundManager.current.musicVolumePersistent < music);
				// Closing settings while the volume popup is open leaves settings in place, as the
				// next line asserts.
				Tap("SettingsPopup(Clone)/closeButton");
				Assert.NotNull(At("SettingsPopup(Clone)"));
				Tap("SettingsVolumePopup(Clone)/closeButton");
				Tap("SettingsPopup(Clone)/creditsButton");
				Assert.Equal(Message("CreditsPopup.Text"), Text("CreditsPopup(Clone)/text"));
				Tap("CreditsPopup(Clone)/closeButton");
				Tap("SettingsPopup(Clone)/supportButton");
				// The support button opens exactly one mail link whose URL-encoded body carries
				// the player's user id 1.
				Assert.StartsWith("mailto:support@game-support.example?subject=Support%20Request&body=", AndroidPlugins.OpenedUrls.Single());
				Assert.Contains("User%20ID%3A%201%0A", AndroidPlugins.OpenedUrls.Single());

				Tap("SettingsPopup(Clone)/exitButton");
				// Confirming the exit prompt saves first; the wait allows up to 100 frames for the
				// quit request.
				Answer(true);
				Assert.True(TestEngine.RunUntil(() => EngineLoop.QuitRequested, 100), "saved and quit");

				// Choosing a language reloads to the lobby, whose new-game label then shows the
				// Russian text.
				Tap("SettingsPopup(Clone)/languages/ru");
				TestEngine.RunTo("lobby");
				Assert.Equal("Новая игра", TestEngine.Text("label", "newGameButton"));
				// The locale is a static setting, so it goes back to English for the later message
				// lookups.
				RalteNex.Localization.currentLocale = SystemLanguage.English;
			}
		}

		[Fact]
		public void TasksChangeFreeThenForDiamondsClaimARewardAndBuyANewOne()
		{
			using (var server = new TestServer())
			{
				City(server);
				TestEngine.Tap("mapButton");
				TestEngine.RunTo("adventure");
				TestEngine.Tap("taskButton");
				EngineLoop.Frames(15);
				var tasks = Player.current.tasks;
				var first = tasks.GetProgress(0);
				// The first change of a task is free: the prompt only asks for confirmation, and
				// the slot gets a new progress object.
				Tap("TaskPopup(Clone)/c0/slot(Clone)/apply");
				Answer(true);
				Assert.NotSame(first, tasks.GetProgress(0));
				// The free change is spent, so the next change on the same slot costs diamonds.
				Assert.False(tasks.isAvailableUpdate);

				Tap("TaskPopup(Clone)/c0/slot(Clone)/apply");
				// The paid change asks for 15 diamonds, so confirming it takes the balance from
				// 100 to 85.
				Assert.Equal(string.Format(Message("TaskPopup.ChangeTaskDiamond"), 15, Message("Common.DiamondGenitivePlural")), Text("PromptPopup(Clone)/message"));
				Answer(true);
				Assert.Equal(85, Player.current.diamonds);

				var done = tasks.GetProgress(1);
				// Reporting the task's own kind with its full target completes it so the slot can
				// be claimed.
				tasks.Report(done.kind, done.target);
				int gold = Player.current.gold, diamonds = Player.current.diamonds;
				Tap("TaskPopup(Clone)/c1/slot(Clone)/apply", 40);
				Assert.Equal(string.Format(Message("TaskPopup.Received"), done.DescriptionReward()), Text("AlertPopup(Clone)/message"));
				// The reward can be paid in gold or diamonds, so the sum of both gains must equal
				// it.
				Assert.Equal(done.reward, Player.current.gold - gold + Player.current.diamonds - diamonds);
				// The claimed slot stays empty until its timer runs out or it is bought.
				Assert.Null(tasks.GetProgress(1));
				Tap("AlertPopup(Clone)/okButton");
				EngineLoop.Frames(30);
				Assert.Equal(string.Format(Message("TaskPopup.TimerNewTask"), Utilities.MakeTime(Mathf.FloorToInt(tasks.GetSecondsToTask(1)))), Text("TaskPopup(Clone)/c1/time"));

				// Buying the empty slot costs the remaining minutes divided by the time factor,
				// rounded up; the slot timer was just restarted, so the full NewTaskSeconds are
				// used.
				int cost = Mathf.CeilToInt(PlayerTasks.NewTaskSeconds / 60f / Player.current.cache.vars.taskDiamondCostTimeFactor);
				Assert.Equal(cost.ToString(), Text("TaskPopup(Clone)/c1/slot(Clone)/payTask/value"));
				diamonds = Player.current.diamonds;
				Tap("TaskPopup(Clone)/c1/slot(Clone)/apply");
				Answer(true);
				Assert.NotNull(tasks.GetProgress(1));
				Assert.Equal(diamonds - cost, Player.current.diamonds);

				// The cooldown popup is spawned directly from the task popup's prototype, and its
				// timer text must change within 60 frames.
				var cooldown = (CooldownTaskUpdatePopup)Popup.Spawn(UnityEngine.Object.FindObjectOfType<TaskPopup>().popupPrototype);
				EngineLoop.Frames(20);
				var shown = Text("CooldownTaskUpdatePopup(Clone)/timer/time");
				EngineLoop.Frames(60);
				Assert.NotEqual(shown, Text("CooldownTaskUpdatePopup(Clone)/timer/time"));
			}
		}

		[Fact]
		public void RewardPopupsShowTheParcelsAndAnItemCopyConvertsWhenConfirmedTwice()
		{
			using (var server = new TestServer())
			{
				// The save already owns WarHorn at level 1, so parcel 5 repeats that item and
				// triggers the conversion popup.
				var data = "{\"version\":1,\"faction\":\"Knights\",\"level\":10,\"items\":[{\"name\":\"WarHorn\",\"level\":1}]}";
				var record = new GameServerStore.MetaRecord();
				record.Parcels.Add(new JsonObject { ["id"] = 1, ["type"] = "diamonds", ["value"] = 30 });
				record.Parcels.Add(new JsonObject { ["id"] = 2, ["type"] = "creature", ["name"] = "Knight", ["value"] = 2 });
				record.Parcels.Add(new JsonObject { ["id"] = 3, ["type"] = "item", ["name"] = "SkullOfDread", ["level"] = 2 });
				record.Parcels.Add(new JsonObject { ["id"] = 4, ["type"] = "blessing", ["value"] = 3600 });
				record.Parcels.Add(new JsonObject { ["id"] = 5, ["type"] = "item", ["name"] = "WarHorn", ["level"] = 1 });
				// Parcels are keyed by user id 1, the player City registers, and they are shown
				// one popup each in list order.
				server.Store.MetaRecords[1] = record;
				var player = City(server, data);
				// The diamond parcel is credited when its popup appears, before OK is tapped; the
				// save has no diamonds, so the start amount applies.
				Assert.EndsWith(" 30", Text("RewardPopup(Clone)/text"));
				Assert.Equal(Player.StartDiamonds + 30, Player.current.diamonds);
				Tap("RewardPopup(Clone)/okButton");
				// The creature parcel shows its count of 2 as "x2", and its hint opens the unit's
				// full info.
				Assert.Equal("x2", Text("RewardPopup(Clone)/imageText/text"));
				Tap("RewardPopup(Clone)/hint");
				Assert.NotNull(At("UnitInfoFullPopup(Clone)"));
				Tap("UnitInfoFullPopup(Clone)/okButton");
				Tap("RewardPopup(Clone)/okButton");
				// The item parcel gives SkullOfDread at the parcel's level 2.
				Assert.Equal(2, Player.current.GetItem(Item.Find("SkullOfDread")).level);
				Tap("RewardPopup(Clone)/okButton");
				// The blessing parcel shows a clip and switches the blessing on.
				Assert.NotNull(At("RewardPopup(Clone)/clip"));
				Assert.True(Player.current.blessing.hasBlessing);
				Tap("RewardPopup(Clone)/okButton");

				Tap("RewardItemConversionPopup(Clone)/hint");
				// The item info of the copy is shown without red text.
				Assert.DoesNotContain("color=red", Text("ItemInfoPopup(Clone)/titleLabel") + Text("ItemInfoPopup(Clone)/descriptionLabel"));
				Tap("ItemInfoPopup(Clone)/okButton");
				Tap("RewardItemConversionPopup(Clone)/button");
				// The conversion needs two confirmations before the copy turns into 3 iron and 5
				// wood.
				Answer(true);
				Answer(true);
				Assert.Equal(3, Player.current.itemResources.Find(r => r.id == "iron").count);
				Assert.Equal(5, Player.current.itemResources.Find(r => r.id == "wood").count);
				// The server's copy of the save is read under the store's Sync lock, and the wait
				// lasts until the conversion reaches it.
				Assert.True(TestEngine.RunUntil(() => { lock (server.Store.Sync) return (int?)player.Data["itemResources"]?["iron"] == 3; }, 300), "the conversion is saved");
				// Consumed parcels are removed from the server record only after the client
				// reports them, so this also waits.
				Assert.True(TestEngine.RunUntil(() => { lock (server.Store.Sync) return record.Parcels.Count == 0; }, 300), "the consumed parcels leave the server");
			}
		}

		[Fact]
		public void UnitInfoShowsAnEncounteredEnemyAndStatsColouredByTheStacksEffects()
		{
			using (var server = new TestServer())
			{
				// A Knights save at level 3 with two Knights; the Skeleton enemy has not been seen
				// before, so meeting it opens its unit info.
				City(server, "{\"version\":1,\"faction\":\"Knights\",\"level\":3," + TestEngine.Army(("Knight", 2)) + "}");
				BattleConfiguration.StartBattle(new ArenaBattle("Skeleton"));
				Assert.True(TestEngine.RunUntil(() => At("UnitInfoFullPopup(Clone)") != null, 3000), "the encountered enemy is shown");
				EngineLoop.Frames(15);
				Assert.Equal(CreatureMetadata.Find("Skeleton").title, Text("UnitInfoFullPopup(Clone)/title"));
				// Only 2 frames are run, so the speed tooltip is checked before it can close.
				Tap("UnitInfoFullPopup(Clone)/speedButton", 2);
				Assert.Equal(Message("UnitInfoFullPopup.Speed"), Text("UnitInfoTooltip(Clone)/Text"));
				Tap("UnitInfoFullPopup(Clone)/okButton");

				// A speed effect with bonus 2 is added to the player's first stack; the info popup
				// then shows the base speed plus 2 in green.
				var stack = BattleScene.current.userPlayer.totalArmy[0];
				var speed = stack.gameObject.AddComponent<SpeedEffect>();
				speed.bonus = 2;
				BattleScene.current.AddEffect(speed, BattleScene.current.userPlayer, stack, 1, null);
				var popup = BattleScene.current.ShowUnitInfoFull(stack.creature.metadata);
				EngineLoop.Frames(20);
				var label = At("UnitInfoFullPopup(Clone)/speedButton/speed").GetComponent<PPTextMesh>();
				Assert.Equal((stack.creature.attributes.speed + 2).ToString(), label.text);
				Assert.Equal(new Color(0.3f, 1f, 0.3f, 1f), label.color);
			}
		}

		/// <summary>
		/// A one-stack arena battle against three of the named creature.
		/// </summary>
		class ArenaBattle : BattleConfiguration
		{
			readonly string _enemy;

			public ArenaBattle(string enemy)
			{
				_enemy = enemy;
				scene = "arena";
			}

			public override string category { get { return "arena"; } }

			/// <summary>
			/// The slot is filled for any index, but only index 0 returns true, so only one enemy
			/// stack is placed.
			/// </summary>
			public override bool GetEnemySlot(int index, out BattleSlotConfiguration slot)
			{
				slot = new BattleSlotConfiguration { creature = CreatureMetadata.Find(_enemy), count = 3 };
				return index == 0;
			}
		}

		[Fact]
		public void UpgradeSpellPopupShowsTheCostsAndWhatTheNextLevelChanges()
		{
			using (var server = new TestServer())
			{
				City(server);
				var popup = (UpgradeSpellPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/UpgradeSpellPopup"));
				popup.title = "Fire arrow";
				popup.description = "Deals 10 damage for 3 turns";
				popup.descriptionNextLevel = "Deals 15 damage for 2 turns";
				popup.cost = 500;
				popup.costRunes = 2;
				bool? upgraded = null;
				popup.onResult = p => upgraded = p.result;
				EngineLoop.Frames(20);
				Assert.Equal("500", Text("UpgradeSpellPopup(Clone)/cost/value"));
				Assert.Equal("2", Text("UpgradeSpellPopup(Clone)/runes/value"));
				// The popup compares the two descriptions number by number: 10 to 15 shows a green
				// "+5" after 10, and 3 to 2 shows a red "-1" after 3.
				Assert.Contains("10<color=#1b8200>+5</color>", Text("UpgradeSpellPopup(Clone)/description"));
				Assert.Contains("3<color=#bf1e13>-1</color>", Text("UpgradeSpellPopup(Clone)/description"));
				Tap("UpgradeSpellPopup(Clone)/okButton");
				// The onResult callback set on the popup receives the OK result.
				Assert.True(upgraded);
			}
		}

		[Fact]
		public void ChestsOpenForTheirPricesAndTellWhyNot()
		{
			using (var server = new TestServer())
			{
				var saved = City(server);
				var player = Player.current;
				TestEngine.Tap("chestsButton");
				EngineLoop.Frames(15);
				Tap("Shop2Popup(Clone)/normal", 40);
				// The normal chest costs 1000 gold, so 3000 becomes 2000.
				Assert.Equal(2000, player.gold);
				Assert.NotEmpty(At("Shop2ChestResultPopup(Clone)/rows").GetComponentsInChildren<TextMesh>());
				Tap("Shop2ChestResultPopup(Clone)/okButton");
				Tap("Shop2Popup(Clone)/normal");
				// A second normal chest is not ready, and the alert shows its 30-minute wait; the
				// trailing full stop is trimmed because the message may go on.
				Assert.StartsWith(string.Format(Message("Shop2Popup.NormalNotReady"), "30m").TrimEnd('.'), Text("AlertPopup(Clone)/message"));
				Tap("AlertPopup(Clone)/okButton");

				Tap("Shop2Popup(Clone)/free", 40);
				// Opening the free chest uses up its only charge, so the next tap only explains
				// when the next one will be ready.
				Assert.Equal(0, player.chestFree.count);
				Tap("Shop2ChestResultPopup(Clone)/okButton");
				Tap("Shop2Popup(Clone)/free");
				Assert.StartsWith(Message("Shop2Popup.FreeNotReady").Substring(0, 10), Text("AlertPopup(Clone)/message"));
				Tap("AlertPopup(Clone)/okButton");

				int diamonds = player.diamonds;
				Tap("Shop2Popup(Clone)/premiumSmall", 60);
				// The small premium chest costs 70 diamonds and lists five rewards; one child of
				// the rows is not a reward row.
				Assert.Equal(diamonds - 70, player.diamonds);
				Assert.Equal(5, At("Shop2ChestResultPopup(Clone)/rows").transform.childCount - 1);
				// Each diamond exchange stays in the save's exchange operations until the server
				// confirms it, so the list must empty.
				Assert.True(TestEngine.RunUntil(() => player.WriteJson().Array("exchangeOperations").Count == 0, 300), "the save confirms the exchange");
				Tap("Shop2ChestResultPopup(Clone)/okButton");

				Tap("Shop2Popup(Clone)/premium");
				// The full premium chest costs more than the balance, so a buy-diamonds prompt
				// appears; answering no keeps the shop open.
				Assert.Equal(Message("DiamondShopPopup.NotEnoughDiamonds2"), Text("PromptPopup(Clone)/message"));
				Answer(false);
				Tap("Shop2Popup(Clone)/duels");
				// Duel chests stay locked until MedalsToUnlock medals are earned, and the alert
				// names that number.
				Assert.Equal(string.Format(Message("Shop2Popup.DuelsNotReady"), ChestDuels.MedalsToUnlock), Text("AlertPopup(Clone)/message"));
			}
		}

		[Fact]
		public void ShopsShowTheShowcaseSellGoldAndAPurchaseEndsUnpaidUnlessTheStoreDelivers()
		{
			using (var server = new TestServer())
			{
				City(server);
				var player = Player.current;
				TestEngine.Tap("diamondShopButton");
				EngineLoop.Frames(60);
				// The shop shows four offers; buying one fails here with the not-available alert
				// because the store reports no product.
				Assert.Equal(4, At("DiamondShopPopup(Clone)/slots").transform.childCount);
				Tap("DiamondShopPopup(Clone)/slots/slot(Clone)/buy", 60);
				Assert.Equal(Message("IapPurchase.NotAvailable"), Text("AlertPopup(Clone)/message"));
				Tap("AlertPopup(Clone)/okButton");
				Tap("DiamondShopPopup(Clone)/closeButton");

				var iap = GlobalSingleton<IapManager>.current;
				var showcase = iap.GetShowcase();
				Assert.True(TestEngine.RunUntil(() => showcase.IsLoaded, 30));
				// The purchase is started first and then paid from both sides: the server records
				// delivery of order-1, and the billing manager is handed the completed store
				// purchase.
				var purchase = iap.Purchase(showcase, "diamonds_500", 0);
				lock (server.Store.Sync)
					server.Store.DeliverPurchase(1, "diamonds_500", "order-1");
				var paid = new GooglePlayBillingPurchase { ProductId = "diamonds_500", OrderId = "order-1", PurchaseToken = "token-1" };
				player.hostBehaviour.StartCoroutine(GlobalSingleton<GooglePlayBillingManager>.current.PurchaseCompleted(paid));
				Assert.True(TestEngine.RunUntil(() => purchase.IsCompleted, 300));
				Assert.Equal(IapPurchaseResult.Completed, purchase.Result);
				// The diamonds_500 product delivers 550 diamonds on top of the 100 in the save.
				Assert.Equal(100 + 550, player.diamonds);
				// The completed purchase must be both applied and consumed.
				Assert.True(paid.IsApplied && paid.IsConsumed);

				// Sets gold to exactly 100, short of the 1000-gold normal chest.
				player.AddGold(100 - player.gold);
				TestEngine.Tap("chestsButton");
				EngineLoop.Frames(15);
				Tap("Shop2Popup(Clone)/normal");
				Tap("GoldBuyDirectlyPopup(Clone)/yesButton", 60);
				// The direct gold purchase costs 18 diamonds for the missing gold, and the chest
				// then takes all the gold, leaving 0.
				Assert.Equal(650 - 18, player.diamonds);
				Assert.Equal(0, player.gold);
				Assert.NotNull(At("Shop2ChestResultPopup(Clone)"));
			}
		}

		[Fact]
		public void CreatureOfferPlaysItsDemo()
		{
			using (var server = new TestServer())
			{
				City(server);
				// The offer popup plays the first of all the server's offers; the assertion
				// message names that offer's creature.
				var offers = GameServerStore.Offers.Select(o => o.Id).ToList();
				var popup = (CreatureOfferAnimationPopup)Popup.Spawn(Resources.Load<Popup>(CreatureOfferAnimationPopup.ViewPath));
				popup.StartAt(offers, 0);
				Assert.True(TestEngine.RunUntil(() => popup.creature != null, 100), GameServerStore.Offers[0].Creature);
				var enemies = popup.displayContainer.GetComponentsInChildren<CreatureMetadata>().Where(m => m.className == "Peasant").ToList();
				var shown = new bool[enemies.Count];
				var gone = new bool[enemies.Count];
				// Each Peasant dummy must reach full opacity at least once, and at least one must
				// fade to zero after that, within 600 frames.
				for (int frame = 0; frame < 600; frame++)
				{
					EngineLoop.Frame();
					for (int e = 0; e < enemies.Count; e++)
					{
						float opacity = enemies[e].creature.opacityController.opacityController.opacity;
						shown[e] |= opacity >= 1f;
						// Only a fade after being shown counts, so a dummy that starts transparent
						// is not taken as beaten.
						gone[e] |= shown[e] && opacity <= 0f;
					}
				}
				Assert.True(shown.All(x => x), "the offer shows its dummies");
				Assert.True(gone.Any(x => x), "the offer's creature beats a dummy");
				Assert.Empty(EngineLoop.Errors);
			}
		}

		[Fact]
		public void ClanMembersArePromotedDemotedAndKickedAsTheRoleAllowsAndAskForResources()
		{
			using (var server = new TestServer())
			{
				City(server);
				// A second player, user 2 named Other, to join the clan.
				server.AddPlayer(p => p.Name = "Other");
				TestEngine.Tap("clansButton");
				EngineLoop.Frames(30);
				Assert.Equal(Message("ClansPopupClan.NoClan"), Text("ClansPopupClan(Clone)/title"));
				Tap("ClansPopupClan(Clone)/createButton", 30);
				// Creating a clan with an empty name only asks for a name.
				Assert.Equal(Message("RegisterEmailPopup.EnterName"), Text("AlertPopup(Clone)/message"));
				Tap("AlertPopup(Clone)/okButton");
				Tap("ClansPopupClan(Clone)/nameInput");
				// The newline ends the typed name.
				Input.FeedString("Lions\n");
				EngineLoop.Frames(2);
				Tap("ClansPopupClan(Clone)/createButton", 30);
				Assert.Equal("Lions", Text("ClansPopupClan(Clone)/title"));
				var clan = server.Store.Clans.Single();
				// User 2 is put in the clan as a member through the server's store; the popup is
				// reopened so it loads the new list.
				lock (server.Store.Sync)
					clan.Roles[2] = (int)ClanRole.Member;
				Tap("ClansPopupClan(Clone)/closeButton");
				TestEngine.Tap("clansButton");
				EngineLoop.Frames(30);

				Tap("ClansPopupClan(Clone)/rows/Other", 20);
				Tap("ClansPopupSetting(Clone)/promoteButton");
				Answer(true);
				EngineLoop.Frames(20);
				// Promotion moves Other from member to officer on the server, and the rows show
				// the officer title.
				Assert.Equal((int)ClanRole.Officer, clan.Roles[2]);
				Tap("AlertPopup(Clone)/okButton");
				var rows = At("ClansPopupClan(Clone)/rows").GetComponentsInChildren<TextMesh>().Select(t => t.text).ToList();
				Assert.Contains(Message("Common.Officer"), rows);

				Tap("ClansPopupClan(Clone)/rows/Other", 20);
				Tap("ClansPopupSetting(Clone)/kickButton");
				Answer(true);
				EngineLoop.Frames(20);
				// Kicking removes user 2's entry from the clan's roles.
				Assert.False(clan.Roles.ContainsKey(2));
				Tap("AlertPopup(Clone)/okButton");

				lock (server.Store.Sync)
				{
					// With Other as leader and user 1 as a member, the demote button is disabled,
					// and tapping it opens no prompt.
					clan.Roles[2] = (int)ClanRole.Leader;
					clan.Roles[1] = (int)ClanRole.Member;
				}
				Tap("ClansPopupClan(Clone)/closeButton");
				TestEngine.Tap("clansButton");
				EngineLoop.Frames(30);
				Tap("ClansPopupClan(Clone)/rows/Other", 20);
				Assert.False(At("ClansPopupSetting(Clone)/demoteButton").GetComponent<PPButtonBase>().IsEnabled);
				Tap("ClansPopupSetting(Clone)/demoteButton");
				Assert.Null(At("PromptPopup(Clone)"));
				Tap("ClansPopupSetting(Clone)/closeButton");

				Tap("ClansPopupClan(Clone)/askButton", 40);
				var items = At("ClansAskResourcesPopup(Clone)/content").GetComponentsInChildren<ClansAskResourcesItem>();
				// The first resource asks fail for low rating, while the last one sends a request
				// that arrives as the clan's only message, of type resourceRequest.
				TestEngine.Tap(items.First().gameObject, 40);
				Assert.Equal(Message("ClansAskResourcesItem.LowRating"), Text("AlertPopup(Clone)/message"));
				Tap("AlertPopup(Clone)/okButton");
				TestEngine.Tap(items.Last().gameObject, 40);
				Assert.StartsWith(Message("ClansAskResourcesItem.YouAsk"), Text("AlertPopup(Clone)/message"));
				Assert.Equal("resourceRequest", (string)clan.Messages.Single()["type"]);
			}
		}

		[Fact]
		public void ChestPricesGrowPastTheGoldLimitTimersRefillAndDuelsNeedMedals()
		{
			TestEngine.Start();
			var player = Player.current;
			var normal = player.chestNormal;
			// A fresh normal chest costs 1000 gold.
			Assert.Equal(new GameCost(GameCurrency.Gold, 1000), normal.cost);
			// After 21 openings the price switches to diamonds, and the wait grows by a minute for
			// each opening.
			normal.ReadJson(new LitJson.JObject { { "available", false }, { "opened", 21 }, { "time", 0 } });
			Assert.Equal(new GameCost(GameCurrency.Diamonds, player.cache.vars.chestNormalCostDiamonds), normal.cost);
			// Wait 1800 + 21 × 60 = 3060 seconds: at 3059 the chest is still closed, and one more
			// second opens it.
			normal.Step(1800 + 21 * 60 - 1);
			Assert.False(normal.isAvailable);
			normal.Step(1);
			Assert.True(normal.isAvailable);

			var free = player.chestFree;
			free.ReadJson(new LitJson.JObject { { "count", 0 }, { "time", 0 } });
			// One second short of the cooldown gives no free chest yet; three more cooldowns stop
			// at MaxChests.
			free.Step(ChestFree.Cooldown - 1);
			Assert.Equal(0, free.count);
			free.Step(3 * ChestFree.Cooldown);
			Assert.Equal(ChestFree.MaxChests, free.count);

			var duels = player.chestDuels;
			// Two reports of 6 medals reach MedalsToUnlock, which unlocks duels.
			duels.ReportMedals(6);
			duels.ReportMedals(6);
			Assert.Equal(ChestDuels.MedalsToUnlock, duels.medalsTotal);
			Assert.True(duels.ConsumeDuel());
			// After a duel is used, the next one costs the duel timer's unlock price for 5.
			Assert.Equal(Tables.GetTimerUnlockCostDuel(5), duels.diamondsToDuel);
			// Leaves 2 diamonds, too few to prepare a duel; adding 10 makes 12, and preparing then
			// takes the unlock price.
			player.SpendDiamonds(player.diamonds - 2, "Test");
			Assert.False(duels.PrepareDuel());
			player.AddDiamonds(10, "Test");
			Assert.True(duels.PrepareDuel());
			Assert.Equal(12 - Tables.GetTimerUnlockCostDuel(5), player.diamonds);
		}

		[Fact]
		public void TasksCountUpChangeFreeOnceAnHourAndComeBackAfterTheirTime()
		{
			TestEngine.Start();
			var player = Player.current;
			var tasks = player.tasks;
			// Slot 0 holds an unfinished task, so it cannot be claimed yet.
			Assert.False(tasks.GetTask(0));
			// The first change is free and starts the change timer at ChangeSeconds.
			Assert.True(tasks.ChangeTask(1));
			Assert.Equal(PlayerTasks.ChangeSeconds, tasks.secondsToChange);
			var task = tasks.GetProgress(0);
			// Reporting past the target caps the value at the target; the free change is spent, so
			// changing slot 0 now fails.
			tasks.Report(task.kind, task.target + 5);
			Assert.True(task.isCompleted);
			Assert.Equal(task.target, task.value);
			Assert.False(tasks.ChangeTask(0));
			Player freed = null;
			tasks.onAvailableUpdateTask.AddListener(p => freed = p);
			// When the change timer runs out, the player is passed to the update listeners.
			tasks.Step(PlayerTasks.ChangeSeconds);
			Assert.Same(player, freed);

			// A deleted task comes back only after the full NewTaskSeconds: one second short the
			// slot is still empty.
			tasks.DeleteTask(0);
			Assert.Equal(PlayerTasks.NewTaskSeconds, tasks.GetSecondsToTask(0));
			tasks.Step(PlayerTasks.NewTaskSeconds - 1);
			Assert.Null(tasks.GetProgress(0));
			tasks.Step(1);
			Assert.NotNull(tasks.GetProgress(0));
		}
	}
}
