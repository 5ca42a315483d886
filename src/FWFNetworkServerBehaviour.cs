/*
 * Runs on the server. Once it starts, a coroutine wakes every 20 real-time seconds and copies the
 * farm data into the session's properties. It stops for good when the network manager is gone or
 * this peer is not the host.
 */
using System.Collections;
using Logic.Farm;
using Logic.Mode;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

internal class FWFNetworkServerBehaviour : NetworkBehaviour
{
    public override void OnStartServer()
    {
        base.OnStartServer();
        this.StartCoroutine(UpdateProperties());
    }

    private IEnumerator UpdateProperties()
    {
        while (true)
        {
            // WaitForSecondsRealtime ignores Time.timeScale, so pausing or slowing the game does
            // not stretch the interval.
            yield return new WaitForSecondsRealtime(20f);
            if (MilkNetworkManager.singleton == null)
                yield break;
            if (!MilkNetworkManager.singleton.IsHost)
                yield break;
            // A missing session, stage or farm only skips this round; the loop tries again after
            // the next wait.
            if (MilkNetworkManager.singleton.Session == null)
                continue;
            if (!BaseStageScript.HasInstance)
                continue;
            if (StageScript.Instance.FarmData == null)
                continue;
            StageScript.Instance.FarmData.FillSessionProperties(MilkNetworkManager.singleton.Session.SessionProperties);
        }
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool flag = default(bool);
        return flag;
    }
}
