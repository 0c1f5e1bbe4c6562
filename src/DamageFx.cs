using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace AirFight
{
    /// Damage marks on aircraft. Damage itself is mesh-local, so a mark that lands on the
    /// fuselage stays on the fuselage when the body rolls or pitches through the world.
    public static class DamageFx
    {
        /// <summary>
        /// Also sets mark size: 5.5 * 0.55 = 3.025, inside the 1.6-3.4 clamp, so each 2-unit quad
        /// ends up about 6 units across.
        /// </summary>
        const float MarkRadius = 5.5f;

        static Mesh _quad;
        static Material _red, _black;

        static Mesh Quad()
        {
            // One quad is built lazily and shared by every mark through sharedMesh, so changing it
            // changes all marks.
            if (_quad != null) return _quad;

            _quad = new Mesh { name = "DamageMarkQuad" };
            _quad.vertices = new[] {
                new Vector3(-1f, -1f, 0f), new Vector3(1f, -1f, 0f),
                new Vector3( 1f,  1f, 0f), new Vector3(-1f, 1f, 0f)
            };
            _quad.uv = new[] {
                new Vector2(0f, 0f), new Vector2(1f, 0f),
                new Vector2(1f, 1f), new Vector2(0f, 1f)
            };
            // Counter-clockwise seen from +Z, so it is front-facing from -Z, the side a camera
            // sharing the mark's rotation looks from.
            _quad.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            _quad.RecalculateNormals();
            _quad.RecalculateBounds();

            return _quad;
        }

        /// Stamp local marks onto the target around the impact point and return how many
        /// were placed. The marks are parented to the aircraft, so they move with it.
        public static int MissileHit(Aircraft ac, Vector3 worldPoint)
        {
            if (ac == null || ac.damageSystem == null) return 0;

            var marks = new List<Vector3>();
            var black = new List<bool>();
            // black is read at the same index as marks, so every collected point needs a matching
            // flag.
            ac.damageSystem.CollectMarks(worldPoint, MarkRadius, marks, black);

            for (int i = 0; i < marks.Count; i++)
            {
                var go = new GameObject(black[i] ? "DamageMark_Black" : "DamageMark_Red");
                // Local space is set after parenting, so the mark stays fixed on the body as it
                // rolls or pitches.
                go.transform.SetParent(ac.transform, false);
                go.transform.localPosition = ac.transform.InverseTransformPoint(marks[i]);

                float s = Mathf.Clamp(MarkRadius * 0.55f, 1.6f, 3.4f);
                go.transform.localScale = new Vector3(s, s, 1f);

                var mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = Quad();
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = black[i] ? BlackMaterial() : RedMaterial();
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                go.AddComponent<DamageMark>();
            }

            return marks.Count;
        }

        /// Removes every damage mark from the aircraft.
        public static void Clear(Aircraft ac)
        {
            if (ac == null) return;
            // Inactive marks are included too. Destroy is deferred, so the marks remain until the
            // end of the frame.
            foreach (var mark in ac.GetComponentsInChildren<DamageMark>(true))
                Object.Destroy(mark.gameObject);
        }

        static Material RedMaterial()
        {
            if (_red == null)
            {
                // Built once and cached. DontSave keeps the runtime copy out of the scene.
                _red = new Material(Fx.ShockMat) { hideFlags = HideFlags.DontSave };
                _red.SetColor("_Color", new Color(1f, 0.12f, 0.06f, 0.95f));
            }
            return _red;
        }

        static Material BlackMaterial()
        {
            if (_black == null)
            {
                _black = new Material(Fx.Smoke) { hideFlags = HideFlags.DontSave };
                _black.SetColor("_Color", new Color(0.035f, 0.030f, 0.030f, 0.92f));
            }
            return _black;
        }
    }

    /// Camera-facing marker.
    public class DamageMark : MonoBehaviour
    {
        void LateUpdate()
        {
            var cam = Camera.main;
            if (cam == null) return;
            // World rotation overrides the parent's, so the mark faces the camera whatever the
            // aircraft's attitude.
            transform.rotation = cam.transform.rotation;
        }
    }
}
