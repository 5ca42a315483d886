/*
 * Keeps one child active and deactivates all others at Start. The kept child is chosen from tile
 * position and yaw, so the same placement always keeps the same child.
 */
using Lorrevia.Utils;
using System.Collections.Generic;
using UnityEngine;

public class DestroyAllButOne : MonoBehaviour {

    public float tileSize = 2;

    private void Start() {
        // Nothing to destroy
        if (transform.childCount < 2)
            return;

        // Example with tileSize 2, position x=5, z=3 and yaw 90: x1=1, y1=2, index=93, plus
        // ceil(noise×10), then taken modulo the child count.
        int x1 = Mathf.FloorToInt(transform.position.z / tileSize);
        int y1 = Mathf.FloorToInt(transform.position.x / tileSize);
        int rot = (int)transform.rotation.eulerAngles.y;
        var index = y1 + x1 + rot;
        index += Mathf.CeilToInt(Mathf.PerlinNoise(y1 * 0.01f, rot * 0.01f) * 10);
        index = index % transform.childCount;
        // C# % keeps the sign of negative positions, so a negative remainder is clamped to child
        // 0.
        index = Mathf.Clamp(index, 0, transform.childCount - 1);

        var destroyList = new List<Transform>(transform.childCount - 1);
        for (int i = 0; i < transform.childCount; i++) {
            if (i == index)
                continue;
            destroyList.Add(transform.GetChild(i));
        }

        for (int i = 0; i < destroyList.Count; i++) {
            destroyList[i].gameObject.SetActive(false);
        }
    }
}
