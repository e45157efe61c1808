/*
 * Popup for the player's clan. On open it requests the player's clan: if the reply holds one, its
 * members are listed with coloured role labels, otherwise a list of clans to join is shown next to
 * a name field for creating one. Creating, joining and the first fetch all go through Request,
 * which flags loading, alerts on failure and falls back to the clan list when no clan is returned.
 * Tapping another member opens a settings popup, and KickParticipants and UpdateParticipants patch
 * the shown list in place by member id.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline {
	public class ClansPopupClan : Popup {
		public PPButtonBase closeButton;
		public PPButtonBase askButton;
		public PPButtonBase createButton;
		public TextInput nameInput;
		public PPTextMesh titleLabel;
		public Transform rows;
		public GameObject memberPrototype;
		public GameObject clanPrototype;
		public float rowSpacing = 50f;
		public ClansPopupSetting settingPrototype;
		public ClansAskResourcesPopup askPrototype;

		/// <summary>
		/// One entry per shown member row, kept in step with the rows under rows.
		/// </summary>
		private readonly List<Member> _members = new List<Member>();
		/// <summary>
		/// The user's own role, taken from their entry in the member list; it decides the law
		/// passed to the settings popup.
		/// </summary>
		private ClanRole _role;
		private long _lastMessageId;
		private bool _loading;

		private class Member {
			public int id;
			public string name;
			public ClanRole role;
			public GameObject row;
		}

		public static ClansPopupClan Spawn() {
			return (ClansPopupClan)Spawn(Resources.Load<Popup>("Prefabs/ClansPopupClan"));
		}

		/// <summary>
		/// The popup reports loading while a Request is running, as well as for whatever the base
		/// class checks.
		/// </summary>
		protected override bool CheckLoading() {
			return _loading || base.CheckLoading();
		}

		protected override void OnConfigure() {
			closeButton.Tap = CloseHandler;
			askButton.Tap = b => {
				var popup = (ClansAskResourcesPopup)Spawn(askPrototype);
				popup.fromMessageId = _lastMessageId;
			};
			// The typed name is trimmed before it is sent.
			createButton.Tap = b => StartCoroutine(Request(Remote.current.CreateClan(nameInput.text.ToString().Trim())));
			StartCoroutine(Request(Remote.current.GetClan()));
		}

		/// <summary>
		/// _loading covers only the first request; the follow-up clan list fetch runs with it
		/// already cleared.
		/// </summary>
		private IEnumerator Request(RemoteRequestSecure request) {
			_loading = true;
			using (request) {
				while (request.status == RemoteRequestStatus.Working) {
					yield return null;
				}
				_loading = false;
				if (request.status != RemoteRequestStatus.Success) {
					// The error codes name_taken and invalid_input get their own messages; any
					// other error code shows the network message.
					AlertPopup.Create(Localization.GetMessage(request.error.code == "name_taken" ? "ClansPopupClan.NameTaken"
						: request.error.code == "invalid_input" ? "RegisterEmailPopup.EnterName" : "ClansPopupClan.NetworkNotReachable"));
					yield break;
				}
				// A successful reply without a clan object falls through to fetching and showing
				// the clan list.
				var clan = request.result.Object("clan");
				if (clan != null) {
					ShowClan(clan);
					yield break;
				}
			}
			using (var list = Remote.current.ListClans(5, null, -1, false)) {
				while (list.status == RemoteRequestStatus.Working) {
					yield return null;
				}
				ShowClans(list.status == RemoteRequestStatus.Success ? list.result.Array("clans") : null);
			}
		}

		private void Clear() {
			// Destroy takes effect after the frame, so the children stay enumerable while the loop
			// runs.
			foreach (Transform row in rows) {
				Destroy(row.gameObject);
			}
			_members.Clear();
		}

		private void ShowClans(JArray clans) {
			Clear();
			titleLabel.text = Localization.GetMessage("ClansPopupClan.NoClan");
			askButton.gameObject.SetActive(false);
			createButton.gameObject.SetActive(true);
			nameInput.gameObject.SetActive(true);
			var position = Vector3.zero;
			if (clans != null) {
				foreach (var clan in clans) {
					// The info column shows current members over the fixed maximum, e.g. "12/30".
					var row = AddRow(clanPrototype, ref position, clan.String("name"), clan.Int("members") + "/" + ClansConfiguration.MaxMembers);
					// Copied into a local inside the loop so each Tap lambda joins its own clan.
					int id = clan.Int("id");
					row.GetComponent<PPButtonBase>().Tap = b => StartCoroutine(Request(Remote.current.JoinClan(id)));
				}
			}
		}

		private void ShowClan(JObject clan) {
			Clear();
			titleLabel.text = clan.String("name");
			// A missing lastMessageId counts as 0.
			_lastMessageId = long.Parse(clan.String("lastMessageId") ?? "0");
			askButton.gameObject.SetActive(true);
			createButton.gameObject.SetActive(false);
			nameInput.gameObject.SetActive(false);
			var position = Vector3.zero;
			foreach (var json in clan.Array("members")) {
				// Declared inside the loop so each row's lambda captures its own member.
				var member = new Member { id = json.Int("id"), name = json.String("name"), role = (ClanRole)json.Int("role") };
				if (member.id == player.userId) {
					_role = member.role;
				}
				member.row = AddRow(memberPrototype, ref position, member.name, string.Empty);
				member.row.GetComponent<PPButtonBase>().Tap = b => OpenSetting(member);
				_members.Add(member);
			}
			// Roles are drawn after all rows exist, replacing the empty info text with the
			// localized role name and colour.
			foreach (var member in _members) {
				ShowRole(member);
			}
		}

		/// <summary>
		/// Rows stack downward from the given position, which moves down by rowSpacing per row; the
		/// prototype needs children named "name" and "info".
		/// </summary>
		private GameObject AddRow(GameObject prototype, ref Vector3 position, string name, string info) {
			var row = Instantiate(prototype);
			row.name = name;
			row.transform.AttachTo(rows, position);
			row.SetActive(true);
			row.transform.Find("name").GetComponent<PPTextMesh>().text = name;
			row.transform.Find("info").GetComponent<PPTextMesh>().text = info;
			position.y -= rowSpacing;
			return row;
		}

		private void ShowRole(Member member) {
			var label = member.row.transform.Find("info").GetComponent<PPTextMesh>();
			label.text = Localization.GetMessage("Common." + member.role);
			// The colour table is indexed by the role's numeric value.
			label.color = Tables.ClansColorRole[(int)member.role];
		}

		private void OpenSetting(Member member) {
			// Tapping the user's own row does nothing.
			if (member.id == player.userId) {
				return;
			}
			var popup = (ClansPopupSetting)Spawn(settingPrototype);
			popup.popupClan = this;
			popup.changedPlayerId = member.id;
			popup.changedPlayerName = member.name;
			popup.changedPlayerRole = member.role;
			popup.playerCurrentRole = _role;
			// The law is the user's own role bit, not the tapped member's.
			popup.law = ClansConfiguration.LawOf(_role);
		}

		public void KickParticipants(int id) {
			// An id not in the list is ignored; otherwise the entry and its row are removed.
			var member = _members.Find(m => m.id == id);
			if (member == null) {
				return;
			}
			_members.Remove(member);
			Destroy(member.row);
		}

		public void UpdateParticipants(int id, int role) {
			var member = _members.Find(m => m.id == id);
			if (member == null) {
				return;
			}
			member.role = (ClanRole)role;
			// When the changed member is the user, their own role is refreshed too.
			if (id == player.userId) {
				_role = member.role;
			}
			ShowRole(member);
		}
	}
}
