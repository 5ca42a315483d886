using System.Collections;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Lorrevia.WishAPI.Session;
using UnityEngine;

/// <summary>
/// The network status panel: hosts the chosen farm online, or joins a found one and waits for its
/// host to send the farm, then loads the stage. Any failure returns to the menu with a message.
/// </summary>
public class NetworkMenuScript : MilkPanel
{
    public enum Mode
    {
        Public,
        Private
    }

    public const string NetworkManagerPrefab = "Network/NetworkManager";
    private const int NetworkVersion = 126;

    public float JoinTimeout = 30f;

    private Mode mode;
    private IAvailableSession joinSession;

    public void SetMode(Mode mode)
    {
        this.mode = mode;
    }

    public void SetJoinGame(IAvailableSession session)
    {
        joinSession = session;
    }

    public override void Start()
    {
        base.Start();
        StartCoroutine(joinSession != null ? Join() : Host());
    }

    private static FarmWithFriendsGameData GameData => GameManager.GetGameData<FarmWithFriendsGameData>();

    private static List<ISignedInGamer> Gamers => new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value) };

    /// <summary>
    /// The game's network logic listens to the manager from before it starts.
    /// </summary>
    private static MilkNetworkManager GoOnline()
    {
        if (MilkNetworkManager.singleton == null)
        {
            Instantiate(Resources.Load<GameObject>(NetworkManagerPrefab));
        }
        GameData.StartOnline(MilkNetworkManager.singleton);
        return MilkNetworkManager.singleton;
    }

    private IEnumerator Host()
    {
        // The farm's banned players are refused as they join; the list is the farm's own, so a ban made while hosting holds too.
        GoOnline().SetBannedPlayers(FarmManager.Instance.BannedPlayers);

        var properties = NetworkInterface.Instance.CreateSessionProperties();
        // Searches list only sessions with the game's version key, so a private farm leaves it out
        // and is not offered to strangers.
        if (mode == Mode.Public)
        {
            properties[(int)SessionProperty.WISH_KEY] = NetworkVersion;
        }
        // The farm's level, permissions and money go with it, as searches filter and list them.
        ((LocalFarmHeader)GameData.Farm).FillSessionProperties(properties);

        var created = new Future<ISession>();
        yield return NetworkInterface.Instance.Create(SessionType.Remotely, Gamers, GameGlobals.MaxPlayerCount, properties, created);
        if (created.Value == null)
        {
            Fail();
            yield break;
        }

        LoadStage();
    }

    private IEnumerator Join()
    {
        GoOnline();

        var joined = new Future<ISession, SessionJoinError>();
        yield return NetworkInterface.Instance.Join(joinSession, Gamers, joined);
        if (joined.Value == null)
        {
            Fail();
            yield break;
        }

        // The host sends its farm and players; the network logic then sets them as the game's farm.
        // A client that stopped (refused by the host, or the connection lost) gets no farm.
        float deadline = Time.realtimeSinceStartup + JoinTimeout;
        while (!(GameData.Farm is RemoteFarmHeader farm && farm.Success))
        {
            if (!MilkNetworkManager.singleton.IsStarted || Time.realtimeSinceStartup > deadline)
            {
                Fail();
                yield break;
            }
            yield return null;
        }

        LoadStage();
    }

    private void LoadStage()
    {
        GameManager.PrepareNextRound();
        GameManager.GetCurrentRound<FarmWithFriendsGameRound>().PrepareStage();

        StageLoader.LoadSection = StageLoader.Sections.Stage;
        PanelManager.Instance.Switch("UI/Menu/Loading", false);
    }

    private void Fail()
    {
        GameData.StopOnline();
        PanelManager.Instance.Pop();
        PanelManager.Instance.ShowMessageBox(Localization.Get("ConnectionErrorTitle"), Localization.Get("ConnectionErrorText"));
    }
}
