using System.IO;
using System.Reflection;
using UnityEngine;
using Artemis;
using Artemis.System;
using System.Diagnostics;
using System;

using TalGameCommon.Data;

/// <summary>
/// Test harness that steps the entity world at a fixed rate on real time and can spawn, clear and
/// draw its characters.
/// </summary>
public class ArtemisTest : MonoBehaviour
{
    public WorldRuntime World;
    public float LastStepTime;

    public int Count;
    public int ActiveCount;

    public int UpdateElapsedMs;

    public bool IsDraw;
    public bool IsPaused;
    public bool IsDump;

    void Start()
    {
        this.World = new WorldRuntime();
        this.World.Clock = new WorldClock {Delta = 0.05f, Ticks = 0, Time = 0};
        this.World.EntityWorld = new EntityWorld(false, true, false);

        EntitySystem.BlackBoard.SetWorld(this.World);
        EntitySystem.BlackBoard.SetSerializationFile(Path.Combine(Application.persistentDataPath, "world.data"));

        Assembly[] assemblies = new Assembly[]
        {
            Assembly.GetExecutingAssembly(),
        };

        this.World.EntityWorld.InitializeAll(assemblies);

        LastStepTime = Time.realtimeSinceStartup;
    }

    void Update()
    {
        if (this.IsPaused) return;
        // Steps at most once per frame; if frames are slower than Delta, steps lag behind rather
        // than running several in one frame.
        if (Time.realtimeSinceStartup >= LastStepTime + this.World.Clock.Delta)
        {
            // Advancing by Delta instead of resetting to now keeps the step schedule from drifting
            // with frame timing.
            LastStepTime += this.World.Clock.Delta;

            this.World.Clock.OneStep();

            Stopwatch sw = new Stopwatch();
            sw.Start();
            this.World.EntityWorld.Update();
            sw.Stop();
            // Only the entity update is timed, not the clock step.
            this.UpdateElapsedMs = (int)sw.ElapsedMilliseconds;
            this.ActiveCount = this.World.EntityWorld.EntityManager.ActiveEntities.Count;
        }
    }

    void OnDrawGizmos()
    {
        if (this.World.EntityWorld != null && IsDraw)
            this.World.EntityWorld.Draw();
    }

    /// <summary>
    /// Places Count AI characters at random points within radius 15 (z is dropped), then one larger
    /// keyboard-controlled character at the origin.
    /// </summary>
    public void Spawn()
    {
        if (this.World.EntityWorld == null) return;

        float R = 15;
        for (int i = 0; i < Count; i++)
        {
            Vector3 r = UnityEngine.Random.insideUnitSphere * R;
            Vector2 pos = new Vector2(r.x, r.y);
            Color color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);

            Entity e = this.World.EntityWorld.CreateEntityFromTemplate("Character", (float)0.1, pos, color);
            e.AddComponent (new ACAiControlled());
        }

        Entity p = this.World.EntityWorld.CreateEntityFromTemplate("Character", (float)0.2, new Vector2 (0, 0), Color.magenta);
        p.AddComponent(new ACKeyboardControlled());
    }

    public void Load()
    {
        if (this.World.EntityWorld == null) return;
        // Resets the step clock so the time passed before loading is not caught up in steps.
        LastStepTime = Time.realtimeSinceStartup;
    }

    public void Save()
    {
    }

    public void Clear()
    {
        if (this.World.EntityWorld == null) return;
        this.World.EntityWorld.Clear();
    }
}
