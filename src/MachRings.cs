using UnityEngine;

namespace AirFight
{
    // Shock rings: telescoped translucent shells and two discs around a jet,
    // shown while it flies at or above ThresholdKmh.
    //
    // Three shells of decreasing radius, length and brightness and two discs
    // near the nose, all using the vapor material. The layers are built
    // inactive and switched on and off together when the speed crosses the
    // threshold; while visible they widen with speed and breathe slightly.
    public class MachRings : MonoBehaviour
    {
        // Speed at which the rings appear.
        public const float ThresholdKmh = 1025f;

        private struct Layer
        {
            public Transform tr;
            public Material mat;
            public float radius;  // relative to the current ring scale
            public float length;  // fraction of the envelope length
            public float zFrac;   // offset behind the front, as a fraction of the envelope length
            public float alpha;
            public float flow;    // vapor flow speed
            public float phase;   // breathing phase offset
            public bool disc;     // flat disc instead of a shell
        }

        private Aircraft _ac;
        private float _frontZ;
        private float _length;
        private Layer[] _layers;
        private Mesh _shellMesh, _discMesh;

        public bool Visible { get; private set; }

        // Current ring scale (0 while hidden).
        public float RingScale { get; private set; }
        // Number of layers (0 before they are built).
        public int RingCount => _layers == null ? 0 : _layers.Length;

        // Adds or reuses the component on a jet aircraft and builds its layers.
        public static MachRings Attach(Aircraft ac)
        {
            if (ac == null || ac.core == null || !ac.core.isJet) return null;
            MachRings rings = ac.GetComponent<MachRings>();
            if (rings == null) rings = ac.gameObject.AddComponent<MachRings>();
            rings._ac = ac;
            rings.Build();
            return rings;
        }

        private void Awake()
        {
            if (_ac == null) _ac = GetComponent<Aircraft>();
        }

        // A shell running along -Z: radius 0.42 at the front widening to 1 at
        // the back, slightly flattened vertically. UV.x around, UV.y along.
        private static Mesh ShellMesh(int seg, int rings)
        {
            Mesh m = new Mesh();
            m.name = "ShockEnvelope";
            // Columns are seg + 1 because the seam vertex is duplicated so UV.x can run from 0 to
            // 1. For 28 x 10 that is 29 * 11 = 319 vertices.
            int cols = seg + 1;
            Vector3[] v = new Vector3[cols * (rings + 1)];
            Vector2[] uv = new Vector2[v.Length];
            int[] tri = new int[seg * rings * 6];
            int t = 0;
            for (int i = 0; i <= rings; i++)
            {
                float fz = i / (float)rings;
                // The exponent 0.62 widens the front quickly. Halfway along, fz = 0.5 gives a
                // radius of about 0.80.
                float r = Mathf.Lerp(0.42f, 1f, Mathf.Pow(fz, 0.62f));
                for (int j = 0; j <= seg; j++)
                {
                    int k = i * cols + j;
                    float a = j / (float)seg * Mathf.PI * 2f;
                    v[k] = new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r * 0.86f, -fz);
                    uv[k] = new Vector2(j / (float)seg, fz);
                }
            }
            for (int i = 0; i < rings; i++)
            {
                for (int j = 0; j < seg; j++)
                {
                    int a = i * cols + j, b = a + 1, c = a + cols, d = c + 1;
                    tri[t++] = a; tri[t++] = c; tri[t++] = b;
                    tri[t++] = b; tri[t++] = c; tri[t++] = d;
                }
            }
            m.vertices = v;
            m.uv = uv;
            m.triangles = tri;
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // A flat unit disc, a triangle fan in the XY plane around the origin.
        private static Mesh DiscMesh(int seg)
        {
            Mesh m = new Mesh();
            m.name = "ShockDisc";
            Vector3[] v = new Vector3[seg + 1];
            Vector2[] uv = new Vector2[seg + 1];
            int[] tri = new int[seg * 3];
            v[0] = Vector3.zero;
            uv[0] = new Vector2(0.5f, 0.44f);
            for (int j = 0; j < seg; j++)
            {
                float a = j / (float)seg * Mathf.PI * 2f;
                v[1 + j] = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                uv[1 + j] = new Vector2(j / (float)seg, 0.74f);
            }
            for (int j = 0; j < seg; j++)
            {
                // The modulo closes the fan: the last triangle ends on rim vertex 1.
                int k = 1 + j, l = 1 + (j + 1) % seg;
                tri[j * 3] = 0; tri[j * 3 + 1] = k; tri[j * 3 + 2] = l;
            }
            m.vertices = v;
            m.uv = uv;
            m.triangles = tri;
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        private void Build()
        {
            if (_layers != null || _ac == null) return;
            AirframeDims d = _ac.dims;
            _frontZ = d.cockpitZ0;
            // Example: cockpit 5, tail -7 and span 10 give 12 + 5.5 = 17.5. The result is never
            // below 4.
            _length = Mathf.Max(4f, _frontZ - d.tailZ + d.spanX * 0.55f);

            // All shells share one mesh and both discs share another. Each aircraft builds its own
            // pair.
            _shellMesh = ShellMesh(28, 10);
            _discMesh = DiscMesh(28);
            _layers = new Layer[]
            {
                // Three shells at decreasing radius, length and brightness.
                Make("ShockEnvelope_Outer", _shellMesh, 1.00f, 1.00f, 0.00f, 0.40f, 0.85f, 0f,   false),
                Make("ShockEnvelope_Mid",   _shellMesh, 0.78f, 0.86f, 0.05f, 0.33f, 1.30f, 1.7f, false),
                Make("ShockEnvelope_Inner", _shellMesh, 0.54f, 0.66f, 0.10f, 0.26f, 1.95f, 3.1f, false),
                // Two discs near the nose.
                Make("ShockEnvelope_DiscA", _discMesh,  0.70f, 1.00f, 0.30f, 0.20f, 1.15f, 0.8f, true),
                Make("ShockEnvelope_DiscB", _discMesh,  0.52f, 1.00f, 0.58f, 0.15f, 1.60f, 2.4f, true),
            };
            Visible = false;
        }

        private Layer Make(string name, Mesh mesh, float radius, float length, float zFrac,
                           float alpha, float flow, float phase, bool disc)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            // Each layer gets its own material copy because Update writes per-layer colour and
            // flow to it. OnDestroy destroys these copies.
            Material m = new Material(Fx.VaporMat) { hideFlags = HideFlags.DontSave };
            m.SetFloat("_Seed", phase * 0.37f);
            m.SetFloat("_FlowSpeed", flow);
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = m;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // Built inactive; Update switches the layers on above the threshold.
            go.SetActive(false);
            return new Layer
            {
                tr = go.transform, mat = m,
                radius = radius, length = length, zFrac = zFrac, alpha = alpha,
                flow = flow, phase = phase, disc = disc
            };
        }

        private void SetLayersActive(bool on)
        {
            for (int i = 0; i < _layers.Length; i++)
                if (_layers[i].tr != null) _layers[i].tr.gameObject.SetActive(on);
        }

        private void Update()
        {
            if (_ac == null || _layers == null) return;
            float kmh = _ac.SpeedKmh;
            bool want = _ac.alive && kmh >= ThresholdKmh;
            // Layers are toggled only when visibility changes, not every frame.
            if (want != Visible)
            {
                Visible = want;
                SetLayersActive(want);
            }
            if (!want) { RingScale = 0f; return; }

            // Widen with speed from the threshold up to 1600 km/h.
            float t = Mathf.Clamp01((kmh - ThresholdKmh) / (1600f - ThresholdKmh));
            // Example: a 10 m span widens from 10.5 at the threshold to 19 at 1600 km/h. The
            // result is never below 2.4.
            float widen = Mathf.Max(2.4f, _ac.dims.spanX * (1.05f + 0.85f * t));
            RingScale = widen;
            float time = Time.time;
            for (int i = 0; i < _layers.Length; i++)
            {
                Layer layer = _layers[i];
                if (layer.tr == null) continue;
                // Slight breathing of each layer.
                float breath = 1f + 0.055f * Mathf.Sin(time * (5.1f + i * 0.83f) + layer.phase);
                float r = widen * layer.radius * breath;
                float len = _length * layer.length;
                // Shells are squashed to 0.88 vertically on top of the mesh's 0.86. Discs are
                // flat, so their Z scale stays 1.
                layer.tr.localScale = layer.disc ? new Vector3(r, r, 1f) : new Vector3(r, r * 0.88f, len);
                layer.tr.localPosition = new Vector3(0f, 0f, _frontZ - layer.zFrac * _length);

                // Example: the outer layer goes from 0.344 at the threshold to 0.432 at full
                // speed, before breathing.
                float a = layer.alpha * (0.86f + 0.22f * t) * breath;
                layer.mat.SetColor("_Color", new Color(1f, 1f, 1f, Mathf.Clamp01(a)));
                layer.mat.SetFloat("_FlowSpeed", layer.flow * (0.9f + 0.55f * t));
            }
        }

        private void OnDestroy()
        {
            // The materials made in Make and the two meshes made in Build are destroyed here. Layer
            // objects are children of this transform.
            if (_layers == null) return;
            for (int i = 0; i < _layers.Length; i++)
                if (_layers[i].mat != null) Destroy(_layers[i].mat);
            Destroy(_shellMesh);
            Destroy(_discMesh);
        }
    }
}
