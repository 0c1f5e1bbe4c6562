/*
 * Drives the damage model of spawned aircraft through the World fixture. Each test spawns the
 * single-engine kind with Spawn(false) or the twin jet with Spawn(true). It then hits, wrecks,
 * separates or sets parts alight, advances time with Run, and checks part state, kill cause, the
 * GameManager's score and hit grade, and the flight modifiers. The last two tests call
 * DamageSystem's static zone lookups directly with AirframeDims.P40 and spawn nothing.
 */
using AirFight;
using UnityEngine;
using Xunit;

namespace AirFight.Tests
{
    public class DamageTests : World
    {
        /// <summary>
        /// Shared unit directions. Shoot fires along Down at a surface whose normal is Up, so every
        /// Shoot round strikes head-on.
        /// </summary>
        static readonly Vector3 Down = new Vector3(0f, -1f, 0f), Up = new Vector3(0f, 1f, 0f);

        /// <summary>
        /// Returns one part of a type. Where a kind has several parts of one type, such as the
        /// jet's engines or tanks, the tests use FindAll on parts instead.
        /// </summary>
        static AircraftPart Part(Aircraft ac, PartType t) { return ac.damageSystem.GetPart(t); }
        /// <summary>
        /// Applies damage equal to the part's whole integrity, which the tests use to take a part
        /// to PartState.Destroyed in one call.
        /// </summary>
        static void Wreck(AircraftPart p) { p.ApplyDamage(p.def.integrity); }

        // A round straight down onto an upward-facing surface, from team 0.
        static void Shoot(Aircraft ac, Vector3 at, AmmoConfig ammo, Aircraft from = null)
        {
            // The team argument is always 0, so a kill through Shoot is credited to team 0 whoever
            // the shooter is. Passing a shooter only decides whether the player's score and hit
            // marker react.
            ac.damageSystem.ResolveHit(at, Up, Down, ammo, 0, from);
        }

        [Fact]
        public void Spawn_gives_each_kind_its_parts_and_rehomes_the_jets_internals()
        {
            // The single-engine kind has one engine and no radar. Its fuel sits in wing roots that
            // also count as wing sections, its dims come from AirframeDims.P40, and it has no jet
            // exhaust.
            var p40 = Spawn(false);
            var ds = p40.damageSystem;
            Assert.Equal(1, ds.EngineCount);
            Assert.False(ds.RadarAlive);
            Assert.NotNull(ds.GetPart(PartType.Pilot));
            Assert.True(Part(p40, PartType.WingRootL).def.isFuel && Part(p40, PartType.WingRootL).def.isWingSection);
            Assert.Equal(AirframeDims.P40.noseZ, ds.dims.noseZ);
            Assert.Null(p40.GetComponent<JetExhaust>());

            // The jet has two engines behind a two-nozzle exhaust, radar and shock rings. Its
            // internals are moved: the pilot is centred at z 4, and its two tanks sit at z +0.96
            // and -0.96, found forward one first.
            var jet = Spawn(true);
            var js = jet.damageSystem;
            Assert.Equal(2, js.EngineCount);
            Assert.True(js.RadarAlive);
            Assert.Equal(2, jet.GetComponent<JetExhaust>().NozzleCount);
            Assert.NotNull(jet.GetComponent<MachRings>());
            Assert.Equal(4f, Part(jet, PartType.Pilot).def.localCenter.z, 3);
            var tanks = js.parts.FindAll(p => p.type == PartType.Fuel);
            Assert.Equal(0.96f, tanks[0].def.localCenter.z, 3);
            Assert.Equal(-0.96f, tanks[1].def.localCenter.z, 3);
        }

        [Fact]
        public void A_round_in_the_pilot_seat_kills_whatever_the_armour()
        {
            var player = Player();
            var ac = Spawn(false);
            // This point counts as the pilot seat, so even a default AmmoConfig with no
            // penetration figures kills outright.
            Shoot(ac, new Vector3(0f, 0.6f, 1.8f), new AmmoConfig(), player);
            Assert.False(ac.alive);
            Assert.Equal("Cockpit hit", ac.killCause);
            Assert.Equal(0, ac.killedByTeam);
            Assert.Equal(GameManager.HitKind.Kill, gm.lastHit);
            // A kill grades the hit as Kill but leaves playerScore at 0 here, whereas the piercing
            // hit in the next test scores 10.
            Assert.Equal(0, gm.playerScore);
            // Tick keeps calling KillStructural after the death; it changes nothing.
            ac.damageSystem.Tick(Dt);
            Assert.Equal("Cockpit hit", ac.killCause);
        }

        [Fact]
        public void Armour_turns_an_oblique_round_and_only_the_players_piercing_round_scores()
        {
            var player = Player();
            var ac = Spawn(false);
            var ds = ac.damageSystem;
            var cockpit = Part(ac, PartType.Cockpit);      // 8 mm
            var ammo = new AmmoConfig { penetrationMm = 12f, tntEquivalent = 0.2f };
            var at = new Vector3(0.5f, 0.8f, 1.4f);

            // Head-on, 12 mm beats the 8 mm plate and the round pierces. The player scores 10, the
            // marker timer is set to 0.12 s, and the cockpit takes 4.9 × 0.4 damage.
            Shoot(ac, at, ammo, player);
            Assert.Equal(10, gm.playerScore);
            Assert.Equal(0.12f, gm.hitMarkerTime);
            Assert.Equal(4.9f * 0.4f, cockpit.damage, 3);

            // Glancing: 8 mm / 0.2 floor = 40 mm, so it chips for 1.5 x tnt.
            ds.ResolveHit(at, Up, new Vector3(1f, -0.1f, 0f), ammo, 0, player);
            Assert.Equal(10, gm.playerScore);
            Assert.Equal(4.9f * 0.4f + 0.3f, cockpit.damage, 3);

            // Neither a round with no shooter nor the player's round into a team-0 aircraft adds
            // to the score.
            Shoot(ac, at, ammo);
            Shoot(Spawn(false, 0), at, ammo, player);     // a wingman
            Assert.Equal(10, gm.playerScore);
            // 0.2 s of ticks outlasts the 0.12 s marker, which must then read exactly 0 rather
            // than a negative value.
            Run(0.2f);
            Assert.Equal(0f, gm.hitMarkerTime);
        }

        [Fact]
        public void Player_hits_are_graded_kill_then_lost_module_then_broken_cores()
        {
            // GradeHit ranks its inputs. With the first flag set the result is Kill even though
            // the second is also set; with only the second flag set it is Fatal.
            Assert.Equal(GameManager.HitKind.Kill, DamageSystem.GradeHit(true, true, 3));
            Assert.Equal(GameManager.HitKind.Fatal, DamageSystem.GradeHit(false, true, 3));

            var player = Player();
            var ac = Spawn(false);
            var ammo = new AmmoConfig { penetrationMm = 12f, tntEquivalent = 0.2f };
            // A belly round that destroys nothing grades as a plain Hit.
            Shoot(ac, new Vector3(0f, -0.5f, 0f), ammo, player);
            Assert.Equal(GameManager.HitKind.Hit, gm.lastHit);

            var tail = Part(ac, PartType.TailH);
            // Leaves the horizontal tail one point short of its integrity, so the next round
            // destroys it. Losing a module grades Fatal.
            tail.ApplyDamage(tail.def.integrity - 1f);
            Shoot(ac, new Vector3(1f, 0f, -3.5f), ammo, player);
            Assert.Equal(PartState.Destroyed, tail.state);
            Assert.Equal(GameManager.HitKind.Fatal, gm.lastHit);

            // With hydraulics wrecked, the same harmless belly round now grades Heavy.
            Wreck(Part(ac, PartType.Hydraulics));
            Shoot(ac, new Vector3(0f, -0.5f, 0f), ammo, player);
            Assert.Equal(GameManager.HitKind.Heavy, gm.lastHit);
        }

        [Fact]
        public void A_pierced_tank_leaks_and_an_incendiary_sets_it_alight()
        {
            var ac = Spawn(false);
            // These points are the right and left wing roots, which carry fuel. Both rounds pierce
            // and start a leak, and only the incendiary one also sets its root alight. One leaking
            // part is enough for FuelLeaking.
            Shoot(ac, new Vector3(2.75f, -0.38f, 2.15f), new AmmoConfig { penetrationMm = 12f, incendiary = true });
            Shoot(ac, new Vector3(-2.75f, -0.38f, 2.15f), new AmmoConfig { penetrationMm = 12f });
            var right = Part(ac, PartType.WingRootR);
            var left = Part(ac, PartType.WingRootL);
            Assert.True(right.leaking && right.onFire);
            Assert.True(left.leaking && !left.onFire);
            Assert.True(ac.damageSystem.FuelLeaking);
        }

        [Fact]
        public void Fire_burns_its_part_drains_its_fuel_and_spreads_to_a_neighbour()
        {
            var ac = Spawn(false);
            // Realistic mode is set before the fire is lit, and the burn and spread figures below
            // hold in that mode.
            ac.damageSystem.mode = DamageMode.Realistic;
            var tank = Part(ac, PartType.Fuel);
            tank.onFire = true;
            // One second of burning gives the tank 6 × 1.4 damage and drains half its fuel. After
            // eight seconds in all, the fire has reached another part; external parts do not
            // satisfy the check.
            Run(1f);
            Assert.Equal(6f * 1.4f, tank.damage, 1);
            Assert.Equal(0.5f, tank.fuelRemaining, 3);
            Run(7f);
            Assert.Contains(ac.damageSystem.parts, p => p != tank && p.onFire && !p.def.isExternal);
        }

        [Fact]
        public void A_leak_drains_its_tank_and_a_lost_tank_counts_empty()
        {
            var ac = Spawn(false);
            var ds = ac.damageSystem;
            var tank = Part(ac, PartType.Fuel);       // 60 of 300 units
            tank.leaking = true;
            Run(5f);
            // Five seconds of leaking leave 0.7 of this tank. totalFuel01 is checked against (60 ×
            // 0.703 + 240) / 300, about 0.941 at three decimals.
            Assert.Equal(0.7f, tank.fuelRemaining, 3);
            Assert.Equal((60f * 0.703f + 240f) / 300f, ds.totalFuel01, 3);
            // Once the tank is destroyed its fuel no longer counts: only the other 240 units
            // remain, and 240 / 300 = 0.8.
            Wreck(tank);
            Run(Dt);
            Assert.Equal(0.8f, ds.totalFuel01, 3);
        }

        [Fact]
        public void Lost_hydraulics_wind_control_authority_down()
        {
            var ac = Spawn(false);
            // The loss is gradual. Hydraulic efficiency is 0.4 after one second, and after two
            // seconds the control authority multiplier reads 0.16.
            Wreck(Part(ac, PartType.Hydraulics));
            Run(1f);
            Assert.Equal(0.4f, ac.damageSystem.hydraulicEfficiency, 3);
            Run(1f);
            Assert.Equal(0.16f, ac.damageSystem.GetFlightModifiers().controlAuthorityMul, 3);
        }

        [Fact]
        public void A_spar_gives_way_at_its_threshold_and_a_lost_root_takes_the_wing()
        {
            var ac = Spawn(false);
            var tip = Part(ac, PartType.WingTipR);
            var flap = Part(ac, PartType.FlapR);
            // 76% of integrity crosses the tip's spar threshold, so the tip separates. The flap at
            // 95% stays on because flaps carry no spar, and the right root is untouched.
            tip.ApplyDamage(tip.def.integrity * 0.76f);
            flap.ApplyDamage(flap.def.integrity * 0.95f);  // flaps carry no spar
            Run(Dt);
            Assert.True(tip.separated);
            Assert.False(flap.separated);
            Assert.False(Part(ac, PartType.WingRootR).separated);

            var root = Part(ac, PartType.WingRootL);
            // At 80% the left root goes, and the flap and tip outboard of it go with it.
            // SideLift(0) drops to zero, yet losing a wing does not kill the aircraft.
            root.ApplyDamage(root.def.integrity * 0.8f);
            Run(Dt);
            Assert.True(Part(ac, PartType.FlapL).separated && Part(ac, PartType.WingTipL).separated);
            Assert.Equal(0f, ac.damageSystem.SideLift(0));
            Assert.True(ac.alive);
        }

        [Fact]
        public void A_burning_wing_chars_its_own_sections_and_drops_its_tank_once_they_are_gone()
        {
            var ac = Spawn(false);
            var root = Part(ac, PartType.WingRootR);
            root.onFire = true;
            // After one second, each outboard section on the burning side has a damage ratio equal
            // to WingFireCharRate, and the other wing takes none.
            Run(1f);
            Assert.Equal(DamageSystem.WingFireCharRate, Part(ac, PartType.FlapR).Ratio, 3);
            Assert.Equal(DamageSystem.WingFireCharRate, Part(ac, PartType.WingTipR).Ratio, 3);
            Assert.Equal(0f, Part(ac, PartType.FlapL).damage);
            // The root stays on while either outboard section survives. It separates on the tick
            // after both are wrecked.
            Wreck(Part(ac, PartType.FlapR));
            Run(Dt);
            Assert.False(root.separated);
            Wreck(Part(ac, PartType.WingTipR));
            Run(Dt);
            Assert.True(root.separated);
        }

        [Theory]
        [InlineData("pilot", "Pilot")]
        [InlineData("airframe", "Airframe destroyed")]
        [InlineData("fuselage", "Fuselage")]
        [InlineData("roots", "Structural")]
        public void Structural_deaths(string how, string cause)
        {
            // Every case kills with no shooter, so killedByTeam is -1, and each cause string names
            // what failed.
            var ac = Spawn(false);
            var ds = ac.damageSystem;
            if (how == "pilot") Wreck(Part(ac, PartType.Pilot));
            if (how == "fuselage") Wreck(Part(ac, PartType.Fuselage));
            if (how == "roots") { Part(ac, PartType.WingRootL).Separate(); Part(ac, PartType.WingRootR).Separate(); }
            // Every part except the fuselage, pilot and left root is wrecked, so the Fuselage,
            // Pilot and both-roots Structural cases are not met and the death is reported as
            // Airframe destroyed.
            if (how == "airframe")
                foreach (var p in ds.parts)
                    if (p.type != PartType.Fuselage && p.type != PartType.Pilot && p.type != PartType.WingRootL) Wreck(p);
            Run(Dt);
            Assert.False(ac.alive);
            Assert.Equal(cause, ac.killCause);
            Assert.Equal(-1, ac.killedByTeam);
        }

        [Fact]
        public void A_lost_module_sheds_its_panels_once_there_is_an_airframe_mesh()
        {
            var ac = Spawn(false);
            var fin = Part(ac, PartType.TailV);
            Wreck(fin);
            Run(Dt);
            Assert.False(fin.visualGone);   // nothing to shed yet: retried on a later tick

            // Triangle 0, 1, 2 lies in the fin's region, between z -3.4 and -3.9, and triangle 3,
            // 4, 5 lies at the nose. After a tick, only the nose triangle is left in the index
            // list.
            var mesh = new Mesh();
            mesh.vertices = new[] {
                new Vector3(0f, 0.5f, -3.4f), new Vector3(0f, 1f, -3.6f), new Vector3(0f, 0.6f, -3.9f),
                new Vector3(0f, 0f, 3f), new Vector3(0.5f, 0f, 3f), new Vector3(0f, 0.5f, 3f)
            };
            mesh.triangles = new[] { 0, 1, 2, 3, 4, 5 };
            ac.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            Run(Dt);
            Assert.True(fin.visualGone);
            Assert.Equal(new[] { 3, 4, 5 }, mesh.triangles);
        }

        [Fact]
        public void A_fast_steep_dive_blows_the_fires_out_and_breaking_off_lets_it_decay()
        {
            var ac = Spawn(false);
            var ds = ac.damageSystem;
            var root = Part(ac, PartType.WingRootR);
            root.onFire = true;
            var dive = new Vector3(0f, -30f, 100f);    // 376 km/h, sinking 30 m/s
            ac.Velocity = dive;
            // In the dive, extinguishProgress climbs 0.4 per second, reaching 0.6 after 1.5 s. In
            // level flight it falls back 0.4 per second, to 0.2 after 1 s. A further 2.5 s of dive
            // takes it from 0.2 past 1, the fire goes out, and extinguishCount counts it once.
            Run(1.5f);
            Assert.Equal(0.6f, ds.extinguishProgress, 3);
            ac.Velocity = new Vector3(0f, 0f, 100f);
            Run(1f);
            Assert.Equal(0.2f, ds.extinguishProgress, 3);
            ac.Velocity = dive;
            Run(2.5f);
            Assert.False(root.onFire);
            Assert.Equal(0, ds.burningCount);
            Assert.Equal(1, ds.extinguishCount);
            // Doused for good: an incendiary no longer lights it.
            Shoot(ac, new Vector3(2.75f, -0.38f, 2.15f), new AmmoConfig { penetrationMm = 12f, incendiary = true });
            Assert.False(root.onFire);
        }

        [Fact]
        public void Collisions_strike_their_zone_and_severe_ones_the_fuselage_too()
        {
            var ac = Spawn(false);
            var ds = ac.damageSystem;
            var fuselage = Part(ac, PartType.Fuselage);
            // An engine collision at 0.2 lands on the engine alone, leaving its damage ratio at
            // 0.58, and spares the fuselage.
            ds.ApplyCollision("engine", 0.2f);
            Assert.Equal(0.58f, Part(ac, PartType.Engine).Ratio, 3);
            Assert.Equal(0f, fuselage.damage);

            ds.ApplyCollision("nose", 0.1f);              // any other zone strikes the fuselage
            Assert.Equal(0.49f * 120f, fuselage.damage, 2);

            Part(ac, PartType.WingRootR).Separate();      // with the root gone, the tip takes it
            ds.ApplyCollision("wingR", 0.3f);
            Assert.Equal(0.67f * 45f, Part(ac, PartType.WingTipR).damage, 2);

            // The tail collision at 0.8 destroys the vertical tail and also puts 72 more damage on
            // the fuselage. That is enough to end the aircraft with the cause Fuselage.
            ds.ApplyCollision("tail", 0.8f);
            Assert.Equal(PartState.Destroyed, Part(ac, PartType.TailV).state);
            Assert.Equal(0.49f * 120f + 72f, fuselage.damage, 2);
            Assert.False(ac.alive);
            Assert.Equal("Fuselage", ac.killCause);
        }

        [Fact]
        public void Flight_modifiers_follow_tail_wing_engine_fuel_and_pilot()
        {
            var ac = Spawn(false);
            var ds = ac.damageSystem;
            var m = ds.GetFlightModifiers();
            Assert.Equal(1f, m.thrustMul);
            Assert.Equal(1f, m.rollAuthorityMul);

            // 22.5 tail damage leaves pitch authority at 0.6. The lost right tip and the wrecked
            // left root together give a right-wing lift and SideLift(0) of 0.7 and a roll
            // authority of 0.805 squared. Engine damage combined with 0.1 fuel gives a thrust of
            // 0.56 × 0.4.
            Part(ac, PartType.TailH).ApplyDamage(22.5f);
            Part(ac, PartType.WingTipR).Separate();
            Wreck(Part(ac, PartType.WingRootL));          // a wrecked section keeps 40% of its share
            Part(ac, PartType.Engine).ApplyDamage(40f);
            ds.totalFuel01 = 0.1f;
            m = ds.GetFlightModifiers();
            Assert.Equal(0.6f, m.pitchAuthorityMul, 3);
            Assert.Equal(0.7f, ds.SideLift(0), 3);
            Assert.Equal(0.7f, m.rightWingLiftMul, 3);
            Assert.Equal(0.805f * 0.805f, m.rollAuthorityMul, 3);
            Assert.Equal(0.56f * 0.4f, m.thrustMul, 3);
            Assert.False(m.pilotLocked);

            // A destroyed engine cuts thrust to 0. In Realistic mode, a dead pilot locks the
            // controls.
            Wreck(Part(ac, PartType.Engine));
            ds.mode = DamageMode.Realistic;
            ds.pilotAlive = false;
            m = ds.GetFlightModifiers();
            Assert.Equal(0f, m.thrustMul);
            Assert.True(m.pilotLocked);
        }

        [Fact]
        public void A_twin_jet_keeps_thrust_on_one_engine()
        {
            var jet = Spawn(true);
            var engines = jet.damageSystem.parts.FindAll(p => p.type == PartType.Engine);
            Wreck(engines[0]);
            // With one of two engines wrecked, thrust is Lerp(1, 0.12, 0.5) = 0.56. Separating the
            // second engine leaves no thrust at all.
            Assert.Equal(Mathf.Lerp(1f, 0.12f, 0.5f), jet.damageSystem.GetFlightModifiers().thrustMul, 3);
            engines[1].Separate();
            Assert.Equal(0f, jet.damageSystem.GetFlightModifiers().thrustMul);
        }

        [Fact]
        public void RepairAll_restores_every_part_but_keeps_the_dive_tally()
        {
            var ac = Spawn(false);
            var ds = ac.damageSystem;
            Wreck(Part(ac, PartType.WingRootL));
            Part(ac, PartType.Fuel).leaking = true;
            Wreck(Part(ac, PartType.Hydraulics));
            // The tally is set by hand to show that RepairAll leaves it alone. RepairAll does
            // reset every part, sets fuel and hydraulic efficiency to 1, and sets TotalDamage01 to
            // 0.
            ds.extinguishCount = 3;
            // Half a second of ticks lets the leak and the hydraulic loss take effect before the
            // repair.
            Run(0.5f);
            ds.RepairAll();
            Assert.All(ds.parts, p => Assert.True(p.damage == 0f && p.state == PartState.Intact && !p.onFire
                && !p.separated && !p.leaking && !p.visualGone && (!p.def.isFuel || p.fuelRemaining == 1f)));
            Assert.Equal(1f, ds.totalFuel01);
            Assert.Equal(1f, ds.hydraulicEfficiency);
            Assert.Equal(0f, ds.TotalDamage01);
            Assert.Equal(3, ds.extinguishCount);
        }

        [Theory]
        [InlineData(0f, 0f, 3.3f, false, PartType.Engine)]
        [InlineData(4f, 0f, 0f, false, PartType.WingTipR)]
        [InlineData(-2.5f, 0f, 1f, false, PartType.FlapL)]
        [InlineData(2.5f, 0f, 2f, false, PartType.WingRootR)]
        [InlineData(2.5f, 0f, -3.5f, false, PartType.FlapR)]
        [InlineData(2.5f, 0f, -3.5f, true, PartType.TailH)]   // a jet's tail reaches past the wing start
        [InlineData(0f, 0.5f, -3.5f, false, PartType.TailV)]
        [InlineData(1f, 0f, -3.5f, false, PartType.TailH)]
        [InlineData(0.5f, 0.8f, 2f, false, PartType.Cockpit)]
        [InlineData(0.5f, 0f, 2f, false, PartType.Fuselage)]
        public void Hit_zones_on_the_P40(float x, float y, float z, bool jet, PartType expected)
        {
            // Each row is a local point on the P40 dims. The jet flag only changes the point (2.5,
            // 0, -3.5), which is FlapR on the single-engine kind and TailH on the jet.
            Assert.Equal(expected, DamageSystem.HitPartOf(new Vector3(x, y, z), AirframeDims.P40, jet));
        }

        [Fact]
        public void Pilot_seat_and_wing_sections_on_the_P40()
        {
            // The seat check is narrow: 0.4 to the side of the seat point, or up at y 1, falls
            // outside it.
            Assert.True(DamageSystem.IsPilotSeat(new Vector3(0f, 0.5f, 1.8f)));
            Assert.False(DamageSystem.IsPilotSeat(new Vector3(0.4f, 0.5f, 1.8f)));
            Assert.False(DamageSystem.IsPilotSeat(new Vector3(0f, 1f, 1.8f)));
            // Wing sections are chosen by position. The centreline at z 2 counts as the left root,
            // x -4 counts as the left tip, and x 3 at z 1 counts as the right flap.
            Assert.Equal(PartType.WingRootL, DamageSystem.WingSectionAt(new Vector3(0f, 0f, 2f)));
            Assert.Equal(PartType.WingTipL, DamageSystem.WingSectionAt(new Vector3(-4f, 0f, 2f)));
            Assert.Equal(PartType.FlapR, DamageSystem.WingSectionAt(new Vector3(3f, 0f, 1f)));
        }
    }
}
