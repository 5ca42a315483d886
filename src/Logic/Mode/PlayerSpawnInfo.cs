/*
 * Captures how a player should reappear: an optional position and facing, fuel, an in-progress
 * gesture and an optional house id. The gesture is either a plain gesture index or a decoration id
 * with a slot. The PlayerScript constructor takes a snapshot of a live player. Write and Read
 * carry every field over the network and must keep the same order and presence flags. ToXml and
 * FromXml keep only position, rotation and fuel, so gesture and house data do not survive a trip
 * through XML.
 */
using UnityEngine;
using System.Xml.Linq;
using UnityEngine.Networking;
using Lorrevia.Utils;

namespace Logic.Mode
{
	/// <summary>
	/// Class contains information for respawning a player.
	/// </summary>
	public partial class PlayerSpawnInfo
	{
		// --------------------------------------------------- PUBLIC METHODS

		public PlayerSpawnInfo(uint playerFuel = 0)
		{
			// Read and FromXml start from this constructor and then overwrite fields, so position,
			// rotation and decoration slot keep their default values until set.
			this.hasPosition = false;
			this.fuel = playerFuel;
			this.gestureIndex = null;
			this.decorationGestureId = null;
			this.houseId = null;
		}

		public PlayerSpawnInfo(PlayerScript player)
		{
			// Without a transform, hasPosition stays false and position and rotation keep their
			// default zero values.
			if (player.transform != null)
			{
				this.position = player.transform.position;
				// The facing is stored as a single angle taken from the forward vector projected
				// onto the XZ plane, so any pitch is dropped.
				this.rotation = GameMath.VectorAngle(GameMath._XZ(player.transform.forward));
				this.hasPosition = true;
			}
			else
			{
				this.hasPosition = false;
			}

			this.fuel = player.Fuel;

			// Only the four gesture states record a gesture, and a decoration gesture takes
			// precedence over a plain index, so at most one of the two is non-null; all other
			// states leave both null.
			switch (player.State)
			{
				case PlayerScript.PlayerState.GestureStart:
				case PlayerScript.PlayerState.Gesture:
				case PlayerScript.PlayerState.WorkGestureStart:
				case PlayerScript.PlayerState.WorkGesture:
					if (player.DecorationBeingGestured != null)
					{
						this.decorationGestureId = player.DecorationBeingGestured.Id;
						this.decorationGestureSlot = player.DecorationGestureSlot;
					}
                    else
					{
						this.gestureIndex = player.GestureIndex;
					}
					break;
			}

			// IsInHouse is derived only from houseId being non-null, so null here is the sole
			// marker for being outside.
			if (player.IsInHouse)
			{
				this.houseId = player.House.Id;
			}
            else
			{
				this.houseId = null;
			}
		}

		public bool HasPosition => this.hasPosition;
		public Vector3 StartPosition => this.position;

		public float StartRotation => this.rotation;

		public uint Fuel => this.fuel;

		public bool IsInHouse => this.houseId != null;

		/// <summary>
		/// Returns 0 when not in a house, so check IsInHouse first; 81 and 85 follow the same
		/// pattern with their Has flags.
		/// </summary>
		public uint HouseId => this.houseId.GetValueOrDefault();

		public bool HasGestureIndex => this.gestureIndex != null;

		public GestureIndex GestureIndex => this.gestureIndex.GetValueOrDefault();

		public bool HasDecorationGesture => this.decorationGestureId != null;

		public uint DecorationGestureId => this.decorationGestureId.GetValueOrDefault();

		/// <summary>
		/// Meaningful only when HasDecorationGesture is true; otherwise it holds a leftover or
		/// default value.
		/// </summary>
		public int DecorationGestureSlot => this.decorationGestureSlot;

		/// <summary>
		/// Resets fuel only; position, gesture and house fields are left as they are.
		/// </summary>
		public void Initialize()
		{
			this.fuel = 0;
		}

		/// <summary>
		/// Leaves hasPosition unchanged, and Write and ToXml emit position and rotation only when
		/// that flag is already true.
		/// </summary>
		public void SetPosition(Vector3 pos, float rot, uint fuel)
		{
			this.position = pos;
			this.rotation = rot;
			this.fuel = fuel;
		}

		// --------

		public void Write(NetworkWriter writer)
		{
			// Wire layout starts with a presence bool; the Vector3 and float follow only when it
			// is true.
			if (this.hasPosition)
			{
				writer.Write(true);
				writer.Write(this.position);
				writer.Write(this.rotation);
			}
            else
			{
				writer.Write(false);
			}

			writer.Write(this.fuel);

			// The decoration flag is written only when there is no gesture index, matching the
			// either-or rule from the constructor; Read relies on this nesting.
			writer.Write(this.gestureIndex != null);

			if (this.gestureIndex != null)
			{
				// The gesture index is sent as one byte, so its values must fit in 0 to 255.
				writer.Write((byte) this.gestureIndex);
			}
            else
			{
				writer.Write(this.decorationGestureId != null);
				if (this.decorationGestureId != null)
				{
					writer.Write((uint) this.decorationGestureId);
					// The slot is truncated to a byte; for example, slot 257 would be read back as
					// 1.
					writer.Write((byte) this.decorationGestureSlot);
				}
			}

			writer.Write(this.houseId != null);
			if (this.houseId != null)
			{
				writer.Write((uint) this.houseId);
			}
		}

		/// <summary>
		/// Must consume exactly the bytes Write produced, in the same order, or every later field
		/// in the stream is misread.
		/// </summary>
		public static PlayerSpawnInfo Read(NetworkReader reader)
		{
			var spawnInfo = new PlayerSpawnInfo();

			if (reader.ReadBoolean())
			{
				spawnInfo.hasPosition = true;
				spawnInfo.position = reader.ReadVector3();
				spawnInfo.rotation = reader.ReadSingle();
			}
			else
			{
				spawnInfo.hasPosition = false;
			}

			spawnInfo.fuel = reader.ReadUInt32();

			if (reader.ReadBoolean())
			{
				spawnInfo.gestureIndex = (GestureIndex) reader.ReadByte();
				spawnInfo.decorationGestureId = null;
			}
            else
			{
				spawnInfo.gestureIndex = null;
				if (reader.ReadBoolean())
				{
					spawnInfo.decorationGestureId = reader.ReadUInt32();
					spawnInfo.decorationGestureSlot = reader.ReadByte();
				}
                else
				{
					spawnInfo.decorationGestureId = null;
				}
			}

			if (reader.ReadBoolean())
			{
				spawnInfo.houseId = reader.ReadUInt32();
			}
            else
			{
				spawnInfo.houseId = null;
			}

			return spawnInfo;
		}

		/// <summary>
		/// Writes position and rotation only when present, plus fuel; gesture and house fields are
		/// not written.
		/// </summary>
		public void ToXml(XElement xe)
		{
			if (this.hasPosition)
			{
				XDocHelper.SetVector3Attribute(xe, "playerPosition", this.position);
				XDocHelper.SetFloatAttribute(xe, "playerRotation", this.rotation);
			}

			XDocHelper.SetUIntAttribute(xe, "playerFuel", this.fuel);
		}

		public static PlayerSpawnInfo FromXml(XElement xe)
		{
			var spawnInfo = new PlayerSpawnInfo();

			// The presence of playerPosition alone decides hasPosition, and playerRotation is then
			// parsed as if it exists alongside it.
			if (XDocHelper.HasAttribute(xe, "playerPosition"))
			{
				spawnInfo.hasPosition = true;
				spawnInfo.position = XDocHelper.ParseVector3Attribute(xe, "playerPosition");
				spawnInfo.rotation = XDocHelper.ParseFloatAttribute(xe, "playerRotation");
			}
            else
			{
				spawnInfo.hasPosition = false;
			}

			spawnInfo.fuel = XDocHelper.ParseUIntAttribute(xe, "playerFuel");

			return spawnInfo;
		}

		// --------------------------------------------------- PRIVATE FIELDS

		private bool hasPosition;
		private Vector3 position;
		private float rotation;
		private uint fuel;

		/// <summary>
		/// A null value means the player is not in a house.
		/// </summary>
		private uint? houseId;

		private GestureIndex? gestureIndex;
		private uint? decorationGestureId;
		private int decorationGestureSlot;
	}
}
