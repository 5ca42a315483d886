/*
 * Keeps one night fairy following the local player while it is night and the player is outdoors.
 * Entering a house destroys the fairy. When night ends, the fairy's target is cleared and the
 * reference is dropped without destroying it, so a new fairy is spawned the next night.
 */
using UnityEngine;

class PlayerNightFairy : MonoBehaviour
{
    public GameObject FairyPrefab;

    NightFairy fairyInstance;

    LocalPlayerScript localPlayer;

    public void SetPlayer(LocalPlayerScript player)
    {
        localPlayer = player;
    }

    private void LateUpdate()
    {
        if(localPlayer == null) { return; }
        
        var isInHouse = localPlayer.IsInHouse;
        if (fairyInstance != null && isInHouse)
        {
            Destroy(fairyInstance.gameObject);
            fairyInstance = null;
        }
        else if (WeatherScript.Instance.IsNight && fairyInstance == null && !isInHouse)
        {
            // Spawns the fairy 30 units above the player.
            GameObject fairy = GameObject.Instantiate(FairyPrefab, localPlayer.transform.position + new Vector3(0, 30, 0), Quaternion.identity);
            fairyInstance = fairy.GetComponent<NightFairy>();
            fairyInstance.Target = localPlayer.transform;
        }
        else if (!WeatherScript.Instance.IsNight && fairyInstance != null)
        {
            fairyInstance.Target = null;
            fairyInstance = null;
        }
    }
}
