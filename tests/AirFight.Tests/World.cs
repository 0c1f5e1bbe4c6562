using System;
using AirFight;
using UnityEngine;
using Xunit;

// The engine stand-in's world is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AirFight.Tests
{
    /// A fresh scene per test: the world torn down, a GameManager, repeatable randomness.
    /// Aircraft spawn at the origin, unrotated, so local points are world points.
    public abstract class World : IDisposable
    {
        protected const float Dt = 0.05f;
        protected readonly GameManager gm;

        protected static readonly AirframeDims JetDims = new AirframeDims
        {
            valid = true, noseZ = 8f, tailZ = -8f, yMin = -1f, yMax = 2f, spanX = 5f,
            wingStartX = 1f, wingBreakX = 3f, flapZ = -3f, tailZBreak = -6f, finHalfX = 0.4f,
            engineZ0 = -7.5f, engineZ1 = -4f, engineHalfX = 1f, engineYMax = 0.5f,
            cockpitZ0 = 3f, cockpitZ1 = 5.5f, cockpitYMin = 0.5f, cockpitHalfX = 0.6f,
            pilotHalfX = 0.35f, pilotY0 = 0.3f, pilotY1 = 1.3f, pilotZ0 = 3.5f, pilotZ1 = 4.5f
        };

        protected World()
        {
            Engine.Reset();
            UnityEngine.Random.InitState(1);
            gm = new GameObject("Game").AddComponent<GameManager>();
        }

        public void Dispose() { Engine.Reset(); }

        /// Creates the aircraft and runs the frame that spawns it.
        protected static Aircraft Spawn(bool jet, int team = 1)
        {
            var ac = new GameObject(jet ? "Jet" : "P-40").AddComponent<Aircraft>();
            ac.team = team;
            if (jet)
            {
                ac.core.isJet = true;
                ac.engineCount = 2;
                ac.dims = JetDims;
            }
            Engine.Frame(Dt);
            return ac;
        }

        protected Aircraft Player()
        {
            gm.player = Spawn(false, 0);
            gm.playerTeam = 0;
            return gm.player;
        }

        protected static void Run(float seconds)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += Dt) Engine.Frame(Dt);
        }

        protected static Camera MainCamera(Vector3 at)
        {
            var go = new GameObject("Camera") { tag = "MainCamera" };
            go.transform.position = at;
            return go.AddComponent<Camera>();
        }
    }
}
