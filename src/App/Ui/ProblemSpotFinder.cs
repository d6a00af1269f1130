/*
 * Finds vertices of one mesh with no part of a second mesh beneath them and measures how far the
 * second mesh lies above each of them. FindProblemSpots removes earlier markers under
 * markerParent, maps the source vertices to world space and probes down from ProbeHeight above
 * each vertex; a miss spawns a gap marker. A second pass probes each gap marker from above and, on
 * a hit, spawns a hit marker scaled by the distance. spawn records each marker in spawnedObjects
 * and in current, and the caller reads current right after the call to resize or rename the new
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Ui {
    /// <summary>
    /// ProblemSpotFinder.
    /// </summary>
    [ObfuscatorSkipMonoWarning]
    public class ProblemSpotFinder : MonoBehaviour {
        // Attributes:

        [Range(0, 3)]
        public float ProbeHeight = 0.62f; //Distance above surface to start raycasting
        /// <summary>
        /// Once spawnedObjects reaches this count, spawn returns false and the first pass stops;
        /// the second pass ignores that return value.
        /// </summary>
        public int MaxProblems = 100; //Maximum total objects to spawn

        public MeshCollider SourceCollider;

        public MeshCollider TargetCollider;

        private Matrix4x4 objectToWorld = Matrix4x4.identity; //transform from Mesh space to world space
        public GameObject GapMarkerPrefab;
        public GameObject HitMarkerPrefab;

        /// <summary>
        /// Holds the markers of the current run only, because it is cleared at the end of
        /// FindProblemSpots.
        /// </summary>
        private List<MarkerData> spawnedObjects = new List<MarkerData>(); //list of instances of spawned objects

        public Transform markerParent;
        private Vector3[] transformedMeshVertices;

        private MarkerData current;

        // Public:

        public void FindProblemSpots() {
            objectToWorld = this.SourceCollider != null ? this.SourceCollider.transform.localToWorldMatrix : Matrix4x4.identity;
            if (this.TargetCollider == null || this.SourceCollider == null) {
                Debug.Log("Assign both MeshColliders");
                return;
            }

            RaycastHit surfaceHit = new RaycastHit();

            // remove all objects
            var childs = new List<Transform>();

            // Children are collected first and destroyed afterwards so that removing them does not
            // shift the indices being walked.
            for (int i = 0; i < markerParent.childCount; i++) {
                childs.Add(markerParent.GetChild(i));
            }
            foreach (var item in childs) {
                DestroyImmediate(item.gameObject);
            }

            // set up all vertices
            transformedMeshVertices = new Vector3[this.SourceCollider.sharedMesh.vertices.Length];
            int meshIdx = 0;

            foreach (Vector3 point in this.SourceCollider.sharedMesh.vertices) {
                transformedMeshVertices[meshIdx++] = objectToWorld.isIdentity
                             ? point
                             : objectToWorld.MultiplyPoint3x4(point);
            }

            // Check for intersection of target mesh, spawn prefab
            meshIdx = 0;
            int spawnIdx = 0;

            foreach (Vector3 pointInMesh in transformedMeshVertices) {
                Vector3 candidatePoint = pointInMesh + Vector3.up * ProbeHeight;

                // sends instance of an invisible ray downwards.
                var intersectRay = new Ray(candidatePoint, Vector3.down);

                // A miss within 10000 units below the probe point means the target has no surface
                // under this vertex. The gap marker's name carries the spawn count and the vertex
                // index, and its y scale is set to ProbeHeight.
                if (!this.TargetCollider.Raycast(intersectRay, out surfaceHit, 10000)) {
                    // With MaxProblems 100, the 100th spawn returns false while spawnIdx is 99, so
                    // the loop stops with spawnIdx at -99, the final log reports the limit, and
                    // that last marker keeps its prefab scale.
                    if (!spawn(GapMarkerPrefab, candidatePoint, "p1_" + spawnIdx + "_" + meshIdx)) {
                        // invert index to inidcate breaking
                        spawnIdx *= -1;
                        break;
                    }

                    var trans = current.Marker.transform;
                    trans.localScale = new Vector3(1, ProbeHeight, 1);

                    spawnIdx++;
                }
                meshIdx++;
            }
            
            // spawn error object for raycast results.
            meshIdx = 0;
            // Iterates a snapshot because spawn appends hit markers to spawnedObjects inside the
            // loop. Each ray starts 10000 above a marker and is limited to 10000, so it hits only
            // where the target has a surface above the marker. Example: marker at y 1.62 and a
            // surface at y 3 give distance 1.38, so the name ends in 1.4m and the scale is 1.38.
            foreach (var item in spawnedObjects.ToArray()) {
                Vector3 candidatePointAbove = item.Position + Vector3.up * 10000.0f;

                // sends instance of an invisible ray downwards.
                Ray intersectRay = new Ray(candidatePointAbove, Vector3.down);

                if (this.TargetCollider.Raycast(intersectRay, out surfaceHit, 10000)) {
                    spawn(HitMarkerPrefab, item.Position, "p2_" + meshIdx);

                    var distance = (surfaceHit.point - item.Position).magnitude;

                    var trans = current.Marker.transform;
                    trans.name += " " + distance.ToString("0.0") + "m";
                    trans.localScale = new Vector3(distance, distance, distance);
                }
                meshIdx++;
            }
            // done.
            if (spawnIdx >= 0) {
                Debug.Log(string.Format("found {0} problematic spots", spawnIdx));
            }
            else {
                Debug.Log(string.Format("found more than {0} problematic spots", MaxProblems));
            }

            // Clearing here keeps the next run's MaxProblems check and second pass limited to that
            // run's markers.
            spawnedObjects.Clear();
        }

        // Private:

        private bool spawn(GameObject prefab, Vector3 point, string name) {
            var go = Instantiate(prefab) as GameObject;
            var trans = go.transform;
            trans.parent = markerParent;
            trans.position = point;
            go.SetActive(true);
            go.name = name;

            var obj = new MarkerData { Marker = go, Position = point };

            spawnedObjects.Add(obj);
            current = obj;

            return spawnedObjects.Count < MaxProblems;
        }

        internal struct MarkerData
        {
            internal GameObject Marker;
            internal Vector3 Position;
        }
    }
}
