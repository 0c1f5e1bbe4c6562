// The host's part: builds the scene a game would hold and runs the engine stand-in's frame loop,
// making the calls the game's weapons and collisions would make.
using System;
using AirFight;
using UnityEngine;

/// <summary>
/// Builds a seeded scene and advances it through Engine.Frame in fixed steps. The scene has a main
/// camera with a heat-haze grab, a frame clock, a game manager, a player P-40 and an afterburning
/// two-engine jet. After a run-in it lands ten identical hits on one point of the jet and lets the
/// effects play out. It then applies a collision to the player's "wingL" part and prints each
/// aircraft's damage and flight state, plus the grab's and the game manager's results.
/// </summary>
static class Program
{
    /// <summary>
    /// Every Run frame advances by this fixed step, so Run(60) is one simulated second and the
    /// Run(6) between hits spaces them 0.1 s apart.
    /// </summary>
    const float Dt = 1f / 60f;

    static void Main()
    {
        // A fixed seed makes every UnityEngine.Random draw repeat from run to run.
        UnityEngine.Random.InitState(7);
        // The MainCamera tag is what lets Camera.main find this camera.
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        var grab = cam.AddComponent<HeatHazeGrab>();
        new GameObject("Clock").AddComponent<FrameClock>();
        var gm = new GameObject("Game").AddComponent<GameManager>();

        var p40 = new GameObject("P-40").AddComponent<Aircraft>();
        p40.core.throttle = 0.8f;
        p40.Velocity = new Vector3(0f, 0f, 120f);
        gm.player = p40;

        var jetGo = new GameObject("Jet");
        jetGo.transform.position = new Vector3(0f, 0f, 60f);
        var jet = jetGo.AddComponent<Aircraft>();
        jet.team = 1;
        jet.core.isJet = true;
        jet.core.throttle = 1f;
        jet.engineCount = 2;
        jet.afterburner = true;
        jet.dims = new AirframeDims
        {
            valid = true, noseZ = 7.5f, tailZ = -7.5f, yMin = -1.2f, yMax = 2.4f, spanX = 5f,
            wingStartX = 1.1f, wingBreakX = 3.2f, flapZ = -3f, tailZBreak = -5f, finHalfX = 0.4f,
            engineZ0 = -7.4f, engineZ1 = -3.5f, engineHalfX = 1f, engineYMax = 0.6f,
            cockpitZ0 = 2.5f, cockpitZ1 = 5f, cockpitYMin = 0.6f, cockpitHalfX = 0.6f,
            pilotHalfX = 0.35f, pilotY0 = 0.4f, pilotY1 = 1.4f, pilotZ0 = 3f, pilotZ1 = 4.3f
        };
        // Dividing by 3.6 turns km/h into m/s, so the jet starts 100 km/h above
        // MachRings.ThresholdKmh; by the same rule the player's 120 m/s is 432 km/h.
        jet.Velocity = new Vector3(0f, 0f, (MachRings.ThresholdKmh + 100f) / 3.6f);

        Run(30);
        // A burst from the player into the jet's engine bay.
        var round = new AmmoConfig { penetrationMm = 20f, tntEquivalent = 0.6f, fragmentCount = 4 };
        // Local (0.5, 0, -5) lies within the jet's engine extent (engineHalfX 1, z from -7.4 to
        // -3.5). It is turned into a world point once, so all ten hits strike that same world
        // position.
        Vector3 bay = jetGo.transform.TransformPoint(new Vector3(0.5f, 0f, -5f));
        for (int i = 0; i < 10; i++)
        {
            jet.damageSystem.ResolveHit(bay, Vector3.back, new Vector3(0f, 0f, 1f), round, p40.team, p40);
            Run(6);
        }
        Run(120);
        Console.WriteLine("Missile marks on the jet: " + DamageFx.MissileHit(jet, bay));
        p40.damageSystem.ApplyCollision("wingL", 0.5f);
        Run(60);

        foreach (var ac in new[] { p40, jet }) Readout(ac);
        Console.WriteLine($"Heat-haze grab ran on the last frame: {grab.GrabbingThisFrame} ({grab.GrabWidth}x{grab.GrabHeight})");
        Console.WriteLine($"Player's last hit: {gm.lastHit}, score {gm.playerScore}");
    }

    static void Run(int frames) { for (int i = 0; i < frames; i++) Engine.Frame(Dt); }

    static void Readout(Aircraft ac)
    {
        var ds = ac.damageSystem;
        var m = ds.GetFlightModifiers();
        Console.WriteLine($"== {ac.gameObject.name}: {(ac.alive ? "alive" : "killed: " + ac.killCause)}");
        Console.WriteLine($"  damage {ds.TotalDamage01:0.00}, burning {ds.burningCount}, fuel {ds.totalFuel01:0.00}");
        Console.WriteLine($"  thrust {m.thrustMul:0.00}, control {m.controlAuthorityMul:0.00}, roll {m.rollAuthorityMul:0.00}, lift L {m.leftWingLiftMul:0.00} R {m.rightWingLiftMul:0.00}");
        Console.WriteLine($"  oil {ac.heat.oilC:0.0} C, engine {ac.heat.engC:0.0} C");
        // JetExhaust and MachRings are printed only where the object has them; GetComponent gives
        // null otherwise.
        var ex = ac.GetComponent<JetExhaust>();
        if (ex != null) Console.WriteLine($"  exhaust: {ex.NozzleCount} nozzles, afterburner {ex.AfterburnerOn}, flame length {ex.FlameLength:0.00}");
        var rings = ac.GetComponent<MachRings>();
        if (rings != null) Console.WriteLine($"  rings: visible {rings.Visible}, scale {rings.RingScale:0.00}");
    }
}
