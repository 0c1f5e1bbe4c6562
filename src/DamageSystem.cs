/*
 * Tracks damage to the modules of one aircraft. Init builds an AircraftPart record for each
 * catalog definition and indexes the records by type, engine, fuel and wing side. ResolveHit maps
 * a projectile impact to a module, then applies armour and penetration, fragments, blast and
 * ignition. ReactToDestruction turns destroyed modules into wing separation, panel shedding and
 * kills. Tick, fed a frame delta, advances hydraulics, fuel, fire, dive extinguishing, wing
 * charring and spar failure, recomputes TotalDamage01 and kills the aircraft on fatal states.
 * GetFlightModifiers converts that state into authority, thrust and lift multipliers. Tick and the
 * hit paths read _ac and the lists Init fills, so Init runs first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AirFight
{
    public class DamageSystem
    {
        /// <summary>
        /// Set only by Init; ResolveHit and CollectMarks return early while it is null, but Tick
        /// and the flight queries dereference it directly.
        /// </summary>
        private Aircraft _ac;
        /// <summary>
        /// Passed to BattleRules.RealisticDamage to pick fire damage rate, spread chance, ignition
        /// chance and whether a dead pilot locks the controls.
        /// </summary>
        public DamageMode mode;

        /// <summary>
        /// Kept in catalog order; the index of each record is its bit in DestroyedMask, so only the
        /// first 64 modules take part in hit grading.
        /// </summary>
        public readonly List<AircraftPart> parts = new List<AircraftPart>();
        /// <summary>
        /// One list per PartType in catalog order; First and PartByType return element 0, so direct
        /// hits and collisions only ever land on the first module of a type.
        /// </summary>
        private readonly Dictionary<PartType, List<AircraftPart>> _byType = new Dictionary<PartType, List<AircraftPart>>();
        /// <summary>
        /// Averaged by EngineDamage01 and checked by EnginesOut so thrust reflects multi-engine
        /// airframes.
        /// </summary>
        private readonly List<AircraftPart> _engines = new List<AircraftPart>(); // every Engine module.

        /// <summary>
        /// First module of each key type, cached at the end of Init; each is null when the catalog
        /// has no module of that type, and every reader checks for that.
        /// </summary>
        private AircraftPart _fuselage, _tailV, _tailH, _engine, _cockpit, _pilot, _hydraulics, _radar;

        /// <summary>
        /// Eased toward a target derived from hydraulics damage in Tick and multiplied into every
        /// control authority in GetFlightModifiers.
        /// </summary>
        public float hydraulicEfficiency = 1f;
        /// <summary>
        /// Cleared by a seat hit or by the Pilot module being destroyed; the next Tick then calls
        /// KillStructural("Pilot").
        /// </summary>
        public bool pilotAlive = true;
        /// <summary>
        /// Recomputed at the start of every Tick from the fuel modules, so it lags the current
        /// tick's leaks and fire burn by one frame.
        /// </summary>
        public float totalFuel01 = 1f;
        private bool _jet;
        private bool _delta;
        /// <summary>
        /// Falls back to the P40 dimensions when there is no aircraft or its dims are not valid.
        /// </summary>
        private AirframeDims _dims = AirframeDims.P40;
        public AirframeDims dims { get { return _dims; } }
        public bool isJet { get { return _jet; } }
        public bool deltaWing { get { return _delta; } }
        /// <summary>
        /// Written only by RecomputeAirframeDamage and the reset paths; Tick kills the aircraft
        /// once it exceeds AirframeDeadRatio.
        /// </summary>
        public float TotalDamage01 { get; private set; }
        /// <summary>
        /// Filled in a second pass after the catalog loop, in the same order as parts.
        /// </summary>
        private readonly List<AircraftPart> _fuels = new List<AircraftPart>();
        /// <summary>
        /// Index 0 holds left-side sections and index 1 right-side ones, matching SideOf.
        /// </summary>
        private readonly List<AircraftPart>[] _wing = { new List<AircraftPart>(), new List<AircraftPart>() };

        /// <summary>
        /// Number of unseparated burning modules seen by the last Tick's fire loop; set to 0 when a
        /// dive douses the fires.
        /// </summary>
        public int burningCount;

        // Dive extinguish state: progress counts up while the aircraft dives at
        // DiveExtinguishMinKmh+ and sinks faster than DiveExtinguishSinkMs; full
        // progress douses every burning module.
        public float extinguishProgress;
        /// <summary>
        /// Neither Init nor RepairAll resets this, so it accumulates over the life of the object.
        /// </summary>
        public int extinguishCount; // modules extinguished by dives this run — tuning metric.
        public const float DiveExtinguishMinKmh = 320f;
        public const float DiveExtinguishSinkMs = 22f;
        /// <summary>
        /// Continuous qualifying diving fills extinguishProgress from 0 to 1 in this many seconds.
        /// </summary>
        public const float DiveExtinguishSeconds = 2.5f;
        /// <summary>
        /// See RecomputeAirframeDamage for how this weight pushes TotalDamage01 toward the fatal
        /// ratio.
        /// </summary>
        public const float TornOffWeight = 2f; // a separated module counts as this many fully-lost cores.
        /// <summary>
        /// Compared with a strict greater-than, so exactly 0.9 is still survivable.
        /// </summary>
        public const float AirframeDeadRatio = 0.9f;   // losing this much of the airframe integrity is fatal.
        /// <summary>
        /// At 0.09 per second an untouched section is charred through its full integrity in about
        /// 11.1 seconds.
        /// </summary>
        public const float WingFireCharRate = 0.09f;   // fraction of integrity per second charred off the other sections of a burning wing.
        public const float WingTipX = 3.34f;
        public const float FlapZ = 1.45f;

        /// <summary>
        /// Summed from fuelUnits over fuel definitions while Init walks the catalog; Tick
        /// recomputes its own capacity each frame.
        /// </summary>
        private float _fuelCapacity;

        /// <summary>Initialise subsystem health records from the procedural part catalog.</summary>
        public void Init(Aircraft ac, PartCatalog catalog, DamageMode m)
        {
            // Init clears every collection so it can be called again on the same object.
            _ac = ac;
            mode = m;
            parts.Clear();
            _byType.Clear();
            _fuels.Clear();
            _engines.Clear();
            _wing[0].Clear();
            _wing[1].Clear();
            _fuelCapacity = 0f;
            // _jet, _delta and _dims must be set before the catalog loop because PlaceInternal
            // reads _dims and only runs when _jet is true.
            _jet = ac != null && ac.core.isJet;
            _delta = ac != null && ac.core.deltaWing;
            _dims = (ac != null && ac.dims.valid) ? ac.dims : AirframeDims.P40;
            // Definitions are processed in catalog order, which also decides which module First
            // returns for each type.
            foreach (var def in catalog.parts)
            {
                // Hydraulic/radar/fuel/pilot sit inside the fuselage — on jets they
                // have no authored size, so re-home the internals along the hull.
                // P-40 keeps its authored dims.
                if (_jet && def.localSize.sqrMagnitude < 0.0001f)
                    PlaceInternal(def);
                // The record is created after PlaceInternal so its def already carries the
                // re-homed centre and size.
                var p = new AircraftPart { def = def };
                // Fuel modules start full, and their capacity is added to _fuelCapacity.
                if (def.isFuel) { p.fuelRemaining = 1f; _fuelCapacity += def.fuelUnits; }
                parts.Add(p);
                // Lists are created the first time a type appears.
                if (!_byType.ContainsKey(def.type)) _byType[def.type] = new List<AircraftPart>();
                _byType[def.type].Add(p);
                if (def.type == PartType.Engine) _engines.Add(p);
                if (def.isWingSection)
                {
                    // Only the three left types map to side 0; any other module flagged
                    // isWingSection is filed under the right wing.
                    int side = (def.type == PartType.WingRootL || def.type == PartType.FlapL || def.type == PartType.WingTipL)
                        ? 0 : 1;
                    _wing[side].Add(p);
                }
            }
            // Clears derived state so a re-initialised aircraft starts undamaged even if fields
            // held old values.
            totalFuel01 = 1f; hydraulicEfficiency = 1f; pilotAlive = true; burningCount = 0; TotalDamage01 = 0f;
            _fuselage = First(PartType.Fuselage); _tailV = First(PartType.TailV); _tailH = First(PartType.TailH);
            _engine = First(PartType.Engine); _cockpit = First(PartType.Cockpit); _pilot = First(PartType.Pilot);
            _hydraulics = First(PartType.Hydraulics); _radar = First(PartType.Radar);
            // Separate pass so _fuels keeps the same order as parts.
            foreach (var p in parts)
                if (p.def.isFuel) _fuels.Add(p);
        }
        /// <summary>
        /// Returns null for a type with no modules rather than throwing.
        /// </summary>
        AircraftPart First(PartType t) { List<AircraftPart> l; return _byType.TryGetValue(t, out l) && l.Count > 0 ? l[0] : null; }
        AircraftPart PartByType(PartType t) { return First(t); }

        /// <summary>Re-home jet internals (size 0) along the actual hull.</summary>
        private void PlaceInternal(PartDef def)
        {
            // Reads _dims, so Init sets _dims before any call to this method.
            var a = _dims;
            // Hull length is floored at 1 m and height at 0.5 m so inverted or unsolved dims still
            // yield positive box sizes.
            float len = Mathf.Max(1f, a.noseZ - a.tailZ);
            float h = Mathf.Max(0.5f, a.yMax - a.yMin);

            // Only Pilot, Hydraulics, Radar and Fuel are moved; other zero-size definitions keep
            // their zero size.
            switch (def.type)
            {
                case PartType.Pilot:
                    // The pilot box is the seat volume from the dims, the same volume IsPilotSeat
                    // tests against.
                    def.localCenter = new Vector3(0f, (a.pilotY0 + a.pilotY1) * 0.5f, (a.pilotZ0 + a.pilotZ1) * 0.5f);
                    def.localSize = new Vector3(a.pilotHalfX * 2f, a.pilotY1 - a.pilotY0, a.pilotZ1 - a.pilotZ0);
                    break;
                case PartType.Hydraulics:
                    // just aft of the cabin, low in the hull
                    def.localCenter = new Vector3(0f, a.yMin + h * 0.45f, a.tailZ + len * 0.42f);
                    def.localSize = new Vector3(0.7f, 0.5f, len * 0.22f);
                    break;
                case PartType.Radar:
                    // forward of the pilot, under the nose
                    def.localCenter = new Vector3(0f, a.yMin + h * 0.55f, a.noseZ - len * 0.13f);
                    def.localSize = new Vector3(0.8f, 0.6f, len * 0.10f);
                    break;
                // Fuel definitions are counted from _byType before the current one is added: the
                // first sees 0 and goes rear, and every later one goes front. With tailZ -5 and
                // noseZ 5 (len 10), the rear tank centres at z 0.6 and the front ones at z -0.6.
                case PartType.Fuel:
                    // two feed tanks in the belly
                    List<AircraftPart> l;
                    int fuels = _byType.TryGetValue(PartType.Fuel, out l) ? l.Count : 0;
                    def.localCenter = fuels == 0
                        ? new Vector3(0f, a.yMin + h * 0.45f, a.tailZ + len * 0.56f)   // rear feed
                        : new Vector3(0f, a.yMin + h * 0.45f, a.tailZ + len * 0.44f);  // front feed
                    def.localSize = new Vector3(0.9f, 0.6f, len * 0.14f);
                    break;
            }
        }

        public AircraftPart GetPart(PartType t) { return First(t); }
        /// <summary>
        /// True while any fuel module is leaking and still attached.
        /// </summary>
        public bool FuelLeaking { get { for (int i = 0; i < _fuels.Count; i++) { var p = _fuels[i]; if (p.leaking && !p.separated) return true; } return false; } }

        /// <summary>
        /// Mean Ratio over every engine, separated ones included. Two engines at 0.2 and 0.6 give
        /// 0.4, which GetFlightModifiers turns into a thrust factor of 0.648.
        /// </summary>
        public float EngineDamage01
        {
            get
            {
                if (_engines.Count == 0) return _engine != null ? _engine.Ratio : 0f;
                float sum = 0f;
                for (int i = 0; i < _engines.Count; i++) sum += _engines[i].Ratio;
                return sum / _engines.Count;
            }
        }
        /// <summary>
        /// False as soon as one engine is neither destroyed nor separated; true only when every
        /// engine is gone.
        /// </summary>
        public bool EnginesOut
        {
            get
            {
                if (_engines.Count == 0) return _engine != null && (_engine.state == PartState.Destroyed || _engine.separated);
                for (int i = 0; i < _engines.Count; i++)
                    if (!_engines[i].separated && _engines[i].state != PartState.Destroyed) return false;
                return true; // all engines gone
            }
        }
        /// <summary>
        /// Reports at least 1 when a single Engine module is cached.
        /// </summary>
        public int EngineCount { get { return _engines.Count > 0 ? _engines.Count : (_engine != null ? 1 : 0); } }
        /// <summary>
        /// Radar is lost once its module is destroyed or separated; an aircraft without radar
        /// reports false.
        /// </summary>
        public bool RadarAlive { get { return _radar != null && !_radar.separated && _radar.state != PartState.Destroyed; } }
        public float RadarDamage01 { get { return _radar == null ? 0f : _radar.Ratio; } }

        /// <summary>Return every subsystem to full health (new match / respawn).</summary>
        public void RepairAll()
        {
            // Resets every module to intact, refills fuel and clears fire, leaks, separation and
            // shed-panel flags, including the extinguished flag that blocks re-ignition.
            foreach (var p in parts)
            {
                p.damage = 0f;
                p.state = PartState.Intact;
                p.hits = 0;
                p.onFire = false;
                p.fireTimer = 0f;
                p.extinguished = false;
                p.leaking = false;
                p.separated = false;
                p.visualGone = false;
                if (p.def.isFuel) p.fuelRemaining = 1f;
            }
            // Hydraulic efficiency jumps straight back to 1 instead of easing; extinguishProgress
            // and extinguishCount are left as they are.
            hydraulicEfficiency = 1f;
            pilotAlive = true;
            burningCount = 0;
            totalFuel01 = 1f;
            TotalDamage01 = 0f;
        }

        /// <summary>Resolves a projectile hit on this aircraft.</summary>
        public void ResolveHit(Vector3 worldPoint, Vector3 worldNormal, Vector3 bulletDir, AmmoConfig ammo, int fromTeam, Aircraft from = null)
        {
            // Dead aircraft ignore further hits.
            if (_ac == null || !_ac.alive) return;

            // All zone tests work in the aircraft's local space, using the active airframe dims.
            Vector3 lp = _ac.transform.InverseTransformPoint(worldPoint);
            // The zone only yields a type; PartByType then returns the first module of that type.
            PartType hit = HitPartOf(lp, _dims, _jet);
            var part = PartByType(hit);
            // A round landing on a missing or already separated module does nothing at all, not
            // even impact effects.
            if (part == null || part.separated) return;

            // Player feedback is only given when the player's aircraft hits an aircraft of another
            // team.
            bool playerHit = from != null && from == GameManager.I.player && _ac.team != GameManager.I.playerTeam;

            // Modules already lost before this shot, for grading the hit afterwards.
            ulong destroyedBefore = DestroyedMask();

            // A round that lands in the pilot's seat kills the pilot.
            bool seatHit = IsPilotSeat(lp, _dims);
            if (seatHit)
            {
                // The seat check comes before armour, so a seat hit kills regardless of
                // penetration; the pilot module takes its full integrity as damage.
                if (_pilot != null) { _pilot.ApplyDamage(_pilot.def.integrity); _pilot.hits = 3; }
                pilotAlive = false;
                Fx.Impact(worldPoint, worldNormal, 1.0f, ammo);
                // An earlier kill cause is kept; this one is written only when none is set.
                if (string.IsNullOrEmpty(_ac.killCause)) _ac.killCause = "Cockpit hit";
                _ac.Kill(fromTeam, false);
                if (playerHit) GameManager.I.ReportHit(GameManager.HitKind.Kill);
                return;
            }

            // Armour vs velocity: obliquity raises effective armour.
            float obliquity = Mathf.Clamp01(Mathf.Abs(Vector3.Dot(bulletDir.normalized, worldNormal.normalized)));
            // obliquity is the absolute cosine between the round's path and the surface normal,
            // floored at 0.2, so armour is multiplied by at most 5. With 10 mm of armour struck 60
            // degrees off the normal (cosine 0.5), effective armour is 20 mm and a 13 mm round
            // bounces.
            float armour = part.def.armorMm / Mathf.Max(obliquity, 0.2f);
            float pen = ammo.penetrationMm;
            // Penetration equal to effective armour counts as a penetration.
            bool penetrated = pen >= armour;

            if (!penetrated)
            {
                // Bounce / chip — no internal effects.
                part.ApplyDamage(ammo.tntEquivalent * 1.5f);
                part.RegisterHit();
                Fx.Impact(worldPoint, worldNormal, 0.7f, ammo);
            }
            else
            {
                // Penetration: direct damage scaled by penetration, then fragments into the internals.
                float dmg = (2.5f + ammo.tntEquivalent * 12f) * Mathf.Clamp01(pen / 30f);
                part.ApplyDamage(dmg);
                part.RegisterHit();
                Fx.Impact(worldPoint, worldNormal, 1f, ammo);

                // Fragments carry half the round's penetration and fan out in a cone around its
                // path, each starting 0.2 m past the impact point.
                float fragPen = pen * 0.5f;
                for (int i = 0; i < ammo.fragmentCount; i++)
                {
                    Vector3 d = bulletDir.normalized + Random.insideUnitSphere * 0.35f;
                    d.Normalize();
                    HitInternal(worldPoint + d * 0.2f, d, fragPen, ammo);
                }

                // Only rounds above 0.4 TNT equivalent cause a blast.
                if (ammo.tntEquivalent > 0.4f) Blast(worldPoint, ammo.tntEquivalent);
                // Any penetrating hit on a fuel module starts a leak, burning or not.
                if (part.def.isFuel) part.leaking = true;
                if (ammo.incendiary) TryIgnite(part, worldPoint);
            }

            // The hit marker and the 10 points for a penetration are given before the hit is
            // graded.
            if (playerHit)
            {
                GameManager.I.hitMarkerTime = 0.12f;
                if (penetrated) GameManager.I.playerScore += 10;
            }
            // Only the struck module is processed here; modules destroyed by Blast are picked up
            // by the next Tick's destruction sweep.
            ReactToDestruction(part, worldPoint);

            // Grade the player's hit: a round that loses a new module reads as fatal.
            if (playerHit)
            {
                // Bits set now but clear before the shot show which modules this round newly lost.
                ulong destroyedAfter = DestroyedMask();
                bool moduleLost = (destroyedAfter & ~destroyedBefore) != 0ul;
                GameManager.I.ReportHit(GradeHit(!_ac.alive, moduleLost, BrokenCoreCount()));
            }
        }

        /// <summary>Bitmask of destroyed/separated modules, for edge detection on hit reads.</summary>
        ulong DestroyedMask()
        {
            // Bit i mirrors parts[i]; modules beyond the 64th index are never recorded.
            ulong m = 0;
            for (int i = 0; i < parts.Count && i < 64; i++)
            {
                var st = parts[i].state;
                if (st == PartState.Destroyed || st == PartState.Separated) m |= 1ul << i;
            }
            return m;
        }

        /// <summary>Count of destroyed or separated modules, flaps excluded.</summary>
        public int BrokenCoreCount()
        {
            int n = 0;
            for (int i = 0; i < parts.Count; i++)
            {
                var p = parts[i];
                if (p.def.isFlap) continue;
                // Counts every state ordered at or after Destroyed in PartState; flap modules
                // never count.
                if (p.state >= PartState.Destroyed) n++;
            }
            return n;
        }

        /// <summary>Pure grade mapping: kill, module lost, two or more broken cores, or a plain hit.</summary>
        public static GameManager.HitKind GradeHit(bool targetDead, bool moduleLost, int brokenCores)
        {
            // Checks run in priority order, so a kill outranks a lost module and a lost module
            // outranks heavy damage.
            if (targetDead) return GameManager.HitKind.Kill;
            if (moduleLost) return GameManager.HitKind.Fatal;
            if (brokenCores >= 2) return GameManager.HitKind.Heavy;
            return GameManager.HitKind.Hit;
        }

        private void HitInternal(Vector3 worldFrom, Vector3 dir, float pen, AmmoConfig ammo)
        {
            // Works in local space so the ray can be tested against the modules' local boxes.
            Vector3 lf = _ac.transform.InverseTransformPoint(worldFrom);
            Vector3 ld = _ac.transform.InverseTransformDirection(dir);

            // Ray vs part AABBs.
            AircraftPart best = null;
            // The nearest box with a positive entry distance wins; a box that contains the
            // fragment's start point reports t = 0 and is skipped.
            float bestT = float.MaxValue;
            foreach (var p in parts)
            {
                // External modules and separated modules never stop fragments.
                if (p.def.isExternal || p.separated) continue;
                float t;
                if (RayAabb(lf, ld, p.def.localCenter, p.def.localSize, out t) && t > 0f && t < bestT)
                { bestT = t; best = p; }
            }
            if (best == null) return;

            // Fragments meet armour as if it were about 1.43 times thicker, whatever their angle.
            // 7 mm of armour becomes 10 mm, which a fragment from a 20 mm round (10 mm after
            // halving) just penetrates.
            float effectiveArmour = best.def.armorMm / 0.7f;
            if (pen < effectiveArmour) return;

            // A fragment that gets through deals a flat 1.5 plus 6 per unit of TNT equivalent.
            float dmg = 1.5f + ammo.tntEquivalent * 6f;
            best.ApplyDamage(dmg); best.RegisterHit();

            // The entry point on the struck box, in world space, is used for fire and destruction
            // effects.
            Vector3 posW = _ac.transform.TransformPoint(lf + ld * bestT);
            if (ammo.incendiary)
                TryIgnite(best, posW);

            ReactToDestruction(best, posW);
        }

        private void Blast(Vector3 worldFrom, float tnt)
        {
            Vector3 lf = _ac.transform.InverseTransformPoint(worldFrom);
            // Radius grows from 0.6 m by 1.2 m per unit of TNT, and damage falls off linearly to
            // zero at the edge. With 1.0 TNT the radius is 1.8 m, and a module centred 0.9 m away
            // takes 8 * 0.5 = 4.
            float radius = 0.6f + tnt * 1.2f;
            foreach (var p in parts)
            {
                if (p.def.isExternal || p.separated) continue;
                // Distance is measured to each module's local centre, not to its box.
                float d = Vector3.Distance(lf, p.def.localCenter);
                if (d < radius) p.ApplyDamage(tnt * 8f * (1f - d / radius));
            }
        }

        private void ReactToDestruction(AircraftPart part, Vector3 worldPoint)
        {
            // Tick calls this for every destroyed or separated module each frame, so each step
            // relies on its own guard to avoid repeating: TryIgnite checks onFire, Separate is
            // gated on separated, and ShedPanels checks visualGone.
            if (part.state != PartState.Destroyed && !part.separated) return;

            // A destroyed fuel module always leaks and tries to ignite; fuel ignition uses a
            // chance of 1 unless the module was extinguished earlier.
            if (part.def.isFuel) { part.leaking = true; TryIgnite(part, worldPoint); }

            // Structural node losses.
            switch (part.type)
            {
                case PartType.Fuselage:
                    // Losing the fuselage kills the aircraft at once.
                    _ac.KillStructural("Fuselage"); break;
                case PartType.Pilot:
                    // The pilot's death is carried out in Tick through pilotAlive.
                    pilotAlive = false; break;
                case PartType.Hydraulics:
                    // handled in tick via efficiency
                    break;
            }

            // A burning fuel module on a wing is not separated by its own destruction; Tick
            // separates it once WingBurntOut reports the rest of that wing gone.
            bool fuelFire = part.def.isFuel && part.onFire;
            // Any other destroyed wing section detaches immediately.
            if (part.def.isWingSection && !part.separated
                && !fuelFire)
                part.Separate();

            // Losing a wing root drags the whole wing out with it.
            if (part.separated && IsWingRoot(part.type))
                SeparateWing(SideOf(part.type));

            // A burning fuel module sheds its panels only once it has separated.
            if (!fuelFire || part.separated)
                ShedPanels(part, worldPoint);
        }

        /// <summary>
        /// Roots matter separately because losing one takes the whole wing, and both roots gone is
        /// fatal in Tick.
        /// </summary>
        static bool IsWingRoot(PartType t)
        {
            return t == PartType.WingRootL || t == PartType.WingRootR;
        }

        /// <summary>0 = left, 1 = right, -1 = not a wing section.</summary>
        public static int SideOf(PartType t)
        {
            switch (t)
            {
                case PartType.WingRootL: case PartType.FlapL: case PartType.WingTipL:
                    return 0;
                case PartType.WingRootR: case PartType.FlapR: case PartType.WingTipR:
                    return 1;
                default: return -1;
            }
        }

        /// <summary>Separate every module of one wing as soon as its root goes.</summary>
        private void SeparateWing(int side)
        {
            // Out-of-range sides, such as -1 from SideOf, are ignored.
            if (side < 0 || side > 1) return;
            var list = _wing[side];
            for (int i = 0; i < list.Count; i++)
            {
                var p = list[i];
                if (!p.separated) p.Separate();
            }
        }

        /// <summary>Rip this module's panels off around the point where the killing round struck.</summary>
        private void ShedPanels(AircraftPart part, Vector3 worldPoint)
        {
            // visualGone is set only when Breakup actually shed at least one panel, so a module
            // with nothing shed tries again on later calls.
            if (part.visualGone) return;
            Bounds mb;
            // Modules without a panel box, such as internals, shed nothing.
            if (!ModuleBox(part.type, out mb)) return;
            int shed = Breakup.ShedModule(_ac, mb, worldPoint);
            if (shed > 0) part.visualGone = true;
        }

        /// <summary>
        /// Collect the panel-box centres of destroyed modules within <paramref name="radius"/>
        /// of a world point, with a flag per module telling whether it is fully lost.
        /// </summary>
        public void CollectMarks(Vector3 worldPoint, float radius, List<Vector3> centers, List<bool> black)
        {
            // Both lists are cleared before anything else, so an aircraft with no owner returns
            // them empty.
            if (centers == null || black == null) return;
            centers.Clear(); black.Clear();
            if (_ac == null) return;
            var lw = _ac.transform.InverseTransformPoint(worldPoint);
            for (int i = 0; i < parts.Count; i++)
            {
                var p = parts[i];
                // Only attached modules at or past Destroyed produce marks.
                if (p.separated || p.state < PartState.Destroyed) continue;
                Bounds mb;
                if (!ModuleBox(p.type, out mb)) continue;
                // Inside the module box or within the radius of it.
                if (Vector3.Distance(lw, mb.ClosestPoint(lw)) > radius) continue;
                centers.Add(_ac.transform.TransformPoint(mb.center));
                // The flag is true for the Destroyed or Separated states; any other state ordered
                // after Destroyed reports false.
                black.Add(p.state == PartState.Destroyed || p.separated || p.state == PartState.Separated);
            }
        }

        /// <summary>Local-space panel box of one lost module (wing sections split at the flap join).</summary>
        bool ModuleBox(PartType t, out Bounds b)
        {
            // Jets with valid dims get boxes derived from the airframe; every other case uses the
            // fixed table below.
            if (_jet && _dims.valid)
            {
                // Guards so unsolved dims never produce inverted boxes.
                AirframeDims a = _dims;
                // Floors on length and height keep sizes positive when dims are unsolved.
                float len = Mathf.Max(2f, a.noseZ - a.tailZ);
                float yc = (a.yMin + a.yMax) * 0.5f;
                float h = Mathf.Max(0.7f, a.yMax - a.yMin);
                float e0 = a.wingStartX, e1 = a.wingBreakX, w = a.spanX;
                float flapZ0 = a.tailZBreak, flapZ1 = a.flapZ;
                float cZ0 = a.cockpitZ0;
                // Each guard restores ordering: a flap end not aft of its start gets 6% of length,
                // a cockpit start not ahead of the flap end is pushed 18% of length forward, and a
                // break or span not outboard of the previous edge gets 0.5 m more.
                if (flapZ1 <= flapZ0) flapZ1 = flapZ0 + len * 0.06f;
                if (cZ0 <= flapZ1) cZ0 = flapZ1 + len * 0.18f;
                if (e1 <= e0) e1 = e0 + 0.5f;
                if (w <= e1) w = e1 + 0.5f;
                // s mirrors the same box to negative x for left-side sections.
                float s = (t == PartType.WingRootL || t == PartType.FlapL || t == PartType.WingTipL) ? -1f : 1f;
                switch (t)
                {
                    case PartType.WingRootL: case PartType.WingRootR:
                        // The root spans from the wing start to the wing break, running from the
                        // flap end to the cockpit start. With wingStartX 1 and wingBreakX 3 it is
                        // 2 m wide and centred at x = ±2.
                        b = new Bounds(new Vector3(s * (e0 + e1) * 0.5f, yc, (flapZ1 + cZ0) * 0.5f),
                                       new Vector3(e1 - e0, h, cZ0 - flapZ1));
                        return true;
                    case PartType.FlapL: case PartType.FlapR:
                        b = new Bounds(new Vector3(s * (e0 + e1) * 0.5f, yc, (flapZ0 + flapZ1) * 0.5f),
                                       new Vector3(e1 - e0, h, flapZ1 - flapZ0));
                        return true;
                    case PartType.WingTipL: case PartType.WingTipR:
                        // The tip runs from the wing break out to spanX and covers the full chord
                        // from the tail break to the cockpit start, flap area included.
                        b = new Bounds(new Vector3(s * (e1 + w) * 0.5f, yc, (flapZ0 + cZ0) * 0.5f),
                                       new Vector3(w - e1, h, cZ0 - flapZ0));
                        return true;
                    case PartType.TailV:
                        b = new Bounds(new Vector3(0f, a.yMax - len * 0.05f, a.tailZ + len * 0.09f),
                                       new Vector3(Mathf.Max(0.9f, a.finHalfX * 2f), len * 0.14f, len * 0.18f));
                        return true;
                    case PartType.TailH:
                        b = new Bounds(new Vector3(0f, yc, a.tailZ + len * 0.12f),
                                       new Vector3(Mathf.Max(2f, a.spanX * 1.4f), len * 0.05f, len * 0.16f));
                        return true;
                    case PartType.Engine:
                        b = new Bounds(new Vector3(0f, yc, (a.engineZ0 + a.engineZ1) * 0.5f),
                                       new Vector3(Mathf.Max(1f, a.engineHalfX * 2f), h * 0.8f, Mathf.Max(0.8f, a.engineZ1 - a.engineZ0)));
                        return true;
                    case PartType.Cockpit:
                        b = new Bounds(new Vector3(0f, a.cockpitYMin + h * 0.18f, (a.cockpitZ0 + a.cockpitZ1) * 0.5f),
                                       new Vector3(Mathf.Max(0.9f, a.cockpitHalfX * 2f), h * 0.45f, Mathf.Max(0.8f, a.cockpitZ1 - a.cockpitZ0)));
                        return true;
                    default:
                        b = default(Bounds);
                        return false;
                }
            }
            // Fixed boxes for the non-jet layout; every left-side box mirrors its right-side twin
            // in x.
            switch (t)
            {
                case PartType.WingRootR:
                    b = new Bounds(new Vector3(2.75f, -0.38f, 2.15f), new Vector3(1.17f, 0.95f, 1.41f)); return true;
                case PartType.FlapR:
                    b = new Bounds(new Vector3(2.75f, -0.38f, 0.9f), new Vector3(1.17f, 0.95f, 1.1f)); return true;
                case PartType.WingTipR:
                    b = new Bounds(new Vector3(4.53f, -0.38f, 1.72f), new Vector3(2.39f, 0.95f, 2.26f)); return true;
                case PartType.WingRootL:
                    b = new Bounds(new Vector3(-2.75f, -0.38f, 2.15f), new Vector3(1.17f, 0.95f, 1.41f)); return true;
                case PartType.FlapL:
                    b = new Bounds(new Vector3(-2.75f, -0.38f, 0.9f), new Vector3(1.17f, 0.95f, 1.1f)); return true;
                case PartType.WingTipL:
                    b = new Bounds(new Vector3(-4.53f, -0.38f, 1.72f), new Vector3(2.39f, 0.95f, 2.26f)); return true;
                case PartType.TailV:
                    b = new Bounds(new Vector3(0f, 0.72f, -3.65f), new Vector3(0.95f, 0.85f, 1.05f)); return true;
                case PartType.TailH:
                    b = new Bounds(new Vector3(0f, -0.05f, -3.62f), new Vector3(3.95f, 0.78f, 1.05f)); return true;
                case PartType.Engine:
                    b = new Bounds(new Vector3(0f, -0.50f, 3.32f), new Vector3(2.25f, 1.7f, 1.5f)); return true;
                case PartType.Cockpit:
                    b = new Bounds(new Vector3(0f, 0.68f, 1.95f), new Vector3(1.25f, 0.65f, 1.3f)); return true;
                default: b = default(Bounds); return false;
            }
        }

        /// <summary>True while something burns and the aircraft dives fast and steeply enough to blow the fire out.</summary>
        public bool DiveCanExtinguish()
        {
            // Qualifies only while something burns, airspeed is at least 320 km/h and vertical
            // speed is -22 m/s or lower.
            return burningCount > 0
                && _ac.SpeedKmh >= DiveExtinguishMinKmh
                && _ac.Velocity.y <= -DiveExtinguishSinkMs;
        }

        private void UpdateDiveExtinguish(float dt)
        {
            // Progress rises by dt / 2.5 while the dive holds and falls by 0.4 per second
            // otherwise. A 1.5 s dive reaches 0.6 and then drains to 0 in 1.5 s once the dive is
            // broken.
            if (DiveCanExtinguish())
                extinguishProgress = Mathf.Clamp01(extinguishProgress + dt / DiveExtinguishSeconds);
            else if (extinguishProgress > 0f)
                extinguishProgress = Mathf.Max(0f, extinguishProgress - dt * 0.4f);

            if (extinguishProgress < 1f) return;
            int extinguished = 0;
            for (int i = 0; i < parts.Count; i++)
            {
                var p = parts[i];
                if (!p.onFire || p.separated) continue;
                // Setting extinguished makes TryIgnite refuse this module until RepairAll clears
                // the flag.
                p.onFire = false; p.fireTimer = 0f; p.extinguished = true;
                extinguished++;
            }
            // burningCount is zeroed only when something was actually doused.
            if (extinguished > 0) { extinguishCount += extinguished; burningCount = 0; }
            // Progress restarts from zero even when nothing was burning to put out.
            extinguishProgress = 0f;
        }

        /// <summary>Advance fires, convert/leak fuel, spread structural damage, derive consequences.</summary>
        public void Tick(float dt)
        {
            // Hydraulic damage degrades control authority.
            float hydraulicTarget = 1f;
            // Target efficiency falls linearly from 1 to 0.16 as hydraulics damage rises, and
            // moves at most 0.6 per second. A Ratio of 0.5 gives a target of 0.58, reached from 1
            // in 0.7 s.
            if (_hydraulics != null) hydraulicTarget = Mathf.Lerp(1f, 0.16f, _hydraulics.Ratio);
            hydraulicEfficiency = Mathf.MoveTowards(hydraulicEfficiency, hydraulicTarget, dt * 0.6f);

            // Fuel totals.
            float cap = 0f, now = 0f;
            foreach (var f in _fuels)
            {
                cap += f.def.fuelUnits;
                // Destroyed or separated tanks count as empty but still add to capacity, so losing
                // a full tank cuts totalFuel01 by its share.
                float r = (f.separated || f.state == PartState.Destroyed) ? 0f : f.fuelRemaining;
                now += f.def.fuelUnits * r;
            }
            totalFuel01 = cap > 0f ? Mathf.Clamp01(now / cap) : 0f;

            // Leaks: on a leaking tank the flowing fuel drains, fill 100%→0% in ~16.7 s.
            foreach (var f in _fuels)
                if (f.leaking && !f.onFire && !f.separated && f.state != PartState.Destroyed)
                    f.fuelRemaining = Mathf.Max(0f, f.fuelRemaining - dt * 0.06f);

            // Fires: damage toggle. Realistic mode raises the spread chance.
            int burn = 0;
            bool real = BattleRules.RealisticDamage(mode);
            // The spread chance is a rate per second, scaled by dt below.
            float ignite = real ? 0.55f : 0.22f;
            foreach (var p in parts)
            {
                if (!p.onFire || p.separated) continue;
                burn++;
                p.fireTimer += dt;
                if (p.state != PartState.Destroyed && p.state != PartState.Separated)
                    p.ApplyDamage(dt * 6.0f * (real ? 1.4f : 0.8f));
                if (p.def.isFuel) p.fuelRemaining = Mathf.Max(0f, p.fuelRemaining - dt * 0.5f);
                // Spread starts only after 1.2 s of burning. At dt 0.02 in realistic mode each
                // frame has about a 1.1% chance to light the nearest neighbour.
                if (p.fireTimer > 1.2f && Random.value < ignite * dt)
                    IgniteNeighbour(PartWorld(p));
                ReactToDestruction(p, PartWorld(p));
            }
            // Counted before dive extinguishing runs, so a dive that douses everything overwrites
            // this with 0 in the same frame.
            burningCount = burn;

            UpdateDiveExtinguish(dt);

            // A burning wing section chars the rest of its wing.
            for (int i = 0; i < parts.Count; i++)
            {
                if (!parts[i].onFire || parts[i].separated) continue;
                // Runs after extinguishing, so doused sections stop charring their wing.
                CharWing(parts[i], dt);
            }

            // Spar: a wing section that reaches its shear threshold separates.
            foreach (var s in _wing)
                foreach (var p in s)
                    CheckSpar(p);

            // Recomputed after spar checks so newly separated sections count with TornOffWeight in
            // this frame's fatal check.
            RecomputeAirframeDamage();

            // React to every part that is destroyed or separated.
            for (int i = 0; i < parts.Count; i++)
            {
                var p = parts[i];
                if (p.state != PartState.Destroyed && !p.separated) continue;
                // This sweep also picks up modules destroyed by Blast, fire, charring or
                // collisions that did not react when they were damaged.
                ReactToDestruction(p, PartWorld(p));
            }
            // A burning fuel module on a wing separates once the rest of that wing has burnt out.
            for (int i = 0; i < parts.Count; i++)
            {
                var p = parts[i];
                // Wing fuel modules that kept burning because of ReactToDestruction's fuel-fire
                // rule detach here once every non-root section of their wing is destroyed or gone.
                if (p.def.isFuel && p.def.isWingSection && p.onFire && !p.separated
                    && WingBurntOut(SideOf(p.type)))
                {
                    p.Separate();
                    ReactToDestruction(p, PartWorld(p));
                }
            }

            // Kill checks run in order, and each returns after the first kill so KillStructural is
            // called at most once per Tick.
            if (!pilotAlive) { _ac.KillStructural("Pilot"); return; }
            if (TotalDamage01 > AirframeDeadRatio) { _ac.KillStructural("Airframe destroyed"); return; }
            // Both wing roots gone is structural failure — a tip alone never is.
            bool bothInnerWingsOff = true;
            for (int s = 0; s < 2; s++)
            {
                // A wing with no root module counts as attached, so an airframe without roots
                // never fails this way.
                AircraftPart root = _wing[s].Find(p => IsWingRoot(p.type));
                if (root == null || !root.separated) { bothInnerWingsOff = false; break; }
            }
            if ((_fuselage != null && _fuselage.state == PartState.Destroyed) || bothInnerWingsOff)
                _ac.KillStructural("Structural");
        }

        void RecomputeAirframeDamage()
        {
            // Capped module damage plus double integrity for each destroyed or
            // separated module, over the total integrity.
            float denom = 0f, lost = 0f;
            foreach (var p in parts)
            {
                // Worked example: total integrity 100; one module of integrity 20 destroyed with
                // 20 damage adds 20 + 40 = 60, giving 0.6. A second module of integrity 10 lost
                // the same way adds 30, giving 0.9, which is not above the fatal ratio, so any
                // further damage kills.
                denom += p.def.integrity;
                lost += Mathf.Min(p.damage, p.def.integrity);
                if (p.separated || p.state == PartState.Destroyed)
                    lost += p.def.integrity * TornOffWeight;
            }
            TotalDamage01 = denom > 0f ? Mathf.Clamp01(lost / denom) : 0f;
        }

        /// <summary>A burning wing section chars the other intact sections of the same wing.</summary>
        void CharWing(AircraftPart src, float dt)
        {
            // Only wing sections char their neighbours; other burning modules return here.
            int side = SideOf(src.type);
            if (side < 0) return;
            var list = _wing[side];
            for (int i = 0; i < list.Count; i++)
            {
                var p = list[i];
                if (p == src || p.separated || p.state == PartState.Destroyed) continue;
                // Each other attached, not yet destroyed section of that wing loses 9% of its own
                // integrity per second.
                p.ApplyDamage(dt * p.def.integrity * WingFireCharRate);
            }
        }

        /// <summary>True when every non-root section of the wing is destroyed or gone.</summary>
        bool WingBurntOut(int side)
        {
            // Returns true for a wing whose only sections are roots, or an empty wing.
            if (side < 0 || side > 1) return false;
            var list = _wing[side];
            for (int i = 0; i < list.Count; i++)
            {
                var p = list[i];
                if (!IsWingRoot(p.type) && p.state != PartState.Destroyed && !p.separated) return false;
            }
            return true;
        }

        void CheckSpar(AircraftPart wing)
        {
            if (wing == null || wing.separated) return;
            // Only modules flagged as structural spars can shear off, once their damage ratio
            // reaches their own threshold.
            if (wing.def.isStructuralSpar && wing.Ratio >= wing.def.sparThreshold)
                wing.Separate();
        }

        /// <summary>World position of a part: its panel box centre, or its local centre.</summary>
        public Vector3 PartWorld(AircraftPart p)
        {
            Bounds mb;
            // The panel box centre is preferred so effects sit on the visible section; internals
            // fall back to their local centre.
            if (ModuleBox(p.type, out mb)) return _ac.transform.TransformPoint(mb.center);
            return _ac.transform.TransformPoint(p.def.localCenter);
        }

        /// <summary>Try to set the nearest non-burning internal part within 2.2 m alight.</summary>
        private void IgniteNeighbour(Vector3 worldFrom)
        {
            AircraftPart best = null;
            // The search starts at 2.2 m, so only modules strictly closer than that qualify, and
            // the nearest one wins.
            float bestD = 2.2f;
            foreach (var p in parts)
            {
                if (p.onFire || p.separated || p.def.isExternal) continue;
                float d = Vector3.Distance(worldFrom, _ac.transform.TransformPoint(p.def.localCenter));
                if (d < bestD) { bestD = d; best = p; }
            }
            if (best != null)
                TryIgnite(best, _ac.transform.TransformPoint(best.def.localCenter));
        }

        private void TryIgnite(AircraftPart part, Vector3 worldPoint)
        {
            // A module doused by a dive can never be re-ignited until RepairAll.
            if (part.onFire || part.extinguished) return;
            float chance = BattleRules.RealisticDamage(mode) ? 0.9f : 0.45f;
            // Fuel modules use a chance of 1, overriding both mode chances.
            if (part.def.isFuel) chance = 1f;
            if (Random.value < chance)
            {
                part.onFire = true;
                part.fireTimer = 0f;
                Fx.Explosion(worldPoint, 0.3f);
            }
        }

        /// <summary>Lift fraction left on one wing (0 = left, 1 = right).</summary>
        public float SideLift(int side)
        {
            // Invalid sides and wings with no sections report full lift.
            if (side < 0 || side > 1) return 1f;
            var list = _wing[side];
            if (list.Count == 0) return 1f;
            float lift = 0f;
            foreach (var p in list)
            {
                if (p.separated) continue;
                // Each attached section gives its liftShare, scaled from 1 down to 0.4 as its
                // damage ratio rises; separated sections give nothing. A root with share 0.6 at
                // Ratio 0.5 gives 0.42, and if the tip is gone the wing's total is 0.42.
                lift += p.def.liftShare * Mathf.Lerp(1f, 0.4f, p.Ratio);
            }
            return Mathf.Clamp01(lift);
        }

        /// <summary>Flight penalties derived from the current damage.</summary>
        public DamageModifiers GetFlightModifiers()
        {
            float ctrl = hydraulicEfficiency;
            // Thrust follows every engine: none left gives 0, otherwise their mean damage.
            float engineMul = EnginesOut ? 0f : Mathf.Lerp(1f, 0.12f, EngineDamage01);
            // Fuel does not limit thrust until the tanks fall below 25%. At 10% fuel the factor is
            // 0.4.
            float fuelMul = Mathf.Lerp(0f, 1f, Mathf.Clamp01(totalFuel01 * 4f));
            float thrust = engineMul * fuelMul;
            float pitch = _tailH != null ? Mathf.Lerp(1f, 0.2f, _tailH.Ratio) : 1f;
            float yaw = _tailV != null ? Mathf.Lerp(1f, 0.2f, _tailV.Ratio) : 1f;
            float left = SideLift(0);
            float right = SideLift(1);
            // Each wing keeps a 0.35 floor, and the two are multiplied. Left lift 0.42 and right
            // lift 1 give 0.623.
            float roll = (0.35f + 0.65f * left) * (0.35f + 0.65f * right);
            return new DamageModifiers
            {
                controlAuthorityMul = ctrl,
                thrustMul = thrust,
                pitchAuthorityMul = pitch * ctrl,
                yawAuthorityMul = yaw * ctrl,
                rollAuthorityMul = roll * ctrl,
                leftWingLiftMul = left,
                rightWingLiftMul = right,
                pilotLocked = BattleRules.RealisticDamage(mode) && !pilotAlive
            };
        }

        /// <summary>Apply collision damage to the zone that struck; hard impacts also damage the fuselage.</summary>
        public void ApplyCollision(string zone, float severity)
        {
            // Only these four zone strings are recognised; any other string strikes the fuselage,
            // and "tail" always strikes the vertical tail.
            PartType t = zone == "engine" ? PartType.Engine
                : zone == "tail" ? PartType.TailV
                : zone == "wingR" ? ImpactWingSection(1)
                : zone == "wingL" ? ImpactWingSection(0)
                : PartType.Fuselage;
            var part = PartByType(t);
            if (part != null && !part.separated)
            {
                // Mathf.Lerp clamps severity to 0..1, so damage runs from 0.4 to 1.3 times the
                // module's integrity. Severity 0.8 deals 1.12 times integrity.
                part.ApplyDamage(Mathf.Lerp(0.4f, 1.3f, severity) * part.def.integrity);
                // Milder impacts leave destruction handling to the next Tick sweep.
                if (severity > 0.6f) ReactToDestruction(part, _ac.transform.position);
            }
            if (severity > 0.6f)
            {
                var fus = PartByType(PartType.Fuselage);
                if (fus != null && !fus.separated && fus.state != PartState.Destroyed)
                {
                    // Extra fuselage damage ramps from 0 at severity 0.6 to 1.2 times integrity at
                    // 1.0. Severity 0.8 adds 0.6 times integrity.
                    fus.ApplyDamage(Mathf.Lerp(0f, fus.def.integrity * 1.2f, Mathf.Clamp01((severity - 0.6f) / 0.4f)));
                    ReactToDestruction(fus, _ac.transform.position);
                }
            }
        }

        /// <summary>Which part a local-space hit point lands on.</summary>
        public static PartType HitPartOf(Vector3 lp, AirframeDims d, bool jet)
        {
            // Tests run in order and the first match wins: engine box, wings, tail, cockpit, then
            // fuselage.
            if (lp.z >= d.engineZ0 && lp.z <= d.engineZ1 && Mathf.Abs(lp.x) < d.engineHalfX && lp.y < d.engineYMax)
                return PartType.Engine;
            // For jets, wing hits count only forward of the tail break, so wide tailplanes stay
            // tail; non-jets treat any point beyond the wing start as wing.
            if (Mathf.Abs(lp.x) > d.wingStartX && (!jet || lp.z > d.tailZBreak))
                return WingSectionAt(lp, d);
            if (lp.z < d.tailZBreak)
                return Mathf.Abs(lp.x) < d.finHalfX ? PartType.TailV : PartType.TailH;
            if (lp.z > d.cockpitZ0 && lp.z < d.cockpitZ1 && lp.y > d.cockpitYMin)
                return PartType.Cockpit;
            return PartType.Fuselage;
        }

        public static PartType HitPartOf(Vector3 lp)
        {
            return HitPartOf(lp, AirframeDims.P40, false);
        }

        public static bool IsPilotSeat(Vector3 lp)
        {
            return IsPilotSeat(lp, AirframeDims.P40);
        }

        public static bool IsPilotSeat(Vector3 lp, AirframeDims d)
        {
            // All bounds are strict, so a point exactly on a face of the seat box is not a seat
            // hit.
            return Mathf.Abs(lp.x) < d.pilotHalfX
                && lp.y > d.pilotY0 && lp.y < d.pilotY1
                && lp.z > d.pilotZ0 && lp.z < d.pilotZ1;
        }

        public static PartType WingSectionAt(Vector3 lp)
        {
            return WingSectionAt(lp, AirframeDims.P40);
        }

        public static PartType WingSectionAt(Vector3 lp, AirframeDims d)
        {
            bool right = lp.x > 0f;
            // Outboard of the wing break is tip; inboard, points aft of flapZ are flap and the
            // rest is root. Positive x is the right wing.
            if (Mathf.Abs(lp.x) > d.wingBreakX) return right ? PartType.WingTipR : PartType.WingTipL;
            if (lp.z < d.flapZ) return right ? PartType.FlapR : PartType.FlapL;
            return right ? PartType.WingRootR : PartType.WingRootL;
        }

        /// <summary>The wing section a collision on one side strikes: root if attached, else tip, else the root type.</summary>
        private PartType ImpactWingSection(int side)
        {
            var list = _wing[side];
            var root = list.Find(p => IsWingRoot(p.type));
            // Collisions strike the attached root first, then an attached tip.
            if (root != null && !root.separated) return root.type;
            var tip = list.Find(p => p.type == PartType.WingTipL || p.type == PartType.WingTipR);
            if (tip != null && !tip.separated) return tip.type;
            // With both gone the root type is returned anyway; ApplyCollision then finds it
            // separated and applies nothing to the wing.
            return side == 0 ? PartType.WingRootL : PartType.WingRootR;
        }

        /// <summary>Slab test of a ray against an axis-aligned box; t is the entry distance (0 if inside).</summary>
        private static bool RayAabb(Vector3 origin, Vector3 dir, Vector3 center, Vector3 size, out float t)
        {
            t = 0f;
            Vector3 min = center - size * 0.5f;
            Vector3 max = center + size * 0.5f;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = dir[axis], lo = min[axis], hi = max[axis];
                // A ray parallel to a slab misses unless its origin already lies between that
                // slab's faces.
                if (Mathf.Abs(d) < 1e-6f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                // Entry and exit distances per axis are ordered so negative directions work; the
                // ray misses once the latest entry passes the earliest exit.
                float t0 = (lo - o) / d, t1 = (hi - o) / d;
                if (t0 > t1) { float tmp = t0; t0 = t1; t1 = tmp; }
                tNear = Mathf.Max(tNear, t0);
                tFar = Mathf.Min(tFar, t1);
                if (tNear > tFar) return false;
            }
            // t is clamped to 0 whenever tNear is not positive, which covers an origin inside the
            // box and a box lying wholly behind the origin; HitInternal's t > 0 test drops both.
            t = tNear > 0f ? tNear : 0f;
            return true;
        }
    }
}
