/*
 * Keeps one lazily created party for the main local player and wraps the platform's party calls.
 * CreateParty and JoinInvitedParty are coroutines that wait on NetworkInterface futures and
 * install their result through SetParty. SetParty moves the OnLeave and OnJoinSession handlers
 * from the old party to the new one. A leave event from the current party clears it, and a session
 * join announced by the party is passed to GameInit. Creating a party stores 126 in the first
 * party property, and joining checks that same value.
 */
using Lorrevia.Game.Network;
using Lorrevia.Game;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using Config;
using UnityEngine;
using Lorrevia.GameUtils.Mode;

class MilkParty
{
	static private MilkParty instance = null;
	static public MilkParty Instance
	{
		get
		{
			if ( instance == null )
			{
				instance = new MilkParty();
			}
			return instance;
		}
	}

	/// <summary>
	/// Reads the static field directly, so checking never creates the instance.
	/// </summary>
	static public bool HasParty
	{
		get
		{
			return ( instance != null && instance.party != null );
		}
	}

	static public bool Supported
	{
		get
		{
			return NetworkInterface.Instance.SupportsParties;
		}
	}

	/// <summary>
	/// Leaves only an existing party, without creating the instance.
	/// </summary>
	static public void Clear()
	{
		if ( instance != null && instance.party != null )
		{
			instance.Leave();
		}
	}

	private IParty party = null;

	public IParty Party
	{
		get
		{
			return party;
		}
	}

	public IEnumerator CreateParty()
	{
		Future<IParty> result = new Future<IParty>();
		ISignedInGamer isg = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
		// If online play is restricted, shows the message, waits until its callback fires,
		// rechecks, and ends without a party if it is still not allowed.
		if (!BaseGameInit.AllowOnlineSessions(isg))
		{
			bool complete = false;
			GameInit.Instance.ShowOnlineRestrictionMessage(isg.PlayerIndex, () => complete = true);
			while (!complete)
			{
				yield return null;
			}

			if (!BaseGameInit.AllowOnlineSessions(isg))
			{
				yield break;
			}
		}
		ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
		// This value is compared by JoinInvitedParty to reject parties with a different network
		// version.
		properties[0] = 126;

		// SetParty also accepts a null result, which just clears the current party.
		yield return NetworkInterface.Instance.CreateParty( new List<ISignedInGamer>() { isg }, 16, properties, result );
		SetParty( result.Value );
	}

	/// <summary>
	/// Leave events from any party other than the current one are ignored.
	/// </summary>
	private void party_OnLeave( IParty obj )
	{
		if ( obj == party )
		{
			party = null;
		}
	}

	public void Update()
	{
		if ( party != null )
		{
			party.Update();
		}
	}

	/// <summary>
	/// Needs a current party.
	/// </summary>
	public void ShowInvite()
	{
		party.ShowInviteDialog();
	}

	/// <summary>
	/// result.Value turns true only for a party with a matching version; result.Value2 carries the
	/// join error otherwise.
	/// </summary>
	public IEnumerator JoinInvitedParty( ISignedInGamer localGamer, object parameters, Future<bool, SessionJoinError> result )
	{
		result.Value = false;
		result.Value2 = SessionJoinError.None;

		Future<IParty, SessionJoinError, long> joined = new Future<IParty, SessionJoinError, long>();
		yield return NetworkInterface.Instance.JoinInvitedParty( new List<ISignedInGamer>() { localGamer }, parameters, joined );

		if ( joined.Value != null )
		{
			// An unset property reads as 0 and counts as a mismatch, in which case the party is
			// left and OtherError is reported.
			if (joined.Value.PartyProperties[0].GetValueOrDefault() != 126)
			{
				Debug.LogError("Tried to join a game with a different network version!");
				joined.Value.Leave();
				result.Value = false;
				result.Value2 = SessionJoinError.OtherError;
				yield break;
			}
			else
			{
				result.Value = true;
			}
		}
		else
		{
			Debug.LogError( "Could not join invited party!" );
			// Passes on the platform's error for the failed join.
			result.Value2 = joined.Value2;
			yield break;
		}

		Debug.Log( "Joined invited party!" );

		// The current party is left before the joined one replaces it.
		if ( party != null )
		{
			party.Leave();
		}
		SetParty( joined.Value );
	}

	/// <summary>
	/// Unsubscribing with new delegates for the same methods removes the earlier subscriptions,
	/// because delegate equality compares target and method.
	/// </summary>
	private void SetParty( IParty party )
	{
		if ( this.party != null )
		{
			this.party.OnLeave -= new System.Action<Lorrevia.Game.Network.IParty>( party_OnLeave );
			this.party.OnJoinSession -= new System.Action<Lorrevia.Game.Network.IParty, Lorrevia.Game.Network.PartyJoinGameArgs>( OnJoinSession );
		}

		this.party = party;

		if ( party != null )
		{
			this.party.OnLeave += new System.Action<Lorrevia.Game.Network.IParty>( party_OnLeave );
			this.party.OnJoinSession += new System.Action<Lorrevia.Game.Network.IParty, Lorrevia.Game.Network.PartyJoinGameArgs>( OnJoinSession );
		}
	}

	public void KickPlayer(IGamer gamer)
	{
		party.KickMember(gamer);
	}

	private void OnJoinSession( IParty arg1, PartyJoinGameArgs arg2 )
	{
		GameInit.Instance.JoinPartyGame( arg2 );
	}

	/// <summary>
	/// Clears the field even when no party is held.
	/// </summary>
	public void Leave()
	{
		if ( party != null )
		{
			party.Leave();
		}
		party = null;
	}
}
