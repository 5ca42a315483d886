/*
 * Hooks one local player's rig of child components (audio listener, camera, tile selection, tile
 * icons, night fairy) to that player. In split-screen it also gives the camera its share of the
 * screen through GetViewport. SetPlayer must run first, because OnSettingsChanged reuses the
 * stored player to recompute the viewport.
 */
using Config;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

class LocalPlayerItemsBehaviour : MonoBehaviour
{
    private LocalPlayerScript localPlayer;
    private AudioListener listener;

    public void SetPlayer(LocalPlayerScript player)
    {
        localPlayer = player;

        listener = GetComponentInChildren<AudioListener>(true);
        // Only the stage's main local player keeps an enabled listener. Other players' listener
        // objects are registered with AudioUtils as extra listener transforms.
        if (player != StageScript.Instance.LocalPlayer)
        {
            listener.enabled = false;

            AudioUtils.AddListenerTransform(listener.gameObject);
        }
        else
            AudioUtils.SetListener(listener);

        var camera = GetComponentInChildren<CameraScript>();
        camera.SetPlayer(player);
        var cameraCompoennt = camera.GetComponent<Camera>();
        // Clears the bit of the first player-specific layer, then turns on the layer offset by
        // this player's split-screen slot; slot 2 turns on LayerPlayerSpecific0 + 2.
        cameraCompoennt.cullingMask &= ~(1 << (GameGlobals.LayerPlayerSpecific0));
        cameraCompoennt.cullingMask |= 1 << (GameGlobals.LayerPlayerSpecific0 + player.PlayerSelection.SplitScreenSlot);

        var selectedTiles = GetComponentInChildren<SelectedTiles>();
        selectedTiles.SetPlayer(player);

        // set viewport
        int count = StageScript.Instance.LocalPlayers.Count;
        // With a single local player, the camera's viewport is left untouched.
        if (count > 1)
        {
            int index = StageScript.Instance.LocalPlayers.IndexOf(player);
            var viewport = GetViewport(index, count);

            camera.SetViewport(viewport);

            var postProcessLayer = cameraCompoennt.GetComponent<PostProcessVolume>();
            // Only the first player's camera keeps its PostProcessVolume; the component is
            // destroyed on every other player's camera.
            if (index != 0)
                Destroy(postProcessLayer);
        }

        var tileIcons = GetComponentInChildren<FarmTileIconDisplayer>();
        if (tileIcons != null)
            tileIcons.SetPlayer(player, cameraCompoennt);

        var fairy = GetComponentInChildren<PlayerNightFairy>();
        if (fairy != null)
            fairy.SetPlayer(player);
    }

    // called via message when settigns are changed
    public void OnSettingsChanged()
    {
        var camera = GetComponentInChildren<CameraScript>();

        int count = StageScript.Instance.LocalPlayers.Count;
        if (count > 1)
        {
            int index = StageScript.Instance.LocalPlayers.IndexOf(localPlayer);

            var viewport = GetViewport(index, count);
            camera.SetViewport(viewport);
        }
    }


    /// <summary>
    /// Returns a normalized viewport rect, with its origin at the bottom-left, for player index
    /// among count players. Counts other than 2, 3 or 4 fall through and return an empty rect.
    /// </summary>
    private Rect GetViewport(int index, int count)
    {
        Rect viewport = new Rect();
        switch (count)
        {
            // two players can use vertical or horizontal split
            case 2:
                // Any mode other than Vertical takes the horizontal layout through the default
                // label.
                var splitMode = GameConfig.GameConfigSection.SplitScreenMode;
                switch (splitMode)
                {
                    case GameConfigSection.SplitScreenModes.Horizontal:
                    default:
                        viewport.size = new Vector2(1, 0.5f);
                        // Player 0 takes the top half and the other player the bottom half.
                        viewport.position = new Vector2(0f, index == 0 ? 0.5f : 0f);
                        break;
                    case GameConfigSection.SplitScreenModes.Vertical:
                        viewport.size = new Vector2(0.5f, 1f);
                        viewport.position = new Vector2(index == 0 ? 0f : 0.5f, 0f);
                        break;
                }
                break;
            // three players have top and split bottom
            case 3:
                // Index 0 spans the top half, index 1 takes the bottom-left quarter and any other
                // index the bottom-right quarter.
                if (index == 0)
                {
                    viewport.size = new Vector2(1f, 0.5f);
                    viewport.position = new Vector2(0f, 0.5f);
                }
                else
                {
                    viewport.size = new Vector2(0.5f, 0.5f);
                    viewport.position = new Vector2(
                        index == 1 ? 0f : 0.5f,
                        0f);
                }
                break;
            // four players have a 2x2 grid
            case 4:
                viewport.size = new Vector2(0.5f, 0.5f);
                // The column comes from index parity and the row from index / 2: index 3 gives x
                // 0.5, y 0, the bottom-right cell.
                viewport.position = new Vector2(
                    index % 2 == 0 ? 0f : 0.5f,
                    index / 2 == 0 ? 0.5f : 0f);
                break;
        }
        return viewport;
    }
}
