/*
 * Shows actions for one player: mute level, kick, ban, favorite, profile and host-set permissions.
 * SetPlayer chooses one of two modes: a connected network player, or a bare gamer with no network
 * object. The usingGamer flag picks which source the Gamer and UniqueId properties read. Awake
 * finds the controls by child-name suffix and fills the selector options, so it must come before
 * SetPlayer. Mute and permission choices are applied only when the panel closes through
 * ActionBack; kick, ban and favorite act at once.
 */
using System;
using Logic;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerDetailsMenu : MilkPanel
{
	public TextMeshProUGUI SectionTitle;
	private bool usingGamer = false;
	private MilkNetworkPlayerBehaviour player;
	private IGamer gamer;
	private MilkUISelector mute;
	private MilkUISelector permissions;
	private Button kick;
	private Button ban;
	private Button favorite;

	public string MuteSuffix = "Mute";
	public string KickSuffix = "Kick";
	public string BanSuffix = "Ban";
	public string FavoriteSuffix = "Favorite";
	public string PermissionsSuffix = "Permissions";

	private IGamer Gamer
	{
		get { return usingGamer ? gamer : player.Gamer; }
	}

	private string UniqueId
	{
		// A network player without a gamer yields an empty id.
		get { return usingGamer ? gamer.UniqueId : player.HasGamer ? player.Gamer.UniqueId : string.Empty; }
	}

	public void SetPlayer(MilkNetworkPlayerBehaviour player)
	{
		this.player = player;
		gamer = null;
		usingGamer = false;

		if (this.player != null)
		{
			if (SectionTitle != null)
			{
				// A network player without a gamer gets an empty title.
				this.SectionTitle.text = this.player.HasGamer ? this.player.Gamer.Gamertag.ToUpper() : string.Empty;
			}

			if(mute != null)
			{
				// The selector index equals the mute level value, matching the order in which
				// FillMute adds the options.
				mute.Value = (int)player.Muted;

				if(player.isLocalPlayer)
				{
					mute.gameObject.SetActive(false);
				}
			}

			if(ban  != null && player.isLocalPlayer)
			{
				ban.gameObject.SetActive(false);
			}

			// Kick and permissions are shown only to a host in an online session who is looking at
			// someone else.
			if(!StageScript.Instance.IsOnline || !StageScript.Instance.IsHost || player.isLocalPlayer)
			{
				if(kick != null)
				{
					kick.gameObject.SetActive(false);
				}

				if(permissions != null)
				{
					permissions.gameObject.SetActive(false);
				}
			}
			else if(permissions != null)
			{
				bool defined;
				var perms = StageScript.Instance.FarmData.GetPermissionsForPlayer(player.Gamer, out defined);
				if (!defined)
				{
					// Selector index 0 means no per-player setting. Any other index n stands for
					// the permission with value n - 1, as FillPermissions lays out the options.
					permissions.Value = 0;
				}
				else
				{
					permissions.Value = (int)perms + 1;
				}
			}

			UpdateFavorite();
		}
	}

	public void SetPlayer(IGamer player)
	{
		// A gamer who is present in the online session is shown as that network player instead, so
		// the network-player actions apply.
		if(BaseStageScript.HasInstance && StageScript.Instance.IsOnline)
		{
			var playerScript = StageScript.Instance.GetPlayerFromUniqueId(player.UniqueId);
			if(playerScript != null)
			{
				SetPlayer(MilkNetworkManager.singleton.GetPlayerFromSlot(playerScript.PlayerSlot));
				return;
			}
		}

		this.player = null;
		this.gamer = player;
		usingGamer = true;

		if (SectionTitle != null)
		{
			this.SectionTitle.text = this.Gamer.Gamertag.ToUpper();
		}

		if(mute != null)
		{
			mute.gameObject.SetActive(false);
		}

		if(kick != null)
		{
			kick.gameObject.SetActive(false);
		}

		if(permissions != null)
		{
			if(!StageScript.Instance.IsOnline || !StageScript.Instance.IsHost)
			{
				permissions.gameObject.SetActive(false);
			}
			else
			{
				bool defined;
				var perms = StageScript.Instance.FarmData.GetPermissionsForPlayer(Gamer, out defined);
				if (!defined)
				{
					permissions.Value = 0;
				}
				else
				{
					permissions.Value = (int)perms + 1;
				}
			}
		}

		UpdateFavorite();
	}

	public void SetPlayer(RecentPlayer player, IGamer gamer)
	{
		if(!player.HasLeft)
		{
			SetPlayer(player.Player);
		}
		else
		{
			SetPlayer(gamer);
		}
	}

	public override void Awake()
	{
		base.Awake();

		mute = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<MilkUISelector>(gameObject, MuteSuffix);
		kick = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<Button>(gameObject, KickSuffix);
		ban = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<Button>(gameObject, BanSuffix);
		permissions = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<MilkUISelector>(gameObject, PermissionsSuffix);
		favorite = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<Button>(gameObject, FavoriteSuffix);

		FillMute();
		FillPermissions();
	}

	private void UpdateFavorite()
	{
		// Favorites are hidden for the local player. For anyone else the label switches between
		// add and remove.
		if (!usingGamer && player != null && player.isLocalPlayer)
		{
			favorite.gameObject.SetActive(false);
		}
		else
		{
			favorite.gameObject.SetActive(true);
			bool isFavorite = FarmManager.Instance.IsFavorite(UniqueId);
			var text = favorite.GetComponentInChildren<TextMeshProUGUI>(true);
			text.text = Localization.Get(isFavorite ? "RemoveFromFavorites" : "AddToFavorites");
		}
	}

	private void FillMute()
	{
		mute.Options.Clear();

		// Four options, one for each mute level value 0 to 3, each labelled from a localized key
		// built from the level's name.
		for (int i = 0; i <= 3; ++i)
		{
			mute.Options.Add(Localization.Get("Mute_" + ((MilkNetworkPlayerBehaviour.MuteLevels)i)));
		}
	}

	private void FillPermissions()
	{
		permissions.Options.Clear();
		permissions.Options.Add(Localization.Get("PermissionUseGlobal"));

		// Relies on the permission values running contiguously from None to Full.
		for (PlayerPermissions perm = PlayerPermissions.None; perm <= PlayerPermissions.Full; ++perm)
		{
			permissions.Options.Add(Localization.Get(string.Concat("Permission", perm.ToString())));
		}
	}

	public void ActionFavorite()
	{
		FarmManager.Instance.ToggleFavorite(UniqueId, Gamer.Gamertag);
		UpdateFavorite();
	}

	public void ActionShowProfile()
	{
		PlatformInterface.Instance.ShowGamerCard(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value, Gamer);
	}

	public void ActionKick()
	{
		if(player == null)
		{
			return;
		}

		PanelManager.Instance.ShowDialog(Localization.Get("KickPlayer").ToUpper(), string.Format(Localization.Get("KickPlayerConfirm"), Gamer.Gamertag), true, OnKickConfirm);
	}

	public void ActionBan()
	{
		if(!usingGamer && player == null)
		{
			return;
		}

		PanelManager.Instance.ShowDialog(Localization.Get("BanPlayer").ToUpper(), string.Format(Localization.Get("BanPlayerConfirm"), Gamer.Gamertag), true, OnBanConfirm);
	}

	public override void ActionBack()
	{
		// The chosen mute level is sent only for another network player, never for the local one
		// or for a bare gamer.
		if(!usingGamer && player != null && mute != null)
		{
			if(!player.isLocalPlayer)
			{
				player.SetMute((MilkNetworkPlayerBehaviour.MuteLevels)mute.Value);
			}
		}

		if(permissions != null && permissions.gameObject.activeSelf)
		{
			if(MilkNetworkManager.singleton.IsHost)
			{
				if(usingGamer || (player != null && !player.isLocalPlayer))
				{
					bool defined;
					var perms = StageScript.Instance.FarmData.GetPermissionsForPlayer(Gamer, out defined);
					// Reverses the index mapping used in SetPlayer: index 0 clears the player's
					// own setting, and index n sets permission value n - 1.
					bool isDefined = permissions.Value != 0;
					PlayerPermissions newPerms = (PlayerPermissions)(permissions.Value - 1);
					// Writes and saves only when the selector differs from the stored flag or
					// value. A network player's slot is passed along with the gamer; a bare gamer
					// has no slot.
					if(defined != isDefined || perms != newPerms)
					{
						if(!usingGamer)
						{
							if(!isDefined)
							{
								StageScript.Instance.FarmData.ClearPermissionsForPlayer(Gamer, player.slot);
							}
							else
							{
								StageScript.Instance.FarmData.SetPermissionsForPlayer(Gamer, player.slot, newPerms);
							}
						}
						else
						{
							if(!isDefined)
							{
								StageScript.Instance.FarmData.ClearPermissionsForPlayer(Gamer);
							}
							else
							{
								StageScript.Instance.FarmData.SetPermissionsForPlayer(Gamer, newPerms);
							}
						}

						StageScript.Instance.FarmData.Save(false);
					}
				}
			}
		}

		base.ActionBack();
	}

	private void OnKickConfirm(bool confirm)
	{
		if(confirm)
		{
			if(player != null)
			{
				MilkNetworkManager.singleton.KickPlayer(player.slot);
			}
			
			// The panel stack is popped after a confirmed kick, even if the player is already
			// gone.
			PanelManager.Instance.Pop();
		}
	}

	private void OnBanConfirm(bool confirm)
	{
		if(confirm)
		{
			// A bare gamer is only added to the ban list. A network player is kicked first and
			// banned only if it has a gamer, and then the panel is popped.
			if(usingGamer)
			{
				FarmManager.Instance.BanPlayer(Gamer);
			}
			else
			{
				if(player != null)
				{
					MilkNetworkManager.singleton.KickPlayer(player.slot);

					if(player.HasGamer)
					{
						FarmManager.Instance.BanPlayer(player.Gamer);
					}
				}

				PanelManager.Instance.Pop();
			}
		}
	}
}
