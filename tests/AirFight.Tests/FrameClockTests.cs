/*
 * Checks that FrameClock stamps FrameClock.Start each frame before other game code reads it in
 * Update, even code whose component was created before the clock, and that the clock is
 * FrameClock.I.
 */
using System.Collections.Generic;
using System.Threading;
using AirFight;
using UnityEngine;
using Xunit;

namespace AirFight.Tests
{
    public class FrameClockTests : World
    {
        /// Game code that reads the clock in its own Update.
        class ClockReader : MonoBehaviour
        {
            public readonly List<float> seen = new List<float>();
            void Update() { seen.Add(FrameClock.Start); }
        }

        [Fact]
        public void The_clock_stamps_each_frame_before_earlier_created_game_code_reads_it()
        {
            // The reader is created first, so the check covers game code created before the clock.
            var reader = new GameObject("Reader").AddComponent<ClockReader>();
            var clock = new GameObject("Clock").AddComponent<FrameClock>();
            for (int i = 0; i < 2; i++)
            {
                // The 20 ms pause moves real time on, so a stamp left over from the previous frame
                // would fall below before and fail the range check.
                Thread.Sleep(20);
                float before = Time.realtimeSinceStartup;
                Engine.Frame(Dt);
                Assert.InRange(reader.seen[i], before, Time.realtimeSinceStartup);
            }
            Assert.Same(clock, FrameClock.I);
        }
    }
}
