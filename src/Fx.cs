/*
 * Lazily creates shared effect materials by shader name and spawns short-lived flashes. Each
 * Impact or Explosion makes a new GameObject with one cached tetrahedron mesh and a shared
 * material. It then schedules that object for destruction after FlashLife seconds.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace AirFight
{
    /// Shared effect materials and short-lived flashes.
    public static class Fx
    {
        const float FlashLife = 0.35f;

        static Material _shock, _smoke, _vapor;
        static Mesh _flash;

        public static Shader Sh(string name) { return Shader.Find(name); }

        // Built once; rebuilt only if destroyed.
        public static Material ShockMat { get { if (_shock == null) _shock = Make("AirFight/Shock"); return _shock; } }
        public static Material Smoke    { get { if (_smoke == null) _smoke = Make("AirFight/Smoke"); return _smoke; } }
        public static Material VaporMat { get { if (_vapor == null) _vapor = Make("AirFight/Vapor"); return _vapor; } }

        static Material Make(string shader)
        {
            // DontSave keeps these runtime materials from being saved with a scene.
            return new Material(Sh(shader)) { name = shader, hideFlags = HideFlags.DontSave };
        }

        /// A round's strike: a flash just off the surface, larger for an incendiary.
        public static void Impact(Vector3 point, Vector3 normal, float scale, AmmoConfig ammo)
        {
            // The point is pushed 0.05 along the unit normal so the flash sits off the surface. A
            // scale of 2 gives size 1.8 for an incendiary round and 1.2 otherwise.
            Flash("Impact", point + normal.normalized * 0.05f, scale * (ammo.incendiary ? 0.9f : 0.6f), ShockMat);
        }

        public static void Explosion(Vector3 point, float size) { Flash("Explosion", point, size, Smoke); }

        static void Flash(string name, Vector3 point, float size, Material mat)
        {
            var go = new GameObject(name);
            go.transform.position = point;
            go.transform.localScale = new Vector3(size, size, size);
            // All flashes share the one mesh, so destroying a flash object leaves the mesh for the
            // next.
            go.AddComponent<MeshFilter>().sharedMesh = FlashMesh();
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            Object.Destroy(go, FlashLife);
        }

        // A unit tetrahedron: the smallest closed shape, so the burst reads from every side.
        static Mesh FlashMesh()
        {
            if (_flash != null) return _flash;
            _flash = new Mesh { name = "FxFlash" };
            _flash.vertices = new[] {
                new Vector3(0f, 1f, 0f), new Vector3(0.94f, -0.33f, 0f),
                new Vector3(-0.47f, -0.33f, 0.82f), new Vector3(-0.47f, -0.33f, -0.82f)
            };
            // Four triangles, each using three of the four corners, close the shape.
            _flash.triangles = new[] { 0, 1, 2, 0, 2, 3, 0, 3, 1, 1, 3, 2 };
            return _flash;
        }
    }
}
