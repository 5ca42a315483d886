/*
 * Ties a building object to a networked transform: in an online game the host, on Start, has the
 * current round's network logic spawn a farm transform tagged with this building's id, and on
 * destroy asks that logic to despawn the object again.
 */
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using UnityEngine.Networking;

public class FarmNetworkView : MonoBehaviour
{
    private Rigidbody rigidBody;
    private GameObject networkViewGO;

    public Rigidbody RigidBody { get { return rigidBody; } }

    void Awake()
    {
        rigidBody = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Reads the id from the nearest BaseBuildingView at or above this object, so one must exist
    /// with BaseBuilding set.
    /// </summary>
    public uint BuildingId {
        get {
            return this.GetComponentInParent<BaseBuildingView>().BaseBuilding.Id;
        }
    }

    void Start() {
        if (BaseStageScript.HasInstance && StageScript.Instance.IsOnline && StageScript.Instance.IsHost && GetComponentInParent<BaseBuildingView>().BaseBuilding != null) {
            networkViewGO = GameManager.GetCurrentRound<Logic.Mode.FarmWithFriendsGameRound>().GameData.NetworkLogic.SpawnNetworkView(this);
        }
    }

    void OnDestroy() {
        if (networkViewGO != null && BaseStageScript.HasInstance && StageScript.Instance.IsOnline && StageScript.Instance.IsHost) {
            var round = GameManager.GetCurrentRound<Logic.Mode.FarmWithFriendsGameRound>();
            if (round != null && round.GameData != null && round.GameData.NetworkLogic != null) {
                round.GameData.NetworkLogic.DestroyNetworkView(networkViewGO);
            }
        }
    }

    public void SetPosition(Vector3 position) {
        transform.position = position;
    }
}
