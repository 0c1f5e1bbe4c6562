using System.Collections.Generic;
using UnityEngine;

namespace AirFight
{
    // Jet exhaust for every engine of a jet aircraft.
    //
    // One nozzle per engine, placed at the tail, each with two meshes:
    //   - an additive flame whose length and brightness follow throttle and
    //     afterburner;
    //   - a heat-haze plume, drawn only within HazeRange of the camera, which
    //     requests the HeatHazeGrab on frames it is visible.
    // A single point light glows while the afterburner is lit and the aircraft
    // is near the camera.
    public class JetExhaust : MonoBehaviour
    {
        /// <summary>
        /// Flame and haze are both children of tf, so tf's localScale (the radius) applies to each
        /// of them; each keeps its own length on its own transform.
        /// </summary>
        private struct Plume
        {
            public Transform tf;
            public MeshRenderer flame;
            public MeshRenderer haze;
        }

        private Aircraft _ac;
        private Plume[] _noz;
        private Light _glow;
        private MaterialPropertyBlock _mpb;
        private float _seed;

        private static Mesh     _flameMesh;
        private static Mesh     _hazeMesh;
        private static Material _flameMat;
        private static Material _hazeMat;
        private static Texture2D _noise;

        // Heat haze is only drawn within this distance of the camera.
        private const float HazeRange = 160f;

        public int  NozzleCount          => _noz == null ? 0 : _noz.Length;
        public bool AfterburnerOn        { get; private set; }
        public float FlameIntensity      { get; private set; }
        public float HazeStrength        { get; private set; }
        public float FlameLength         { get; private set; }
        public LightRenderMode GlowMode  => _glow != null ? _glow.renderMode : LightRenderMode.Auto;

        // Attach to a jet Aircraft at spawn.
        public static JetExhaust Attach(Aircraft ac)
        {
            // Only jets get an exhaust. An existing component is reused, and Build does nothing
            // once nozzles exist.
            if (ac == null || ac.core == null || !ac.core.isJet) return null;
            JetExhaust exhaust = ac.GetComponent<JetExhaust>();
            if (exhaust == null) exhaust = ac.gameObject.AddComponent<JetExhaust>();
            exhaust._ac = ac;
            exhaust.Build();
            return exhaust;
        }

        private void Awake()
        {
            // When Attach adds the component, Awake runs before _ac is assigned. This fallback
            // covers components added any other way.
            if (_ac == null) _ac = GetComponent<Aircraft>();
        }

        private void Build()
        {
            if (_noz != null || _ac == null) return;
            AirframeDims d = _ac.dims;

            // Engine count: the damage model is authoritative. Fall back to the
            // aircraft's engine count, then single-jet.
            int count = 1;
            if (_ac.damageSystem != null && _ac.damageSystem.EngineCount > 0) count = _ac.damageSystem.EngineCount;
            else if (_ac.engineCount > 0) count = _ac.engineCount;

            // Nozzle radius scales with hull length, clamped.
            float radius = Mathf.Clamp(Mathf.Max(1f, d.noseZ - d.tailZ) * 0.028f, 0.22f, 0.62f);
            float ny   = d.yMin + (d.yMax - d.yMin) * 0.42f; // nozzle height within the hull's vertical extent
            float zBack = d.tailZ + 0.06f;
            // With twin engines the nozzle centres sit 1.9 radii apart, so their flames almost
            // touch.
            float boomX = count > 1 ? radius * 0.95f : 0f;

            EnsureAssets();
            _mpb = new MaterialPropertyBlock();
            // The instance ID mod 97 (made positive by Abs) gives a time offset of 0 to about 2.98
            // s, so aircraft flicker out of step.
            _seed = Mathf.Abs(GetInstanceID() % 97) * 0.031f;

            _noz = new Plume[count];
            for (int i = 0; i < count; i++)
            {
                GameObject nozzle = new GameObject("Nozzle" + i);
                nozzle.transform.SetParent(transform, false);
                float x = (i - (count - 1) * 0.5f) * 2f * boomX;
                nozzle.transform.localPosition = new Vector3(x, ny, zBack);
                nozzle.transform.localRotation = Quaternion.identity;
                nozzle.transform.localScale = new Vector3(radius, radius, 1f);

                _noz[i] = new Plume {
                    tf    = nozzle.transform,
                    flame = MakeRenderer(nozzle.transform, "Flame", _flameMesh, _flameMat),
                    haze  = MakeRenderer(nozzle.transform, "Heat",  _hazeMesh,  _hazeMat)
                };
            }

            GameObject glowObject = new GameObject("JetGlow");
            glowObject.transform.SetParent(transform, false);
            _glow = glowObject.AddComponent<Light>();
            _glow.type = LightType.Point;
            _glow.color = new Color(1f, 0.66f, 0.34f, 1f);
            _glow.shadows = LightShadows.None;
            // The light is lit per vertex, so it never takes a per-pixel light slot.
            _glow.renderMode = LightRenderMode.ForceVertex;
            _glow.range = 9f;
            // It starts dark and disabled. Step switches it on only with the afterburner lit.
            _glow.intensity = 0f;
            _glow.enabled = false;
        }


        /// <summary>
        /// Mesh and material are shared by every exhaust. Per-aircraft values go through property
        /// blocks, so the shared material is left untouched.
        /// </summary>
        private static MeshRenderer MakeRenderer(Transform parent, string name, Mesh mesh, Material mat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            mr.enabled = true;
            return mr;
        }

        /// <summary>
        /// These static assets are shared by all exhausts and built on first use. The null checks
        /// rebuild any that were destroyed.
        /// </summary>
        private static void EnsureAssets()
        {
            if (_noise == null) _noise = BuildNoise(128);
            if (_flameMesh == null) _flameMesh = BuildPlumeMesh(3, 0.42f);
            if (_hazeMesh == null)  _hazeMesh  = BuildPlumeMesh(2, 0.78f);
            if (_flameMat == null)
            {
                _flameMat = new Material(Fx.Sh("AirFight/JetFlame")) { name = "JetFlame" };
                _flameMat.SetTexture("_MainTex", _noise);
                _flameMat.SetVector("_Tiling", new Vector4(2.1f, 3f, 0f, 0f));
                _flameMat.SetFloat("_Scroll", 2.4f);
                _flameMat.SetFloat("_Diamonds", 2.4f);
            }
            if (_hazeMat == null)
            {
                _hazeMat = new Material(Fx.Sh("AirFight/HeatHaze")) { name = "HeatHaze" };
                _hazeMat.SetTexture("_Noise", _noise);
                _hazeMat.SetVector("_Timescale", new Vector4(2.4f, 4.2f, 0f, 0f));
                _hazeMat.SetFloat("_Scroll", 1.6f);
            }
        }

        // Grey noise from two octaves of Perlin noise, written to all four channels.
        private static Texture2D BuildNoise(int n)
        {
            Texture2D t = new Texture2D(n, n, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Repeat;
            t.filterMode = FilterMode.Bilinear;
            t.name = "JetNoise";
            Color32[] px = new Color32[n * n];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    float u = x / (float)n;
                    float v = y / (float)n;
                    float s = 0.62f * Mathf.PerlinNoise(u * 6f + 3.1f, v * 6f + 7.7f)
                            + 0.38f * Mathf.PerlinNoise(u * 15f + 11.3f, v * 15f + 1.9f);
                    // The weights sum to 1, but PerlinNoise can return slightly outside 0..1, so
                    // the clamp keeps the byte conversion in range.
                    byte b = (byte)(Mathf.Clamp01(s) * 255f);
                    px[y * n + x] = new Color32(b, b, b, b);
                }
            }
            t.SetPixels32(px);
            t.Apply(false);
            return t;
        }

        // A plume is a set of crossed quads around the nozzle axis, one per
        // plane, running from the nozzle back along -Z and narrowed by `taper`.
        // UV.x across, UV.y lengthways; vertex alpha fades from 1 at the nozzle
        // to 0 at the far end.
        private static Mesh BuildPlumeMesh(int planes, float taper)
        {
            List<Vector3> v = new List<Vector3>();
            List<Color> c = new List<Color>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            for (int k = 0; k < planes; k++)
            {
                // Angles span only PI because each quad already reaches both sides of the axis.
                // Three planes sit at 0, 60 and 120 degrees.
                float ang = Mathf.PI * k / planes;
                Vector3 dir = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f);
                int basev = v.Count;
                // quad from the nozzle (z = 0) back to z = -1, narrowed by taper
                v.Add(-dir); v.Add(dir);
                // The far-end half-width equals taper: 0.42 for the flame and 0.78 for the haze.
                v.Add(dir * taper + Vector3.back); v.Add(-dir * taper + Vector3.back);
                Color core = new Color(1f, 1f, 1f, 1f);
                Color edge = new Color(1f, 1f, 1f, 0f);
                c.Add(core); c.Add(core); c.Add(edge); c.Add(edge);
                uv.Add(new Vector2(0f, 0f)); uv.Add(new Vector2(1f, 0f));
                uv.Add(new Vector2(1f, 1f)); uv.Add(new Vector2(0f, 1f));
                t.Add(basev); t.Add(basev + 1); t.Add(basev + 2);
                t.Add(basev); t.Add(basev + 2); t.Add(basev + 3);
            }
            Mesh m = new Mesh();
            m.name = "JetPlume";
            m.SetVertices(v);
            m.SetColors(c);
            m.SetUVs(0, uv);
            m.SetTriangles(t, 0, false);
            m.RecalculateBounds();
            return m;
        }

        // Per-frame entry; dt is kept above zero.
        private void Update() { Step(Mathf.Max(Time.deltaTime, 0.0001f)); }

        public void Step(float dt)
        {
            if (_ac == null || _noz == null || _noz.Length == 0) return;
            bool alive = _ac.alive;
            FlightCore core = _ac.core;
            DamageSystem ds = _ac.damageSystem;
            // This is 1 for an undamaged engine, falling to 0 at full damage. With no damage
            // system it is 1.
            float eff = ds != null ? Mathf.Clamp01(1f - ds.EngineDamage01) : 1f;
            float thr = alive ? Mathf.Clamp01(core.throttle) : 0f;
            // The afterburner needs fuel above 0.02 and engine efficiency above 0.12, so a badly
            // damaged engine cannot light it.
            bool ab = alive && _ac.afterburner && core.boostFuel > 0.02f && eff > 0.12f;
            AfterburnerOn = ab;
            // Example: fuel 0.1 gives 0.43. Any fuel at or above 0.8125 saturates at 1.
            float lit = ab ? Mathf.Clamp01(0.35f + core.boostFuel * 0.8f) : 0f;

            float t = Time.time + _seed;
            // The flicker stays in 0.8..1.0.
            float flick = 0.8f + 0.2f * Mathf.PerlinNoise(t * 12.5f, 0.37f);

            // Plume: longer at high throttle and far longer with the afterburner lit.
            FlameLength = (1.5f + 2.4f * thr * thr) * (ab ? 3.4f : 1f) * flick;
            // Dry full throttle gives 0.11. With lit = 1 the dry term is cut to 45% and the
            // afterburner term adds 0.76..0.95.
            float inten = alive ? (0.11f * thr * thr) * (1f - 0.55f * lit) + lit * (0.95f * flick) : 0f;
            FlameIntensity = Mathf.Clamp01(inten);
            // Full throttle gives 0.0052. A lit afterburner cuts this by up to 45%, and engine
            // damage down to 35%.
            HazeStrength = alive ? (0.003f * thr + 0.0022f * thr * thr) * (1f - 0.45f * lit) * (0.35f + 0.65f * eff) : 0f;

            // Orange flame at dry power, paler when the afterburner is lit.
            Color flameColour = Color.Lerp(new Color(1f, 0.58f, 0.22f, 1f), new Color(1f, 0.86f, 0.58f, 1f), lit);

            Camera cam = Camera.main;
            Vector3 camPos = cam != null ? cam.transform.position : Vector3.zero;
            bool hasCam = cam != null;

            for (int i = 0; i < _noz.Length; i++)
            {
                Plume p = _noz[i];
                if (p.tf == null) continue;

                if (p.flame != null)
                {
                    // At dry power, 0.11 * thr² passes 0.02 only above about 43% throttle. Below
                    // that the flame is hidden.
                    bool showFlame = FlameIntensity > 0.02f;
                    p.flame.enabled = showFlame;
                    if (showFlame)
                    {
                        p.flame.transform.localScale = new Vector3(1f, 1f, FlameLength);
                        flameColour.a = FlameIntensity;
                        _mpb.SetColor("_Color", flameColour);
                        _mpb.SetFloat("_Scroll", ab ? 3.6f : 1.2f);
                        p.flame.SetPropertyBlock(_mpb);
                    }
                }

                if (p.haze != null)
                {
                    // With no main camera every plume counts as near.
                    bool near = !hasCam || Vector3.Distance(camPos, p.tf.position) < HazeRange;
                    // This threshold is crossed at roughly 6% throttle.
                    bool showHaze = HazeStrength > 0.0002f && near;
                    p.haze.enabled = showHaze;
                    if (showHaze)
                    {
                        // Only now that a heat body is actually on screen: every frame with none
                        // on screen is a frame with no grab.
                        HeatHazeGrab.Request();
                        p.haze.transform.localScale = new Vector3(1f, 1f, 2.2f + 4.2f * thr);
                        _mpb.SetFloat("_Strength", HazeStrength);
                        _mpb.SetFloat("_Scroll", 1.3f + 2.2f * thr);
                        p.haze.SetPropertyBlock(_mpb);
                    }
                }
            }

            if (_glow != null)
            {
                // The glow ranges from 5.4 * lit to 7.6 * lit.
                float glowIntensity = lit > 0.02f ? (5.4f + 2.2f * flick) * lit : 0f;
                // Its 90 m cut-off is shorter than the 160 m HazeRange.
                bool nearLight = !hasCam || Vector3.Distance(camPos, transform.position) < 90f;
                _glow.enabled = glowIntensity > 0.05f && nearLight;
                if (_glow.enabled)
                {
                    _glow.intensity = glowIntensity;
                    // Placed at the first nozzle.
                    _glow.transform.position = _noz[0].tf != null ? _noz[0].tf.position : transform.position;
                }
            }
        }
    }
}
