/*
 * Drives a farm's simulation from Unity's frame loop. For a locally owned farm, Update turns
 * elapsed real time into whole ticks and advances the farm and the stage players. An online host
 * also broadcasts each tick count and, at times, the random seed, which receivers compare in
 * SanityCheck. The same loop throttles saves and backups and logs warnings that escalate when
 * ticks or saves fall behind, while guest farms only run a simpler save timer. Initialize must
 * come before any ticking, and Stop before disabling; a realtime coroutine unloads unused assets
 * every fifteen minutes.
 */
using UnityEngine;
using Lorrevia.Utils;
using Logic.Farm;
using System;
using System.Collections.Generic;

public class FarmScript : MonoBehaviour
{
    FarmDataView farmDataView;
    FarmData farmData;
    /// <summary>
    /// Starts true so Update does nothing until Start runs; Stop sets it back to true so OnDisable
    /// can tell an expected shutdown from an unexpected one.
    /// </summary>
    private bool stopped = true;
    /// <summary>
    /// Kept so that OnEnable can resume the same enumerator after the component was disabled and
    /// enabled again.
    /// </summary>
    private System.Collections.IEnumerator cleanupCoroutine = null;

    private float startLastSave = 0;
    private float lastSave = 0; // Unity time we last saved
    private float lastSaveAttempt = 0; // Unity time we last attempted a save
    private float lastBackup = 0; // Unity time we last copied the save files to backup
    /// <summary>
    /// lastTime is the real time of the previous timed Tick. accumulatedTicks holds elapsed seconds
    /// not yet consumed, one tick per second, so any fraction carries over to the next frame.
    /// </summary>
    private float lastTime = 0;
    private float accumulatedTicks = 0;

    /// <summary>
    /// These hold the highest warning level (0 to 3) already logged for a late save and for a late
    /// tick. Each level logs only once, and a field returns to 0 only when its delay drops below
    /// the lowest threshold.
    /// </summary>
    private int lastWarning = 0;
    private int lastTickWarning = 0;

    public FarmDataView FarmDataView
    {
        get { return farmDataView; }
    }

    public FarmData FarmData
    {
        get { return farmData; }
    }

    /// <summary>
    /// The view component is only added when not running as a dedicated server, so farmDataView
    /// stays null there, and Initialize guards its use with the same check.
    /// </summary>
    private void Awake()
    {
        if (GameInit.Instance.DedicatedServer == false)
        {
            farmDataView = SceneUtils.AddMissingComponent<FarmDataView>(gameObject);
        }
    }

    private void Start()
    {
        // Seeding lastTime here keeps the first timed Tick from counting the time before Start as
        // farm time.
        lastTime = Time.realtimeSinceStartup;
        stopped = false;

        cleanupCoroutine = Cleanup();
        StartCoroutine(cleanupCoroutine);
    }

    /// <summary>
    /// Must be called with the loaded farm before ticking can happen, because Update skips all work
    /// while farmData is null. It subscribes to building placement before spawning farmhands for
    /// the buildings that already exist.
    /// </summary>
    public void Initialize(FarmData farmData, int splitScreenSlots)
    {
        this.farmData = farmData;

        // Create farmhands on already placed buildings
        farmData.OnBuildingPlaced += FarmData_OnBuildingPlaced;
        SpawnFarmhands();

        if (GameInit.Instance.DedicatedServer == false)
        {
            farmDataView.Initialize(farmData, splitScreenSlots);
        }
        // All three timers start here, so the first autosave comes at least 60 seconds after
        // Initialize and the first backup at least 600 seconds after.
        startLastSave = lastSave = lastBackup = Time.realtimeSinceStartup;
    }

    public void SpawnFarmhands()
    {
        // Only Building instances carry a farmhand; other BaseBuilding kinds are skipped.
        foreach (var building in farmData.Buildings)
        {
            if (building is Logic.Farm.Buildings.Building)
            {
                ((Logic.Farm.Buildings.Building)building).LoadFarmhand();
            }
        }
    }

    /// <summary>
    /// The cast assumes obj is a Building. That holds here because in this class the handler is
    /// only subscribed in FarmData_OnBuildingPlaced, after that type check.
    /// </summary>
    private void Farmhand_OnRemoved(Logic.Farm.Buildings.BaseBuilding obj)
    {
        var building = obj as Logic.Farm.Buildings.Building;
        if ((building.Farmhand != null))
        {
            GameObject.Destroy(building.Farmhand.gameObject);
        }
    }

    private void FarmData_OnBuildingPlaced(Logic.Farm.Buildings.BaseBuilding obj)
    {
        if (obj is Logic.Farm.Buildings.Building)
        {
            ((Logic.Farm.Buildings.Building)obj).LoadFarmhand();
            obj.OnRemoved += Farmhand_OnRemoved;
        }
    }

    /// <summary>
    /// On the first enable, cleanupCoroutine is still null because OnEnable runs before Start, so
    /// nothing happens. On later enables, the same enumerator is resumed after a disable or
    /// StopAllCoroutines halted it.
    /// </summary>
    private void OnEnable()
    {
        if (cleanupCoroutine != null)
        {
            Debug.LogError("FarmScript.OnEnable() called, resuming Cleanup coroutine!");
            StartCoroutine(cleanupCoroutine);
        }
    }

    private void OnDisable()
    {
        if (stopped == false)
        {
            Debug.LogError("FarmScript.OnDisable() called without being stopped first!");
        }
    }

    /// <summary>
    /// Sets stopped before disabling so that OnDisable does not log an error, halts the cleanup
    /// coroutine, and makes Update return early from then on.
    /// </summary>
    public void Stop()
    {
        stopped = true;
        StopAllCoroutines();

        if (gameObject != null)
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Advances the farm data first, then each stage player, by the same tick count. The timed
    /// Tick(bool) calls this with the whole seconds it has accumulated.
    /// </summary>
    public void Tick(uint ticks)
    {
        farmData.Tick(ticks);
        // Tick players
        if (BaseStageScript.HasInstance)
        {
            foreach (var pl in StageScript.Instance.Players)
            {
                pl.Tick(ticks);
            }
        }
    }

    /// <summary>
    /// Does nothing before Initialize or when the seeds match. On a mismatch, it steps copies of
    /// both generators to find whether one seed reaches the other, logs the result, then forces the
    /// local generator to randSeed.
    /// </summary>
    public void SanityCheck(long randSeed)
    {
        if (farmData == null)
            return;
        if (farmData.FarmRandom.CurrentSeed != randSeed)
        {
            long serverSeed = randSeed;
            long clientSeed = farmData.FarmRandom.CurrentSeed;

            Lorrevia.Utils.FastRandom serverRand = new Lorrevia.Utils.FastRandom(serverSeed);
            Lorrevia.Utils.FastRandom clientRand = new Lorrevia.Utils.FastRandom(clientSeed);

            bool serverBehind = false;
            bool clientBehind = false;
            int loopIterations = 0;
            // Each pass advances both generators once and checks the randSeed side first, so a tie
            // goes to that branch. Example: if the local seed equals randSeed after two Next
            // calls, the loop stops at i = 1 and reports 2. With no match within 20 steps, the lag
            // is reported as undetermined.
            for (int i = 0; i < 20; i++)
            {
                serverRand.Next();
                clientRand.Next();
                if (serverRand.CurrentSeed == clientSeed)
                {
                    serverBehind = true;
                    loopIterations = i + 1;
                    break;
                }
                if (clientRand.CurrentSeed == serverSeed)
                {
                    clientBehind = true;
                    loopIterations = i + 1;
                    break;
                }
            }
            if (serverBehind)
            {
                Debug.LogError("Sanity check failed! Client was behind in random number generation by " + loopIterations);
            }
            else if (clientBehind)
            {
                Debug.LogError("Sanity check failed! Server was behind in random number generation by " + loopIterations);
            }
            else
            {
                Debug.LogError("Sanity check failed! Could not determine if client or server were behind");
            }
            // The reset happens in every mismatch case, so from here on both sides draw from the
            // same sequence.
            farmData.FarmRandom.Reinitialise(randSeed);
        }
    }

    /// <summary>
    /// Runs one last timed tick with exiting set: it still advances any whole elapsed seconds, but
    /// skips the network sends and the save.
    /// </summary>
    public void CheckTickBeforeExit()
    {
        Tick(true);
    }

    /// <summary>
    /// Adds the real seconds since the previous call and consumes the whole part as ticks. Example:
    /// with 0.7 carried over and dt = 0.5, the total is 1.2, so 1 tick runs and 0.2 remains.
    /// lastTime moves before the early-return checks, so time that passes during a return still
    /// accumulates.
    /// </summary>
    private void Tick(bool exiting = false)
    {
        // Deltatime in seconds
        float now = Time.realtimeSinceStartup;
        float dt = now - lastTime;
        accumulatedTicks += dt;
        lastTime = now;

        if (BaseStageScript.HasInstance == false)
        {
            Debug.LogError("StageScript has no instance!");
            return;
        }
        else if (farmData == null)
        {
            Debug.LogError("FarmData is null!");
            return;
        }

        // Tick FarmData
        uint ticksPassed = (uint)Math.Max(0, Mathf.FloorToInt(accumulatedTicks));

        if (ticksPassed >= 1)
        {
            // Subtracted before ticking so that an exception inside the tick does not replay the
            // same ticks on the next frame.
            accumulatedTicks -= ticksPassed;
            try
            {
                Tick(ticksPassed);
                // Only an online host broadcasts ticks, and never during the exit tick.
                if (exiting == false && StageScript.Instance.IsOnline && StageScript.Instance.IsHost)
                {
                    StageScript.Instance.NetworkLogic.SendTick(ticksPassed);
                    // Send random number seed every 60 ticks
                    if (farmData.WorldTicks % 60 == 0)
                    {
                        StageScript.Instance.NetworkLogic.SendSanityCheck(farmData.FarmRandom.CurrentSeed);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("FarmScript.Tick() Exception:" + e.Message + " " + e.StackTrace);
            }

            // No saves while exiting
            if (exiting == false)
            {
                // Attempt to save database
                try
                {
                    if (StageScript.Instance.BaseState == StageScript.BaseStageState.Playing)
                    {
                        if (farmData.IsLocal)
                        {
                            // Save
                            float time = Time.realtimeSinceStartup;
                            // After a success, saves run at most once per 60 seconds. Because
                            // lastSave only moves on success, failed or pending saves are retried
                            // no more often than every 5 seconds.
                            if ((time - lastSave > 60) && (time - lastSaveAttempt > 5))
                            {
                                lastSaveAttempt = time;
                                bool backup = false;
                                // When more than 600 seconds have passed since the last backup,
                                // this save also writes a backup and afterwards saves awards and
                                // stats. lastBackup advances as soon as the backup is chosen,
                                // whatever the save returns.
                                if (time - lastBackup > 600)
                                {
                                    backup = true;
                                    lastBackup = time;
                                }

                                // When a backup is due and the platform interface reports
                                // IsPatata, an error is logged and the farm is emptied for the
                                // local player before the save runs.
                                if (backup && Lorrevia.Game.Steam.SteamPlatformInterface.Instance.IsPatata)
                                {
                                    Debug.LogError("User integrity error!");
                                    FarmMoney money;
                                    FailedActionReason failReason;
                                    farmData.EmptyFarm(StageScript.Instance.LocalPlayer, true, out money, out failReason);
                                }

                                FarmData.SaveError err = farmData.Save(backup);
                                if (err == FarmData.SaveError.None)
                                {
                                    Debug.Log("Save time: " + time);
                                    lastSave = time;
                                }
                                else if (err == FarmData.SaveError.SavePending)
                                {
                                    // farmData.LastSave is compared in DateTime ticks, 10,000,000
                                    // per second. A pending time under half a second rounds to 0
                                    // and is not logged.
                                    float timeSpentSaving = (DateTime.Now.Ticks - farmData.LastSave) / 10000000.0f;
                                    int spentSeconds = Mathf.RoundToInt(timeSpentSaving);
                                    if (spentSeconds >= 1)
                                    {
                                        Debug.LogError("FarmData.Save() is still pending! Time spent saving: " + spentSeconds + "s - TaskManager pending tasks:" + Lorrevia.Game.Tasks.TaskManager.Instance.PendingTaskCount + " " + Lorrevia.Game.Tasks.TaskManager.Instance.DebugPendingTasks());
                                    }
                                }
                                else
                                {
                                    Debug.LogError("FarmData.Save() returned an error: " + err);
                                }
                                if (backup)
                                {
                                    Lorrevia.Game.Awards.AwardManager.Instance.Save();
                                    Lorrevia.Game.Stats.StatManager.Instance.Save();
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Tick called while Stage.Instance.BaseState is " + StageScript.Instance.BaseState);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("FarmScript.Tick() Save Exception:" + e.Message + " " + e.StackTrace);
                }
            }
        }
    }

    /// <summary>
    /// Used for farms not owned locally. No simulation runs here; while the stage is playing, the
    /// farm manager saves once a minute, and awards and stats are saved every ten minutes.
    /// </summary>
    void TickGuest()
    {
        // Save
        if (StageScript.Instance.BaseState == StageScript.BaseStageState.Playing)
        {
            float time = Time.realtimeSinceStartup;
            if (time - lastSave > 60)
            {
                Logic.Mode.FarmManager.Instance.Save(false);
                lastSave = Time.realtimeSinceStartup;
            }
            if (time - lastBackup > 600)
            {
                lastBackup = time;
                Lorrevia.Game.Awards.AwardManager.Instance.Save();
                Lorrevia.Game.Stats.StatManager.Instance.Save();
            }
        }
    }

    /// <summary>
    /// Loops until StopAllCoroutines ends it. WaitForSecondsRealtime keeps the interval independent
    /// of Time.timeScale.
    /// </summary>
    System.Collections.IEnumerator Cleanup()
    {
        while (true)
        {
            // Wait 15 minutes
            yield return new WaitForSecondsRealtime(15 * 60);

            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Guest farms go through TickGuest. Local farms tick and then check two delays, each
    /// escalating through three warning levels.
    /// </summary>
    private void Update()
    {
        if (stopped == true)
            return;

        if (farmData != null)
        {
            if (farmData.IsLocal == false)
            {
                TickGuest();
            }
            else
            {
                Tick();

                // Check time since we last saved
                float timeSinceLastSave = 0;
                // A LastSave of 0 leaves the delay at 0, which also clears the save warning level.
                if (farmData.LastSave != 0)
                {
                    timeSinceLastSave = (DateTime.Now.Ticks - farmData.LastSave) / 10000000.0f;
                }
                // After a timed Tick has consumed its whole ticks, accumulatedTicks is normally
                // below 1. In the shown code, a large value means Tick kept returning early, which
                // happens when the stage has no instance.
                float timeSinceTick = accumulatedTicks;
                // Levels only rise within one episode. At 70 seconds level 2 is logged once; going
                // past 120 logs level 3 and shows the farm error. Level 0 returns only once the
                // delay is back to 15 or less.
                if (timeSinceTick > 120)
                {
                    if (lastTickWarning < 3)
                    {
                        lastTickWarning = 3;
                        Debug.LogError("FarmScript: Tick() hasn't been called in 120 seconds! Did the coroutine stop? Stage state: " + StageScript.Instance.BaseState);
                        StageScript.Instance.ShowFarmError();
                    }
                }
                else if (timeSinceTick > 60)
                {
                    if (lastTickWarning < 2)
                    {
                        lastTickWarning = 2;
                        Debug.LogError("FarmScript: Tick() hasn't been called in 60 seconds! Did the coroutine stop? Stage state: " + StageScript.Instance.BaseState);
                    }
                }
                else if (timeSinceTick > 15)
                {
                    if (lastTickWarning < 1)
                    {
                        lastTickWarning = 1;
                        Debug.LogError("FarmScript: Tick() hasn't been called in 15 seconds! Did the coroutine stop? Stage state: " + StageScript.Instance.BaseState);
                    }
                }
                else
                {
                    lastTickWarning = 0;
                }
                // The same escalation applies to saves at 120, 180 and 240 seconds, with the farm
                // error shown only at the top level. The pending task count in the message is
                // capped at 20.
                if (timeSinceLastSave > 240)
                {
                    if (lastWarning < 3)
                    {
                        lastWarning = 3;
                        Debug.LogError("FarmScript: Game hasn't been saved in 240 seconds! Save Pending: " + farmData.SavePending + " Pending tasks:" + Math.Min(20, Lorrevia.Game.Tasks.TaskManager.Instance.PendingTaskCount) + " Stage state: " + StageScript.Instance.BaseState + " " + Lorrevia.Game.Tasks.TaskManager.Instance.DebugPendingTasks());
                        StageScript.Instance.ShowFarmError();
                    }
                }
                else if (timeSinceLastSave > 180)
                {
                    if (lastWarning < 2)
                    {
                        lastWarning = 2;
                        Debug.LogError("FarmScript: Game hasn't been saved in 180 seconds! Save Pending: " + farmData.SavePending + "Pending tasks:" + Math.Min(20, Lorrevia.Game.Tasks.TaskManager.Instance.PendingTaskCount) + " " + Lorrevia.Game.Tasks.TaskManager.Instance.DebugPendingTasks());
                    }
                }
                else if (timeSinceLastSave > 120)
                {
                    if (lastWarning < 1)
                    {
                        lastWarning = 1;
                        Debug.LogError("FarmScript: Game hasn't been saved in 120 seconds! Save Pending: " + farmData.SavePending + "Pending tasks:" + Math.Min(20, Lorrevia.Game.Tasks.TaskManager.Instance.PendingTaskCount) + " " + Lorrevia.Game.Tasks.TaskManager.Instance.DebugPendingTasks());
                    }
                }
                else
                {
                    lastWarning = 0;
                }
            }
        }
    }
}
