using System.Collections.Generic;
using UnityEngine;

namespace AirFight
{
    /// Sheds airframe panels as debris.
    public static class Breakup
    {
        /// Moves the triangles of the aircraft's airframe mesh whose centres fall in the local
        /// module box into a new, unparented debris object that pivots on the struck point, and
        /// returns how many left. 0 with no airframe mesh or nothing in the box: the caller
        /// retries later.
        public static int ShedModule(Aircraft ac, Bounds localBox, Vector3 worldPoint)
        {
            var mf = ac.GetComponent<MeshFilter>();
            Mesh mesh = mf != null ? mf.sharedMesh : null;
            if (mesh == null) return 0;

            Vector3[] v = mesh.vertices;
            int[] tri = mesh.triangles;
            Vector3 pivot = ac.transform.InverseTransformPoint(worldPoint);
            var kept = new List<int>();
            var shedV = new List<Vector3>();
            var shedT = new List<int>();
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                bool inBox = localBox.Contains((v[tri[i]] + v[tri[i + 1]] + v[tri[i + 2]]) / 3f);
                for (int k = 0; k < 3; k++)
                {
                    if (!inBox) { kept.Add(tri[i + k]); continue; }
                    shedT.Add(shedV.Count);
                    shedV.Add(v[tri[i + k]] - pivot);
                }
            }
            if (shedT.Count == 0) return 0;
            mesh.triangles = kept.ToArray();

            var debris = new GameObject(ac.gameObject.name + "_Debris");
            debris.transform.position = worldPoint;
            debris.transform.rotation = ac.transform.rotation;
            debris.transform.localScale = ac.transform.localScale;
            var dm = new Mesh { name = "Debris" };
            dm.SetVertices(shedV);
            dm.SetTriangles(shedT, 0, true);
            debris.AddComponent<MeshFilter>().sharedMesh = dm;
            var mr = ac.GetComponent<MeshRenderer>();
            if (mr != null) debris.AddComponent<MeshRenderer>().sharedMaterial = mr.sharedMaterial;
            return shedT.Count / 3;
        }
    }
}
