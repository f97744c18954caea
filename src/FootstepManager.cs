using System.Collections.Generic;
using Priority_Queue;
using TalGameCommon.Data;
using TalGameCommon.Data.Map;
using UnityEngine;

/// <summary>
///     Class for managing footsteps:
///     - Receiving messages from game logic
///     - Managing prefabs and their position
///     - Apply the biome's footstep color
/// </summary>
public class FootstepManager : UKUnitySingletonManuallyCreated<FootstepManager>
{
    /// <summary>
    ///     The biome to find the footstep color in.
    /// </summary>
    public AssetBiomeDb AssetBiomeDb;

    /// <summary>
    /// Upper bound on live footsteps; the effective cap is the smaller of this and
    /// HARD_FOOTSTEP_MAX, so values above 1000 have no further effect.
    /// </summary>
    public int MaxSpawnedFootsteps = 100;

    /// <summary>
    ///     Breakout of any loop to prevent excessive loops or general abuse.
    /// </summary>
    public const int HARD_FOOTSTEP_MAX = 1000;

    /// <summary>
    ///     List of pairs of footsteps, associated with skills names.
    /// </summary>
    public List<PairOfFoots> PairOfFootsList;

    /// <summary>
    /// Maps a pair name to its position in PairOfFootsList; only valid after RebuildIndex and stale
    /// if the list is edited later. A duplicate name keeps the last index.
    /// </summary>
    private readonly Dictionary<string, int> pairOfFootsListIndex = new Dictionary<string, int>();
    /// <summary>
    /// Ids of footsteps currently alive, so the same id is never spawned twice while its first
    /// instance is still active.
    /// </summary>
    private readonly HashSet<uint> activeIds = new HashSet<uint>();

    /// <summary>
    /// Oldest-first queue of live footsteps keyed by tick of birth; its capacity matches the hard
    /// maximum so the trimming loop in SpawnStep keeps it from overflowing.
    /// </summary>
    private HeapPriorityQueue<Node> prioQueue = new HeapPriorityQueue<Node>(HARD_FOOTSTEP_MAX);

    /// <summary>
    /// Queue entry linking a priority slot back to the footstep that owns it.
    /// </summary>
    public class Node : PriorityQueueNode
    {
        public FootstepDestroyer FootstepDestroyer;

        public Node(FootstepDestroyer fd)
        {
            FootstepDestroyer = fd;
        }
    }

    /// <summary>
    ///     Unity start.
    /// </summary>
    private void Start()
    {
        RebuildIndex();
    }

    /// <summary>
    /// Runs once at Start, so spawning before Start, or with a name not in the list, throws on the
    /// dictionary lookup.
    /// </summary>
    private void RebuildIndex()
    {
        pairOfFootsListIndex.Clear();
        for (int i = 0; i < PairOfFootsList.Count; i++)
        {
            pairOfFootsListIndex[PairOfFootsList[i].Name] = i;
        }
    }

    /// <summary>
    ///     Spawn a new step.
    /// </summary>
    public void SpawnStep(uint id, int tickOfBirth, string name, Vector3 position, float initalAlpha, float duration, bool isLeft, Vector3 direction)
    {
        // Repeated spawn messages for an id that is still alive are ignored.
        if (activeIds.Contains(id))
        {
            return;
        }

        activeIds.Add(id);
        // Retrieve the pair of prefabs registered for this string key
        PairOfFoots pair = PairOfFootsList[pairOfFootsListIndex[name]];
        List<GameObject> list = (isLeft ? pair.PrefabsLeft : pair.PrefabsRight);
        GameObject p = UKRandomHelper.PickRandom(list);
        GameObject go = UKObjectRecycler.Instance.GetObject(p);
        Transform t = go.transform;
        t.parent = CachedTransform; //Groups all footsteps in one object
        t.position = position;
        // Only the yaw of the walking direction is kept, so footsteps stay flat on slopes. A zero
        // direction gives a zero rotation.
        float angle = Quaternion.LookRotation(direction).eulerAngles.y;
        t.rotation = Quaternion.Euler(0.0f, angle, 0.0f);

        // Then find the FootstepDestroyer script. This Destroy script manages Destroy time, and is what destroys the gameObject after a certain time.
        FootstepDestroyer fd = go.GetComponent<FootstepDestroyer>();
        fd.Lifetime = duration;
        fd.InitialAlpha = initalAlpha;
        fd.Id = id;
        fd.Node = new Node(fd);

        // Outside any zone the footstep keeps whatever biomeColor the recycled object already had.
        Zone currentZone = MapCurrent.Instance.GetZoneAt(position);
        if (currentZone != null)
        {
            AssetBiome biome = AssetBiomeDb.FindByType(currentZone.Biome);
            fd.biomeColor = biome.FootstepSettings.Color;
        }

        // Initialize fade process and auto-destroy step
        fd.Init();

        // Lower tick means older, so Dequeue removes the oldest footsteps first. With a cap of
        // 100, the 101st spawn evicts the earliest one.
        while (prioQueue.Count > 0 && prioQueue.Count >= Mathf.Min(HARD_FOOTSTEP_MAX, MaxSpawnedFootsteps))
        {
            // ManuallyRemove is expected to call back into OnRemoveFootstep, which drops the id.
            // The node has already left the queue at this point.
            FootstepDestroyer fd2 = prioQueue.Dequeue().FootstepDestroyer;
            if (fd2 != null)
            {
                fd2.Node = null;
                fd2.ManuallyRemove();
            }
        }
        prioQueue.Enqueue(fd.Node, tickOfBirth);
    }

    /// <summary>
    /// Called when a footstep goes away, whether it expired or was evicted; frees its id for reuse
    /// and takes its node out of the queue.
    /// </summary>
    public void OnRemoveFootstep(FootstepDestroyer fd)
    {
        activeIds.Remove(fd.Id);
        if (fd.Node != null)
        {
            prioQueue.Remove(fd.Node);
        }
        fd.Node = null;
    }

    /// <summary>
    /// Serializable so the name and prefab lists can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public struct PairOfFoots
    {
        public string Name;
        public List<GameObject> PrefabsLeft;
        public List<GameObject> PrefabsRight;
    }
}
