/*
 * Checks the effects that sit on the damage model: damage marks from missile hits, the EngineHeat
 * temperature model and its gauge colours, the jet's flame, afterburner light and heat haze with
 * its camera grab, and the shock rings. Most tests place a main camera, spawn aircraft in the
 * World fixture, step frames with Run, and read renderer, light and shader-global state. The
 * EngineHeat tests call Step and the static helpers directly.
 */
using System;
using AirFight;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace AirFight.Tests
{
    public class EffectsTests : World
    {
        static MeshRenderer Renderer(Aircraft ac, string name)
        {
            // Inactive children are searched too, so a renderer that exists but is switched off is
            // still found and its enabled flag can be checked. Returns null when no child has the
            // name.
            return Array.Find(ac.GetComponentsInChildren<MeshRenderer>(true), r => r.gameObject.name == name);
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            // Compares positions and directions within 1e-3 in distance, since transformed floats
            // rarely match exactly.
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f);
        }

        [Fact]
        public void Missile_marks_ride_the_rolling_aircraft_face_the_camera_and_clear_at_frame_end()
        {
            var cam = MainCamera(new Vector3(0f, 0f, -30f));
            cam.transform.rotation = Quaternion.Euler(10f, 20f, 0f);
            var ac = Spawn(false);
            var engine = ac.damageSystem.GetPart(PartType.Engine);
            engine.ApplyDamage(engine.def.integrity);
            // With the engine wrecked first, MissileHit at the nose returns 1 and leaves one
            // DamageMark under the aircraft.
            Assert.Equal(1, DamageFx.MissileHit(ac, new Vector3(0f, 0f, 3f)));
            var mark = ac.GetComponentsInChildren<DamageMark>(true)[0];

            ac.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            Run(Dt);
            // After a 90° roll and one frame, the mark sits where the rolled local point (0, -0.5,
            // 3.32) lands. Its forward axis matches the camera's, so it rides with the aircraft
            // while facing the viewer.
            Near(ac.transform.TransformPoint(new Vector3(0f, -0.5f, 3.32f)), mark.transform.position);
            Near(cam.transform.rotation * new Vector3(0f, 0f, 1f), mark.transform.rotation * new Vector3(0f, 0f, 1f));

            // Clear does not remove the mark at once: the mark stays until the next frame has run.
            DamageFx.Clear(ac);
            Assert.Single(ac.GetComponentsInChildren<DamageMark>(true));
            Run(Dt);
            Assert.Empty(ac.GetComponentsInChildren<DamageMark>(true));
        }

        [Fact]
        public void Engine_heat_settles_where_load_boost_leak_and_damage_put_it_and_cools_slower()
        {
            var h = new EngineHeat();
            // A 1000 s step settles both temperatures at their targets: 113 oil and 123 engine
            // with the flags off and the fifth argument 0. With both flags set and that argument
            // 1, oil adds 12 + 30 + 25 and engine adds 16 + 14 + 35.
            h.Step(1f, 0f, false, false, 0f, 1000f);
            Assert.Equal(113f, h.oilC, 1);
            Assert.Equal(123f, h.engC, 1);
            var worst = new EngineHeat();
            worst.Step(1f, 0f, true, true, 1f, 1000f);
            Assert.Equal(113f + 12f + 30f + 25f, worst.oilC, 1);
            Assert.Equal(123f + 16f + 14f + 35f, worst.engC, 1);

            // Over 5 s, warming from 18 covers a larger share of its 95-degree gap to 113 than
            // cooling from 113 covers of its 90-degree gap towards 23.
            var warming = new EngineHeat();
            warming.Step(1f, 0f, false, false, 0f, 5f);
            h.Step(0f, 1f, false, false, 0f, 5f);                 // towards 23
            Assert.True((warming.oilC - 18f) / 95f > (113f - h.oilC) / 90f);

            // A zero or a negative time step leaves both temperatures unchanged, whatever the
            // other inputs are.
            float oil = h.oilC, eng = h.engC;
            h.Step(1f, 0f, true, true, 1f, 0f);
            h.Step(1f, 0f, true, true, 1f, -1f);
            Assert.Equal(oil, h.oilC);
            Assert.Equal(eng, h.engC);
        }

        [Fact]
        public void Engine_heat_readout_fills_and_colours_by_band()
        {
            // Fill is 0 at 20, 0.5 at 87.5, and clamps to 1 at 200. Colour gives different red and
            // green values below the warn point, at it, and at the hot point.
            Assert.Equal(0f, EngineHeat.Fill(20f, EngineHeat.OilMaxC));
            Assert.Equal(0.5f, EngineHeat.Fill(87.5f, EngineHeat.OilMaxC), 3);
            Assert.Equal(1f, EngineHeat.Fill(200f, EngineHeat.OilMaxC));
            Assert.Equal(0.62f, EngineHeat.Colour(99f, EngineHeat.OilWarnC, EngineHeat.OilHotC).r);
            Assert.Equal(0.72f, EngineHeat.Colour(EngineHeat.OilWarnC, EngineHeat.OilWarnC, EngineHeat.OilHotC).g);
            Assert.Equal(0.32f, EngineHeat.Colour(EngineHeat.OilHotC, EngineHeat.OilWarnC, EngineHeat.OilHotC).g);
        }

        [Fact]
        public void An_aircraft_heats_its_engine_and_a_damaged_one_runs_hotter()
        {
            var sound = Spawn(false);
            var hit = Spawn(false);
            // Both aircraft run at full throttle for 10 s. The sound one warms its oil past 50,
            // and 40 damage on the other's engine keeps it more than 10 hotter.
            sound.core.throttle = hit.core.throttle = 1f;
            hit.damageSystem.GetPart(PartType.Engine).ApplyDamage(40f);
            Run(10f);
            Assert.True(sound.heat.oilC > 50f);
            Assert.True(hit.heat.oilC > sound.heat.oilC + 10f);
        }

        [Fact]
        public void Exhaust_hides_a_low_dry_flame_and_lights_the_afterburner_only_with_fuel_and_a_sound_engine()
        {
            MainCamera(new Vector3(0f, 0f, -20f));
            var jet = Spawn(true);
            var ex = jet.GetComponent<JetExhaust>();
            var flame = Renderer(jet, "Flame");
            var glow = jet.GetComponentsInChildren<Light>(true)[0];
            // At 0.3 throttle without afterburner, the flame renderer is switched off.
            jet.core.throttle = 0.3f;
            Run(Dt);
            Assert.False(flame.enabled);

            jet.core.throttle = 1f;
            jet.afterburner = true;
            Run(Dt);
            // Full throttle with afterburner lights the flame, sets the afterburner flag and turns
            // on a glow of at least 5.4. Empty boostFuel puts out both. With fuel back, 90% damage
            // on every engine still keeps the afterburner off.
            Assert.True(flame.enabled && ex.AfterburnerOn);
            Assert.True(glow.enabled && glow.intensity >= 5.4f);

            jet.core.boostFuel = 0f;
            Run(Dt);
            Assert.False(ex.AfterburnerOn || glow.enabled);

            jet.core.boostFuel = 1f;
            foreach (var p in jet.damageSystem.parts)
                if (p.type == PartType.Engine) p.ApplyDamage(p.def.integrity * 0.9f);
            Run(Dt);
            Assert.False(ex.AfterburnerOn);
        }

        [Fact]
        public void Haze_in_range_requests_the_grab_and_out_of_range_does_not()
        {
            var cam = MainCamera(new Vector3(0f, 0f, -20f));
            var grab = cam.gameObject.AddComponent<HeatHazeGrab>();
            var jet = Spawn(true);
            jet.core.throttle = 1f;
            Run(Dt);
            // At 20 units from the camera with full throttle, the haze renderer shows and the grab
            // runs. _HazeReady is 1, and a single non-empty buffer is attached after the skybox.
            Assert.True(Renderer(jet, "Heat").enabled && grab.GrabbingThisFrame);
            Assert.Equal(1f, Shader.GetGlobalFloat("_HazeReady"));
            var buffer = Assert.Single(cam.GetCommandBuffers(CameraEvent.AfterSkybox));
            Assert.True(buffer.sizeInBytes > 0);

            // A new screen size reallocates the grab; shaders skip it on that frame.
            Screen.SetResolution(1280, 720, false);
            Run(Dt);
            Assert.True(grab.GrabbingThisFrame);
            Assert.Equal(0f, Shader.GetGlobalFloat("_HazeReady"));
            // The new grab texture is 320 wide, a quarter of 1280. Readiness returns on the frame
            // after.
            Assert.Equal(320, Shader.GetGlobalTexture("_HazeGrab").width);
            Run(Dt);
            Assert.Equal(1f, Shader.GetGlobalFloat("_HazeReady"));

            // At 500 units the haze is out of range: its renderer is off, nothing is grabbed,
            // _HazeReady is 0, and the same buffer is left empty.
            cam.transform.position = new Vector3(0f, 0f, -500f);
            Run(Dt);
            Assert.False(Renderer(jet, "Heat").enabled || grab.GrabbingThisFrame);
            Assert.Equal(0f, Shader.GetGlobalFloat("_HazeReady"));
            Assert.Equal(0, buffer.sizeInBytes);
        }

        [Fact]
        public void Flame_and_haze_each_keep_their_own_length()
        {
            MainCamera(new Vector3(0f, 0f, -20f));
            var jet = Spawn(true);
            jet.core.throttle = 1f;
            jet.afterburner = true;
            Run(Dt);
            var ex = jet.GetComponent<JetExhaust>();
            foreach (var r in new[] { Renderer(jet, "Flame"), Renderer(jet, "Heat") })
            {
                var t = r.transform;
                // Length is the world distance covered by one unit along local back, so it
                // measures the scale each renderer ends up with. The flame must match FlameLength
                // and the haze 2.2 + 4.2, each independently of the other.
                float length = Vector3.Distance(t.TransformPoint(Vector3.zero), t.TransformPoint(Vector3.back));
                Assert.Equal(r.gameObject.name == "Flame" ? ex.FlameLength : 2.2f + 4.2f, length, 3);
            }
        }

        [Fact]
        public void Shock_rings_show_above_the_threshold_widen_with_speed_and_hide_when_dead()
        {
            var jet = Spawn(true);
            var rings = jet.GetComponent<MachRings>();
            // Counts only active shock-envelope renderers; inactive ones are excluded.
            Func<int> shown = () => Array.FindAll(jet.GetComponentsInChildren<MeshRenderer>(false), r => r.gameObject.name.StartsWith("ShockEnvelope")).Length;
            // Speeds are given in km/h and divided by 3.6 to get m/s. At 10 below ThresholdKmh the
            // rings stay hidden; at 1 above they show five envelopes at a scale of about 5.25; at
            // 1600 km/h the scale is 9.5.
            jet.Velocity = new Vector3(0f, 0f, (MachRings.ThresholdKmh - 10f) / 3.6f);
            Run(Dt);
            Assert.False(rings.Visible);
            Assert.Equal(0, shown());

            jet.Velocity = new Vector3(0f, 0f, (MachRings.ThresholdKmh + 1f) / 3.6f);
            Run(Dt);
            Assert.True(rings.Visible);
            Assert.Equal(5, shown());
            Assert.InRange(rings.RingScale, 5.25f, 5.26f);

            jet.Velocity = new Vector3(0f, 0f, 1600f / 3.6f);
            Run(Dt);
            Assert.Equal(9.5f, rings.RingScale, 3);

            // Killing the jet hides the rings even though its velocity is unchanged.
            jet.Kill(0, false);
            Run(Dt);
            Assert.False(rings.Visible);
            Assert.Equal(0, shown());
        }
    }
}
