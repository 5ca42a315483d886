/*
 * Enables and disables registered items by their position on a square grid, keeping active only
 * the cells near one or more reference transforms. Items are grouped by cell in a dictionary.
 * Update runs at most UpdateRate times a second and recomputes each reference's cell range. Cells
 * that fall out of every range are disabled at once, and enables for newly covered cells are
 * queued. The queue is drained at most MaxActivationsPerFrame entries per frame, and an item's
 * queued entry is dropped whenever the item is disabled or removed.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

public class AutoDisabler : MonoBehaviour {
	/// <summary>
	/// The grid calls SetEnabled with the cell's state when an item is added and whenever its cell
	/// changes state.
	/// </summary>
	public interface IAutoDisable{
		void SetEnabled(bool value);
	}

	private class TransformData{
		public Int2 MinHash;
		public Int2 MaxHash;
		public Transform RefTransform;

		public TransformData (Transform refTransform)
		{
			RefTransform = refTransform;
			// Min (1,1) above max (0,0) forms an empty range, so on the first Update the loops
			// over the previous range run zero times.
			MinHash = Int2.One;
			MaxHash = Int2.Zero;
		}
	}
	TransformData[] transformsData = new TransformData[0];
	
	Dictionary<Int2, HashList> hashList = new Dictionary<Int2, HashList>(25);
	List<Int2> activeHashes = new List<Int2>();
	private float lastUpdate;

	float updateEvery{get{return 1f/UpdateRate;}}
	public int GridSize = 10;
	public float EnableRadius = 50f;
	public float UpdateRate = 60;
	public int MaxActivationsPerFrame = 100;
	private class HashList
	{
		public List<IAutoDisable> Items;
		public bool Enabled;

		public HashList()
		{
			Items = new List<IAutoDisable>(8);
			Enabled = false;
		}
	}


	public void SetRefTransforms(List<Transform> transforms)
	{
		// Replacing the references drops their ranges, so every active cell is turned off and the
		// next range check re-enables what the new references cover.
		transformsData = new TransformData[transforms.Count];
		for (int i = 0; i < transforms.Count; i++) {
			transformsData[i] = new TransformData(transforms[i]);
		}
		DisableAllActiveHashes();
	}
	public void SetRefTransform(Transform transform)
	{
		transformsData = new TransformData[1];
		transformsData[0] = new TransformData(transform);
		DisableAllActiveHashes();
	}

	void DisableAllActiveHashes()
	{
		foreach (var hash in activeHashes) {
			HashList hl;
			if (hashList.TryGetValue(hash, out hl)) {
				foreach (var item in hl.Items) {
					item.SetEnabled(false);
					Dequeue(item);
				}
				hl.Enabled = false;
			}
		}
		activeHashes.Clear();
	}

	void Start () {
		
	}

	public void AddItem(Vector3 position, IAutoDisable behaviour)
	{
		lock (this) {
            var hash = GetHash(position);
            bool original;
            var hl = GetList(hash, out original);
            if (hl.Items == null) {
                hl.Items = new List<IAutoDisable>(8);
            }

            hl.Items.Add(behaviour);

            // A newly created cell takes its state from whether any reference's current range
            // covers it; an item added to an existing cell copies that cell's Enabled flag.
            if (original) {
                bool enable = false;
                for (int i = 0; i < transformsData.Length; i++) {
                    if (GameMath.InsideBounds(transformsData[i].MinHash, transformsData[i].MaxHash, hash)) {
                        enable = true;
						break;
                    }
                }

                hl.Enabled = enable;
                if (enable) {
                    activeHashes.Add(hash);
                }
                behaviour.SetEnabled(enable);
            }
            else {
                behaviour.SetEnabled(hl.Enabled);
            }
        }
	}

	public void RemoveItem(Vector3 position, IAutoDisable behavior)
	{
        lock (this) {
            var hash = GetHash(position);
            var hl = GetList(hash);

            if (hl != null && hl.Items != null) {
                if (hl.Items.Count > 0) {
                    hl.Items.Remove(behavior);
                }

                // An emptied cell is removed from both the dictionary and the active list, so a
                // later add recreates it and works out its state again.
                if (hl.Items.Count == 0) {
                    hashList.Remove(hash);
                    activeHashes.Remove(hash);
                }
            }

            // Any queued entry for the item is cancelled, even if the item was not found in the
            // cell.
            Dequeue(behavior);
        }
	}

	public void MoveItem(Vector3 prevPosition, Vector3 newPosition, IAutoDisable behavior)
	{
		// The item is filed again under its new position, even when both positions fall in the
		// same cell.
		RemoveItem(prevPosition, behavior);
		AddItem(newPosition, behavior);
	}


	private HashList GetList(Int2 hash, out bool created)
	{
		created = false;
		HashList hl;
		if (!hashList.TryGetValue(hash, out hl)) {
			hl = new HashList();
			hashList.Add(hash, hl);
			created = true;
		} 
		return hl;
	}

	private HashList GetList(Int2 hash, bool create = false)
	{
		HashList hl;
		if (!hashList.TryGetValue(hash, out hl)) {
			if (create)
			{
				hl = new HashList();
				hashList.Add(hash, hl);
			}
		} 
		return hl;
	}

	/// <summary>
	/// Example with GridSize 10: x -5 gives floor(-0.5) = -1 and z 25 gives 2, so the cell is (-1,
	/// 2); flooring keeps small negative coordinates out of cell 0.
	/// </summary>
	Int2 GetHash(Vector3 position)
	{
		return new Int2(
			Mathf.FloorToInt(position.x / GridSize),
			Mathf.FloorToInt(position.z / GridSize));
	}

	private struct QueueItem{
		public IAutoDisable Item;
		public bool Enable;

		public QueueItem(IAutoDisable item, bool enable)
		{
			Item = item;
			Enable = enable;
		}
	}
	List<QueueItem> pendingUpdates = new List<QueueItem>(100);

	public void Update () {
		// Real time is used, so the throttle keeps running when game time is scaled or paused.
		float time = Time.realtimeSinceStartup;
		if (time - lastUpdate >= updateEvery) {
			lastUpdate = time;

			for (int tindex = 0, tlen =  transformsData.Length;  tindex < tlen; tindex ++) {
                var td = transformsData[tindex];
                var refPosition = td.RefTransform.position;
				// Example: with EnableRadius 50, GridSize 10 and a reference at x = z = 5, the
				// cells run from -5 to 5 on each axis, an 11 by 11 block.
				var minhash = GetHash(refPosition + new Vector3(-EnableRadius, 0,-EnableRadius));
				var maxhash = GetHash(refPosition + new Vector3(EnableRadius, 0, EnableRadius));

				var prevMinhash = td.MinHash;
				var prevMaxhash = td.MaxHash;

				if (minhash != prevMinhash || maxhash != prevMaxhash) {
					//disable items in prev range
					td.MinHash = minhash;
					td.MaxHash = maxhash;


                    for (int i = prevMinhash.x; i <= prevMaxhash.x; i++) {
					    for (int j = prevMinhash.y; j <= prevMaxhash.y; j++) {
						    var hash = new Int2(i, j);
						    HashList hl;


                            // A cell from the old range is disabled only if no reference's new
                            // range still covers it, because the ranges were already updated
                            // above.
                            if (!CheckBounds(hash) && hashList.TryGetValue(hash, out hl)) {
                                hl.Enabled = false;
                                activeHashes.Remove(hash);
                                for (int k = 0, klen = hl.Items.Count; k < klen; k++) {
                                    var item = hl.Items[k];
                                    item.SetEnabled(false);
                                    Dequeue(item);
                                }
                            }
                        }
                    }

                    //enable items in curr range

                    for (int i = minhash.x; i <= maxhash.x; i++) {
					    for (int j = minhash.y; j <= maxhash.y; j++) {
						    var hash = new Int2(i,j);

						    HashList hl;
						    // Only cells that are not already enabled are queued, so cells kept by
						    // overlap or by another reference are not queued again.
						    if (hashList.TryGetValue(hash, out hl) && !hl.Enabled)
						    {
							    hl.Enabled = true;
							    activeHashes.Add(hash);
							    for (int k = 0, klen = hl.Items.Count; k < klen; k++) {
								    var item = hl.Items[k];
								    Enqueue(item, true);
							    }
						    }
					    }
				    }
				}
			}
		}


		// Enables are spread over frames: with 250 queued and a cap of 100, this frame handles the
		// first 100 and the rest wait.
		int toProcess = Math.Min(MaxActivationsPerFrame, pendingUpdates.Count);

		for (int i = 0; i < toProcess; i ++) {
			var item = pendingUpdates[i];
			if (item.Item != null){
				item.Item.SetEnabled(item.Enable);
			}
		}
		
		pendingUpdates.RemoveRange(0, toProcess);
	}

	bool CheckBounds(Int2 hash) {
		for (int i = 0, len = transformsData.Length; i < len; i ++) {
			var td = transformsData[i];
			if (GameMath.InsideBounds(td.MinHash, td.MaxHash, hash))
				return true;
		}
		return false;
	}

	
	void Dequeue(IAutoDisable mb)
	{
		for (int i = 0, count = pendingUpdates.Count; i < count; i++) {
			if (pendingUpdates[i].Item == mb) {
				// The match is swapped with the last entry before removal, so the queue order
				// changes.
				pendingUpdates[i] = pendingUpdates[count-1];
				pendingUpdates.RemoveAt(count-1);
				return;
			}
		}
	}

	void Enqueue(IAutoDisable mb, bool enable)
	{
		// An item that is already queued has its flag overwritten instead of being queued twice.
		for (int i = 0, count = pendingUpdates.Count; i < count; i++) {
			var item = pendingUpdates[i];
			if (item.Item == mb) {
				item.Enable = enable;
				pendingUpdates[i] = item;
				return;
			}
		}

		pendingUpdates.Add(new QueueItem(mb, enable));
	}
}
