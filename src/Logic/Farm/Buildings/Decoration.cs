/*
 * Models a placed farm decoration whose interaction type (sign, flag, planter, ball, trigger,
 * gesture or guest book) decides what extra payload it carries and what interacting with it does.
 * Payload lives in one decorationData field, which each private _Set helper replaces with a new
 * instance when the stored object is of another kind, then reports to OnDataChange listeners. The
 * public setters apply a change locally and, in online play, forward it through the network logic
 * only when the acting player is not remote. Serialization writes the base building data first and
 * then the payload for the current interaction type, and the readers must consume it in the same
 * order.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using _Scripts.UI.Hud;

namespace Logic.Farm.Buildings
{
	/// <summary>
	/// Besides being a building, it acts as a gesture location, so players can gesture at it and be
	/// told when it moves or is recycled.
	/// </summary>
	public class Decoration : BaseBuilding, IGestureLocation
	{
		/// <summary>
		/// Keys for the payload properties in JSON. Both ToJson overloads and FromJson use them, so
		/// renaming one breaks loading of saves written with the old key.
		/// </summary>
		private const string JSON_SIGNID = "sign_id";
		private const string JSON_FLAGID = "flag_id";
		private const string JSON_PLANTERID = "planter_id";
		private const string JSON_GUESTBOOK = "guestbook";

		/// <summary>
		/// Holds at most one payload object. Its runtime type is read through the as-casts in the
		/// *Contents properties, and a cast of the wrong kind yields null.
		/// </summary>
		private DecorationData decorationData;

		public Decoration(FarmData data, DecorationDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id)
			: base(data, definition, topLeftTile, floorHeight, rotation, id)
		{
			// Only planters get a default payload here, the "CropBroccoli" shop item, and FromJson
			// or FromBinary can overwrite it later.
			if (definition.Interaction == DecorationDefinition.DecorationInteractionTypes.Planter)
				_SetPlanterData(ShopManager.GetFarmItem("CropBroccoli"));

			// Both moving and removal go to the same handler, so gesture listeners get one
			// notification either way.
			OnMoved += Decoration_OnMoved;
			OnRemoved += Decoration_OnMoved;
		}

		/// <summary>
		/// This constructor gives a planter no default crop. A decoration built this way gets its
		/// payload only from FromJson or FromBinary.
		/// </summary>
		public Decoration(FarmData farmData)
			: base(farmData)
		{
			OnMoved += Decoration_OnMoved;
			OnRemoved += Decoration_OnMoved;
		}

		/// <summary>
		/// Raised after any payload change. Ball and trigger interactions also raise it with a
		/// fresh BallData or TriggerData, which is never stored in decorationData.
		/// </summary>
		public event System.Action<DecorationData> OnDataChange;

		public DecorationDefinition Definition => definition as DecorationDefinition;

		public event System.Action<IGestureLocation> OnMovedOrRecycled;
		/// <summary>
		/// Forwards the base building event with this decoration typed as IGestureLocation, and
		/// does nothing when there are no subscribers.
		/// </summary>
		private void Decoration_OnMoved(BaseBuilding obj)
		{
			if (OnMovedOrRecycled !=  null)
				OnMovedOrRecycled.Invoke(this);
		}

		bool IGestureLocation.IsSlotted => Definition.Interaction == DecorationDefinition.DecorationInteractionTypes.GestureSlotted;
		int IGestureLocation.SlotCount => Definition.GestureSlots.Count;

		DecorationSlot IGestureLocation.GetSlot(int slotIndex)
		{
			// No bounds check is made here; an index outside 0 to SlotCount minus one throws from
			// the list indexer.
			return Definition.GestureSlots[slotIndex];
		}

		bool IGestureLocation.IsOccupied
		{
			get
			{
				// Only GestureSlotted decorations can be occupied. A plain Gesture decoration
				// always reports false, so any number of players may gesture at it at once.
				if (Definition.Interaction == DecorationDefinition.DecorationInteractionTypes.GestureSlotted)
				{
					foreach (var player in StageScript.Instance.Players)
					{
						if (player == null)
							continue;

						// Compares by reference: a player counts as occupying only while their
						// DecorationBeingGestured is this exact instance.
						if (player.DecorationBeingGestured == this)
							return true;
					}
				}

				return false;
			}
		}


		IGestureResourceDefinition IGestureLocation.GetResources()
		{
			return ShopManager.GetResources<FarmGestureResourceDefinition>(Definition);
		}

		/// <summary>
		/// Handles only recycling. Any other work type returns false with reason None, so callers
		/// cannot tell "unsupported" apart from a refusal by the reason alone.
		/// </summary>
		public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
		{
			switch (workType)
			{
				case WorkType.Recycle:
					// A slotted decoration that a player is gesturing at cannot be recycled, which
					// keeps a player from being left attached to a removed building.
					if (((IGestureLocation) this).IsOccupied)
					{
						failReason = FailedActionReason.NotPermitted;
						return false;
					}

					// With performWork false the call is only a test: it returns true when
					// recycling would be allowed and changes nothing.
					if (performWork)
					{
						// The payout is computed and paid before the building is removed, and the
						// action report afterwards still reads WorldPosition from this removed
						// object.
						var money = farmData.GetRecycleMoney(Definition);
						farmData.EarnMoney(money, player);
						farmData.RemoveBuilding(this);
						farmData.ActionPerformed(WorldPosition, 0, money, null, false);
					}
					failReason = FailedActionReason.None;
					return true;
			}
			failReason = FailedActionReason.None;
			return false;
		}

		/// <summary>
		/// Each accessor returns null unless the stored payload is of that exact kind, for example
		/// SignContents is null on a planter.
		/// </summary>
		public SignData SignContents => decorationData as SignData;
		public FlagData FlagContents => decorationData as FlagData;
		public PlanterData PlanterContents => decorationData as PlanterData;
		public GuestBookData GuestBookContents => decorationData as GuestBookData;

		public void SetSignData(PlayerScript player, FarmItemDefinition shopItem)
		{
			// Both branches apply the change locally in the same way; online play only adds the
			// send.
			if (StageScript.Instance.IsOnline)
			{
				_SetSignData(shopItem);

				// Only a local player's change is sent on. When the player is remote the change is
				// applied here without being sent again.
				if (!player.IsRemote)
					StageScript.Instance.NetworkLogic.SendSetSignData(player, this, shopItem);
			}
			else
			{
				_SetSignData(shopItem);
			}

		}

		private void _SetSignData(FarmItemDefinition shopItem)
		{
			// If the field holds another payload kind, or none, it is replaced by a new SignData,
			// so the previous payload of any other kind is dropped.
			var signData = decorationData as SignData;
			if (signData == null)
			{
				signData = new SignData();
				decorationData = signData;
			}

			signData.Item = shopItem;

			if (OnDataChange != null)
				OnDataChange(signData);
		}


		public void InteractionTrigger(PlayerScript player)
		{
			if (StageScript.Instance.IsOnline)
			{
				// Trigger and ball events are transient: listeners get a new data object each
				// time, and nothing is kept for serialization.
				if(OnDataChange != null)
					OnDataChange(new TriggerData());

				if (!player.IsRemote)
					StageScript.Instance.NetworkLogic.SendInteractionTrigger(player, this);
			}
			else
			{
				if (OnDataChange != null)
					OnDataChange(new TriggerData());
			}
		}

		public void ResetBall(PlayerScript player)
		{
			if (StageScript.Instance.IsOnline)
			{
				if(OnDataChange != null)
					OnDataChange(new BallData());

				if (!player.IsRemote)
					StageScript.Instance.NetworkLogic.SendResetBall(player, this);
			}
			else
			{
				if (OnDataChange != null)
					OnDataChange(new BallData());
			}
		}


		public void SetFlagData(PlayerScript player, FlagDefinition flag)
		{
			if (StageScript.Instance.IsOnline)
			{
				_SetFlagData(flag);

				if (!player.IsRemote)
					StageScript.Instance.NetworkLogic.SendSetFlagData(player, this, flag);
			}
			else
			{
				_SetFlagData(flag);
			}
		}

		/// <summary>
		/// Same pattern as _SetSignData: reuse a FlagData when one is stored, otherwise replace
		/// whatever payload is there.
		/// </summary>
		private void _SetFlagData(FlagDefinition flag)
		{
			var flagData = decorationData as FlagData;
			if (flagData == null)
			{
				flagData = new FlagData();
				decorationData = flagData;
			}

			flagData.Flag = flag;

			if (OnDataChange != null)
				OnDataChange(flagData);

		}

		public void SetPlanterData(PlayerScript player, FarmItemDefinition shopItem)
		{
			if (StageScript.Instance.IsOnline)
			{
				_SetPlanterData(shopItem);

				if (!player.IsRemote)
					StageScript.Instance.NetworkLogic.SendSetPlanterData(player, this, shopItem);
			}
			else
			{
				_SetPlanterData(shopItem);
			}

		}

		private void _SetPlanterData(FarmItemDefinition shopItem)
		{
			var planterData = decorationData as PlanterData;
			if (planterData == null)
			{
				planterData = new PlanterData();
				decorationData = planterData;
			}

			planterData.Item = shopItem;

			if (OnDataChange != null)
				OnDataChange(planterData);
		}

		public void SignGuestbook(PlayerScript player, int textId)
		{
			var uniqueId = player.PlayerSelection.Gamer.UniqueId;
			var gamerSerialization = Lorrevia.Game.PlatformInterface.Instance.WriteGamer(player.PlayerSelection.Gamer);
			// The timestamp is taken from the local clock of the machine running this call. Only
			// the text id goes over the network.
			var time = System.DateTime.Now;

			if (StageScript.Instance.IsOnline)
			{
				_SignGuestbook(uniqueId, gamerSerialization, time, textId);

				if (!player.IsRemote)
					StageScript.Instance.NetworkLogic.SendSignGuestBook(player, this, textId);
			}
			else
			{
				_SignGuestbook(uniqueId, gamerSerialization, time, textId);
			}
		}

		private void _SignGuestbook(string uniqueId, string gamerData, System.DateTime time, int textId)
		{
			// Creates the guest book lazily on the first signature when none was loaded from saved
			// data.
			var guestBookData = decorationData as GuestBookData;
			if (guestBookData == null)
			{
				guestBookData = new GuestBookData();
				decorationData = guestBookData;
			}

			// Remove previous entry
			for (int i = 0, length = guestBookData.Entries.Count; i < length; i++)
			{
				var ent = guestBookData.Entries[i];
				if (ent.UniqueId == uniqueId)
				{
					guestBookData.Entries.RemoveAt(i);
					break;
				}
			}

			// New entries are appended, so the list stays in signing order, with re-signers moved
			// to the end.
			guestBookData.Entries.Add(new GuestBookData.GuestBookEntry (uniqueId, gamerData, textId, time));

			if (OnDataChange != null)
				OnDataChange(guestBookData);
		}

		/// <summary>
		/// With openDialogs false every case falls through and the method returns false, so nothing
		/// happens.
		/// </summary>
		public bool Interact(LocalPlayerScript player, bool performWork, bool openDialogs)
		{
			switch (Definition.Interaction)
			{
				case DecorationDefinition.DecorationInteractionTypes.Sign:
					if (openDialogs)
					{
						FailedActionReason failedReason;
						// When dialogs cannot open for this player, false is returned before the
						// player is marked busy.
						if (!StageScript.Instance.CanOpenDialogs(player, out failedReason))
							return false;

						// The player is marked busy at once, but the panel is pushed one frame
						// later through a coroutine run on the player object.
						StageScript.Instance.Busy(player, LocalPlayerScript.BusyStates.Dialog);
						player.StartCoroutine(Lorrevia.Utils.Coroutines.DelayOneFrame(() =>
							{
								var ui = StageScript.Instance.PushPanel("UI/Game/SignEdit", player);
								var signEdit = ui.GetComponent<SignEditPanel>();
								signEdit.SetDecoration(this, player);
							}));
						return true;
					}
					break;

				case DecorationDefinition.DecorationInteractionTypes.Flag:
					if (openDialogs)
					{
						FailedActionReason failedReason;
						if (!StageScript.Instance.CanOpenDialogs(player, out failedReason))
							return false;

						StageScript.Instance.Busy(player, LocalPlayerScript.BusyStates.Dialog);
						player.StartCoroutine(Lorrevia.Utils.Coroutines.DelayOneFrame(() =>
							{
								var ui = StageScript.Instance.PushPanel("UI/Game/FlagEdit", player);
								var flagEdit = ui.GetComponent<FlagEditPanel>();
								flagEdit.SetDecoration(this, player);
							}));
						return true;
					}
					break;
				case DecorationDefinition.DecorationInteractionTypes.Planter:
					if (openDialogs)
					{
						FailedActionReason failedReason;
						if (!StageScript.Instance.CanOpenDialogs(player, out failedReason))
							return false;

						StageScript.Instance.Busy(player, LocalPlayerScript.BusyStates.Dialog);
						player.StartCoroutine(Lorrevia.Utils.Coroutines.DelayOneFrame(() =>
							{
								var ui = StageScript.Instance.PushPanel("UI/Game/PlanterEdit", player);
								var planterEdit = ui.GetComponent<PlanterEditPanel>();
								planterEdit.SetDecoration(this, player);
							}));
						return true;
					}
					break;
				// Ball and trigger need no dialog and skip the CanOpenDialogs check, acting
				// straight away.
				case DecorationDefinition.DecorationInteractionTypes.Ball:
					if (openDialogs)
					{
						ResetBall(player);
						return true;
					}
					break;
				case DecorationDefinition.DecorationInteractionTypes.Trigger:
					if (openDialogs)
					{
						InteractionTrigger(player);
						return true;
					}
					break;
				// Both gesture kinds start a gesture here; only GestureSlotted is limited to one
				// player by IsOccupied.
				case DecorationDefinition.DecorationInteractionTypes.GestureSlotted:
				case DecorationDefinition.DecorationInteractionTypes.Gesture:
					if (openDialogs)
					{
						player.StartDecorationGesture(this);
						return true;
					}
					break;

				case DecorationDefinition.DecorationInteractionTypes.GuestBook:
					if (openDialogs)
					{
						FailedActionReason failedReason;
						if (!StageScript.Instance.CanOpenDialogs(player, out failedReason))
							return false;

						StageScript.Instance.Busy(player, LocalPlayerScript.BusyStates.Dialog);
						player.StartCoroutine(Lorrevia.Utils.Coroutines.DelayOneFrame(() =>
							{
								var ui = StageScript.Instance.PushPanel("UI/Game/GuestBook", player);
								var guestBook = ui.GetComponent<GuestBookPanel>();
								guestBook.SetDecoration(this, player);
							}));
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// The protected constructor means only the nested payload classes can create instances.
		/// </summary>
		public abstract class DecorationData
		{
			protected DecorationData() {}
		}

		public class SignData : DecorationData
		{
			public FarmItemDefinition Item;
		}

		public class FlagData : DecorationData
		{
			public FlagDefinition Flag;
		}

		public class BallData : DecorationData
		{
		}

		public class TriggerData : DecorationData
		{
		}

		public class PlanterData : DecorationData
		{
			public FarmItemDefinition Item;
		}

		public class GuestBookData : DecorationData
		{
			/// <summary>
			/// One guest book signature: a localized text id, the signer's unique id, their
			/// serialized gamer data and the signing time.
			/// </summary>
			public struct GuestBookEntry
			{
				public int EntryText;
				public string UniqueId;
				public string GamerData;
				public System.DateTime Date;

				public GuestBookEntry(string uniqueId, string gamerData, int entryText, System.DateTime date)
				{
					UniqueId = uniqueId;
					GamerData = gamerData;
					EntryText = entryText;
					Date = date;
				}

				public string GetText()
				{
					return GetText(EntryText);
				}

				public static string GetText(int entryText)
				{
					// Builds the localization key by suffixing the id, so id 3 looks up
					// "Guestbook3".
					return Localization.Get("Guestbook" + entryText);
				}

				public void Write(BinaryWriter writer)
				{
					// The id is written as one byte, so only values 0 to 255 round-trip; a larger
					// id keeps only its low eight bits.
					writer.Write((byte) EntryText);
					writer.Write(UniqueId);
					writer.Write(GamerData);
					// Only the ticks are stored, so the DateTime rebuilt on reading has Kind
					// Unspecified whatever the original Kind was.
					writer.Write(Date.Ticks);
				}

				public JObject ToJson()
				{
					var json = new JObject();
					json.Add("text", EntryText);
					json.Add("uniqueId", UniqueId);
					json.Add("gamer", GamerData);
					json.Add("ticks", Date.Ticks);
					return json;
				}

				public void ToJson(JsonTextWriter writer)
				{
					writer.WriteStartObject();
					global::Lorrevia.Utils.JsonHelper.AddProperty(writer, "text", EntryText);
					global::Lorrevia.Utils.JsonHelper.AddProperty(writer, "uniqueId", UniqueId);
					global::Lorrevia.Utils.JsonHelper.AddProperty(writer, "gamer", GamerData);
					global::Lorrevia.Utils.JsonHelper.AddProperty(writer, "ticks", Date.Ticks);
					writer.WriteEndObject();
				}

				public static GuestBookEntry Read(BinaryReader reader)
				{
					// Fields must be read in exactly the order Write wrote them: byte, string,
					// string, 64-bit ticks.
					int text = reader.ReadByte();
					var uniqueId = reader.ReadString();
					var gamerData = reader.ReadString();
					var ticks = reader.ReadInt64();

					return new GuestBookEntry(uniqueId, gamerData, text, new System.DateTime(ticks));
				}

				public static GuestBookEntry FromJson(JObject json)
				{
					var text = Lorrevia.Utils.JsonHelper.ParseIntAttribute(json, "text");
					// Missing uniqueId or gamer attributes become empty strings instead of null.
					var uniqueId = Lorrevia.Utils.JsonHelper.GetAttribute(json, "uniqueId", string.Empty);
					var gamerData = Lorrevia.Utils.JsonHelper.GetAttribute(json, "gamer", string.Empty);
					var ticks = Lorrevia.Utils.JsonHelper.ParseLongAttribute(json, "ticks");

					return new GuestBookEntry(uniqueId, gamerData, text, new System.DateTime(ticks));
				}
			}

			private List<GuestBookEntry> entries = new List<GuestBookEntry>();

			public List<GuestBookEntry> Entries => entries;

			public void Write(BinaryWriter writer)
			{
				int length = Entries.Count;
				// The count is stored as a 16-bit value, so lists up to 32767 entries round-trip.
				writer.Write((short) length);

				for (int i = 0; i < length; i++)
					Entries[i].Write(writer);
			}

			/// <summary>
			/// Appends to the existing list rather than clearing it, so it is meant for a freshly
			/// created GuestBookData, as FromBinary does.
			/// </summary>
			public void Read(BinaryReader reader)
			{
				int length = reader.ReadInt16();
				for (int i = 0; i < length; i++)
					Entries.Add(GuestBookEntry.Read(reader));
			}

			public JObject ToJson()
			{
				var json = new JObject();
				var entriesJson = new JArray();

				foreach (var entry in Entries)
					entriesJson.Add(entry.ToJson());

				json.Add("entries", entriesJson);
				return json;
			}

			public void ToJson(JsonTextWriter writer, string propertyName)
			{
				writer.WritePropertyName(propertyName);
				writer.WriteStartObject();
				writer.WritePropertyName("entries");
				writer.WriteStartArray();

				foreach (var entry in Entries)
					entry.ToJson(writer);

				writer.WriteEndArray();
				writer.WriteEndObject();
			}

			public static GuestBookData FromJson(JObject json)
			{
				// A null JSON object gives null, not an empty book.
				if (json == null)
					return null;

				var guestBookData = new GuestBookData();

				// A missing or non-array "entries" value gives an empty guest book.
				JArray entries = json.GetValue("entries") as JArray;
				if (entries != null)
				{
					for (int i = 0; i < entries.Count; i++)
						guestBookData.entries.Add(GuestBookEntry.FromJson(entries[i] as JObject));
				}

				return guestBookData;
			}
		}

		/// <summary>
		/// Adds the payload key only when a payload of the matching kind is present. An empty guest
		/// book writes nothing, so it reloads with no payload.
		/// </summary>
		public override JObject ToJson()
		{
			JObject jsonData = base.ToJson();

			switch (Definition.Interaction)
			{
				case DecorationDefinition.DecorationInteractionTypes.Sign:
					var signData = SignContents;
					if (signData != null && signData.Item != null)
					{
						jsonData.Add(JSON_SIGNID, signData.Item.FullId);
					}
					break;

				case DecorationDefinition.DecorationInteractionTypes.Flag:
					var flag = FlagContents;
					if (flag != null && flag.Flag != null)
					{
						jsonData.Add(JSON_FLAGID, flag.Flag.FullId);
					}
					break;
				case DecorationDefinition.DecorationInteractionTypes.Planter:
					var planter = PlanterContents;
					if (planter != null && planter.Item != null)
					{
						jsonData.Add(JSON_PLANTERID, planter.Item.FullId);
					}
					break;

				case DecorationDefinition.DecorationInteractionTypes.GuestBook:
					var guestBook = GuestBookContents;
					if (guestBook != null && guestBook.Entries.Count > 0)
					{
						jsonData.Add(JSON_GUESTBOOK, guestBook.ToJson());
					}
					break;
			}

			return jsonData;
		}

		/// <summary>
		/// Mirrors the JObject version for streaming output. Passing false to the base call leaves
		/// this method in charge of the single surrounding object.
		/// </summary>
		public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
		{
			if (writeObjectTags)
				writer.WriteStartObject();

			base.ToJson(writer, false);

			switch (Definition.Interaction)
			{
				case DecorationDefinition.DecorationInteractionTypes.Sign:
					var signData = SignContents;
					if (signData != null && signData.Item != null)
					{
						Lorrevia.Utils.JsonHelper.AddProperty(writer, JSON_SIGNID, signData.Item.FullId);
					}
					break;

				case DecorationDefinition.DecorationInteractionTypes.Flag:
					var flag = FlagContents;
					if (flag != null && flag.Flag != null)
					{
						Lorrevia.Utils.JsonHelper.AddProperty(writer, JSON_FLAGID, flag.Flag.FullId);
					}
					break;

				case DecorationDefinition.DecorationInteractionTypes.Planter:
					var planter = PlanterContents;
					if (planter != null && planter.Item != null)
					{
						Lorrevia.Utils.JsonHelper.AddProperty(writer, JSON_PLANTERID, planter.Item.FullId);
					}
					break;

				case DecorationDefinition.DecorationInteractionTypes.GuestBook:
					var guestBook = GuestBookContents;
					if (guestBook != null && guestBook.Entries.Count > 0)
					{
						guestBook.ToJson(writer, JSON_GUESTBOOK);
					}
					break;
			}

			if (writeObjectTags)
				writer.WriteEndObject();
		}

		/// <summary>
		/// After the base data it writes one presence flag per payload-bearing type, followed by a
		/// hash or the guest book entries only when the flag is true. Ball, trigger and gesture
		/// types write nothing extra.
		/// </summary>
		public override void ToBinary(BinaryWriter writer)
		{
			base.ToBinary(writer);

			switch (Definition.Interaction)
			{
				case DecorationDefinition.DecorationInteractionTypes.Sign:
					// The presence flag lets a missing or empty payload cost one byte and still be
					// read in step by FromBinary.
					var signData = SignContents; 
					if (signData != null && signData.Item != null)
					{
						writer.Write(true);
						writer.Write(signData.Item.FullIdHash);
					}
					else
						writer.Write(false);
					break;
				case DecorationDefinition.DecorationInteractionTypes.Flag:
					var flag = FlagContents; 
					if (flag != null && flag.Flag != null)
					{
						writer.Write(true);
						writer.Write(flag.Flag.FullIdHash);
					}
					else
						writer.Write(false);
					break;
				case DecorationDefinition.DecorationInteractionTypes.Planter:
					var planter = PlanterContents;
					if (planter != null && planter.Item != null)
					{
						writer.Write(true);
						writer.Write(planter.Item.FullIdHash);
					}
					else
						writer.Write(false);
					break;
				case DecorationDefinition.DecorationInteractionTypes.GuestBook:
					var guestBook = GuestBookContents;
					if (guestBook != null && guestBook.Entries.Count > 0)
					{
						writer.Write(true);
						guestBook.Write(writer);
					}
					else
						writer.Write(false);
					break;
			}
		}

		/// <summary>
		/// A base failure returns false before any payload is read. Otherwise it always returns
		/// true, even when a payload id is missing or unknown.
		/// </summary>
		public override bool FromJson(JObject json)
		{
			if (!base.FromJson(json))
				return false;

			switch (Definition.Interaction)
			{
				case DecorationDefinition.DecorationInteractionTypes.Sign:
					string shopItemSign = Lorrevia.Utils.JsonHelper.GetAttribute(json, JSON_SIGNID, string.Empty);
					FarmItemDefinition signData = ShopManager.GetFarmItem(shopItemSign);
					// Unknown or absent ids leave decorationData as it was, so a planter built
					// with the first constructor keeps its default crop.
					if (signData != null)
					{
						decorationData = new Decoration.SignData
						{
							Item = signData
						};
					}
					break;
				case DecorationDefinition.DecorationInteractionTypes.Flag:
					string shopItemFlag = Lorrevia.Utils.JsonHelper.GetAttribute(json, JSON_FLAGID, string.Empty);
					var flag = ShopManager.GetFlag(shopItemFlag);
					if (flag != null)
					{
						decorationData = new Decoration.FlagData
						{
							Flag = flag
						};
					}
					break;
				case DecorationDefinition.DecorationInteractionTypes.Planter:
					string shopItemPlanter = Lorrevia.Utils.JsonHelper.GetAttribute(json, JSON_PLANTERID, string.Empty);
					FarmItemDefinition planterData = ShopManager.GetFarmItem(shopItemPlanter);
					if (planterData != null)
					{
						decorationData = new PlanterData
						{
							Item = planterData
						};
					}
					break;
				case DecorationDefinition.DecorationInteractionTypes.GuestBook:
					var guestBook = json.GetValue(JSON_GUESTBOOK) as JObject;
					if (guestBook != null)
						decorationData = GuestBookData.FromJson(guestBook);
					break;
			}

			return true;
		}

		/// <summary>
		/// Reads in the exact order ToBinary wrote. The payload branch depends on Definition, which
		/// must therefore describe the same interaction type as when the data was written.
		/// </summary>
		public override void FromBinary(BinaryReader reader)
		{
			base.FromBinary (reader);


			switch (Definition.Interaction)
			{
				case DecorationDefinition.DecorationInteractionTypes.Sign:
					if (reader.ReadBoolean())
					{
						// The hash is read even when the lookup fails, so the stream stays aligned
						// for whatever follows this building.
						FarmItemDefinition signData = ShopManager.GetFarmItemByHash(reader.ReadInt32());
						if (signData != null)
						{
							decorationData = new Decoration.SignData
							{
								Item = signData
							};
						}
					}
					break;
				case DecorationDefinition.DecorationInteractionTypes.Flag:
					if (reader.ReadBoolean())
					{
						var flag = ShopManager.GetFlagByHash(reader.ReadInt32());
						if (flag != null)
						{
							decorationData = new Decoration.FlagData
							{
								Flag = flag
							};
						}
					}
					break;
				case DecorationDefinition.DecorationInteractionTypes.Planter:
					if (reader.ReadBoolean())
					{
						FarmItemDefinition planterData = ShopManager.GetFarmItemByHash(reader.ReadInt32());
						if (planterData != null)
						{
							decorationData = new PlanterData
							{
								Item = planterData
							};
						}
					}
					break;
				case DecorationDefinition.DecorationInteractionTypes.GuestBook:
					if (reader.ReadBoolean())
					{
						// A new GuestBookData is used because Read appends to its list.
						GuestBookData data = new GuestBookData();
						data.Read(reader);
						decorationData = data;
					}
					break;
			}
		}

		/// <summary>
		/// Each tile the decoration covers gets contents that point back to this decoration.
		/// </summary>
		public override Contents.BaseBuildingTileContents CreateTile(FarmTile tile)
		{
			return new Contents.DecorationTileContents(this, tile);
		}
	}
}
