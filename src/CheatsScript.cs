/*
 * Debug shortcuts for a running farm scene, typed as letter sequences on the keyboard. Update
 * keeps the last ten typed characters and starts an action when they end in a known word: one word
 * toggles the UI camera and the farm tile icons, another advances the farm by a fixed tick count.
 * RandomizeFarm raises the farm's level, adds money and fills one chunk with random placements. A
 * static counter makes each call move to the next chunk.
 */
using System.Collections.Generic;
using Logic;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;

public class CheatsScript : MonoBehaviour
{
    /// <summary>
    /// The counter is static, so it is shared by all instances and survives between calls.
    /// RandomizeFarm turns it into chunk coordinates.
    /// </summary>
    static int randomChunk = 0;
    string lastInput = string.Empty;

    private void Awake ()
    {
        // The component removes itself from its GameObject during Awake. Unity does not call
        // Update on a destroyed component.
        DestroyImmediate(this);
    }

    void Update ()
    {
        if (Input.inputString.Length > 0)
        {
            // Keystrokes are lowercased so that the matching in the lines below ignores case.
            lastInput += Input.inputString.ToLower();
            if (lastInput.Length > 10)
            {
                // Trims the buffer from the front to its last ten characters; a 12-character
                // buffer loses its first 2. Both trigger words are ten characters or shorter, so
                // they fit in the buffer.
                lastInput = lastInput.Remove(0, lastInput.Length - 10);
            }

            if (lastInput.EndsWith("ravpic"))
            {
                Ravpic();
            }
            else
            if (lastInput.EndsWith("timeskip"))
            {
                // Calls FarmData.Tick(300) directly on the current stage's farm data.
                StageScript.Instance.FarmData.Tick(300);
            }
        }
    }

    private void Ravpic ()
    {
        // Each step is guarded, so the toggle still works when only one of the UI camera or the
        // tile icon displayer exists.
        Camera ui_camera = PanelManager.Instance.UICamera;
        if (ui_camera != null)
        {
            ui_camera.enabled = !ui_camera.enabled;
        }

        FarmTileIconDisplayer tile_icons = SceneUtils.GetComponentInChildren<FarmTileIconDisplayer>(StageScript.Instance.gameObject, true);
        if (tile_icons)
        {
            // Flips the icon displayer's own active flag, so a second trigger restores the
            // previous state.
            tile_icons.gameObject.SetActive(!tile_icons.gameObject.activeSelf);
        }
    }

    private void RandomizeFarm ()
    {
        FarmData farm_data = StageScript.Instance.FarmData;

        // The loop counter starts at the current level and goes up to 200, and each pass grants
        // exactly the XP needed for the next level. Starting at level 150, that is 50 grants. At
        // 200 or above, nothing is granted.
        for (uint i = farm_data.Experience.Level; i < 200; i++)
        {
            farm_data.EarnXp(StageScript.Instance.FarmData.Experience.ExperienceToNextLevel, null, false);
        }

        farm_data.EarnMoney(new FarmMoney(10000000, 10000000, 10000000, 0), null);

        FailedActionReason fail_reason;
        // Walks chunks row by row and wraps around. If FarmChunkSize were 4×3, a counter of 5
        // would give (1,1) and a counter of 12 would wrap to (0,0).
        int x = (randomChunk % GameGlobals.FarmChunkSize.x);
        int y = (randomChunk / GameGlobals.FarmChunkSize.x) % GameGlobals.FarmChunkSize.y;
        randomChunk++;

        FarmChunk chunk = farm_data.GetChunk(new Int2(x, y));
        // The failure reason is not checked, so tiles are still filled even if the unlock fails.
        farm_data.UnlockChunk(StageScript.Instance.LocalPlayer, chunk, out fail_reason);

        for (int i = 0; i < GameGlobals.ChunkSize.x; i++)
        {
            for (int j = 0; j < GameGlobals.ChunkSize.y; j++)
            {
                FarmTile tile = chunk.GetTile(new Int2(i, j));
                if (tile == null)
                {
                    continue;
                }

                // Each tile gets one of six outcomes with equal odds. Only crops are plowed first,
                // and buildings and decorations also get a random last argument from 0 to 3.
                switch (GameMath.Random.Next(6))
                {
                    case 0:
                        farm_data.Work(StageScript.Instance.LocalPlayer, true, tile, WorkType.Plow, out fail_reason, null, -1);
                        farm_data.Work(StageScript.Instance.LocalPlayer, true, tile, WorkType.Place, out fail_reason,
                            GameMath.PickOne(ShopManager.GetFarmItemList(ShopItemType.Crop)), -1);
                        break;
                    case 1:
                        farm_data.Work(StageScript.Instance.LocalPlayer, true, tile, WorkType.Place, out fail_reason,
                            GameMath.PickOne(ShopManager.GetFarmItemList(ShopItemType.Tree)), -1);
                        break;
                    case 2:
                        farm_data.Work(StageScript.Instance.LocalPlayer, true, tile, WorkType.Place, out fail_reason,
                            GameMath.PickOne(ShopManager.GetFarmItemList(ShopItemType.Animal)), -1);
                        break;
                    case 3:
                        farm_data.Work(StageScript.Instance.LocalPlayer, true, tile, WorkType.Place, out fail_reason,
                            GameMath.PickOne(ShopManager.GetFarmItemList(ShopItemType.Pond)), -1);
                        break;
                    case 4:
                        farm_data.Work(StageScript.Instance.LocalPlayer, true, tile, WorkType.Place, out fail_reason,
                            GameMath.PickOne(ShopManager.GetFarmItemList(ShopItemType.Building)), GameMath.Random.Next(4));
                        break;
                    case 5:
                        farm_data.Work(StageScript.Instance.LocalPlayer, true, tile, WorkType.Place, out fail_reason,
                            GameMath.PickOne(ShopManager.GetFarmItemList(ShopItemType.Decoration)), GameMath.Random.Next(4));
                        break;
                }

                // About one tile in eight also gets a fence, placed after the main item on that
                // same tile.
                if (GameMath.Random.Next(8) == 0)
                {
                    farm_data.Work(StageScript.Instance.LocalPlayer, true, tile, WorkType.Place, out fail_reason,
                        GameMath.PickOne(ShopManager.GetFarmItemList(ShopItemType.Fence)), GameMath.Random.Next(4));
                }
            }
        }
    }
}
