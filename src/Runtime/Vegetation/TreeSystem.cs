/*
 * Builds and maintains child objects that render tree instances from a TreeData asset, at runtime
 * and, when ShowInEditor is set, in edit mode. Start and Update first pick a quality level from
 * the game quality setting. InitFromSerializedData then destroys all children and creates one
 * TreeMesh child per pair from the sibling TreeRepo, capped by MaxTreeTypes. It deals the
 * instances out among those children in turn and, at high quality, adds a TreeShadows child that
 * receives every instance. mIsInitialized records a finished build: Update keeps rebuilding while
 * it is false and removes the children when editor display is turned off. ReprojectToGround moves
 * instances onto ground colliders and then rebuilds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Runtime.Vegetation
{
    [ObfuscatorSkipMonoBehaviourAttribute]
    [ExecuteInEditMode]
    [ObfuscatorSkipNamespaceAttribute]
    public class TreeSystem : MonoBehaviour
    {
        /// <summary>
        /// Defaults for a new component; values serialized in the scene replace them after
        /// construction. The quality level starts at HIGH until SetupQualityLevel runs.
        /// </summary>
        public TreeSystem()
        {
            this.BlendNear = 30f;
            this.BlendCrossover = 40f;
            this.BlendFar = 50f;
            this.Density = 1f;
            this.DefaultScale = new Vector2(12f, 25f);
            this.CreateShadows = true;
            this.LowAtQuality = 1;
            this.HighAtQuality = 2;
            this.mCurrentQuality = TreeQuality.HIGH;
        }

        /// <summary>
        /// Clears the flag so that Update rebuilds if this build exits early on an error check. In
        /// edit mode, trees are built only when ShowInEditor is set.
        /// </summary>
        public void Start()
        {
            this.mIsInitialized = false;
            if (!Application.isPlaying && this.ShowInEditor || Application.isPlaying)
            {
                this.SetupQualityLevel();
                this.InitFromSerializedData();
            }
        }

        /// <summary>
        /// Example with LowAtQuality 1 and HighAtQuality 2: game level 0 gives OFF, 1 gives LOW,
        /// and 2 or more gives HIGH. If the quality object is not an XmlGameQuality, the result is
        /// always HIGH.
        /// </summary>
        public void SetupQualityLevel()
        {
            XmlGameQuality xmlGameQuality = MagicGame.Quality as XmlGameQuality;
            if (xmlGameQuality != null)
            {
                this.mCurrentQuality = TreeQuality.OFF;
                if (xmlGameQuality.Level >= this.HighAtQuality)
                {
                    this.mCurrentQuality = TreeQuality.HIGH;
                }
                else
                {
                    if (xmlGameQuality.Level >= this.LowAtQuality)
                    {
                        this.mCurrentQuality = TreeQuality.LOW;
                    }
                }
            }
            else
            {
                this.mCurrentQuality = TreeQuality.HIGH;
            }
        }

        /// <summary>
        /// Replaces TreeData with a new in-memory instance parsed from the text but does not
        /// rebuild; InitFromSerializedData must run afterwards for the trees to change.
        /// </summary>
        public void EditorCreateFromString(string text)
        {
            if (text != null)
            {
                this.TreeData = ScriptableObject.CreateInstance<TreeData>();
                this.TreeData.InitializeFromString(text, true);
            }
        }

        /// <summary>
        /// Runs in edit mode as well, because of ExecuteInEditMode.
        /// </summary>
        public void Update()
        {
            if (!Application.isPlaying && !this.ShowInEditor)
            {
                if (this.mIsInitialized)
                {
                    this.RemoveTrees();
                    this.mIsInitialized = false;
                }
                return;
            }
            if (!this.mIsInitialized)
            {
                this.SetupQualityLevel();
                if (this.Camera == null)
                {
                    // Looks up the camera by name only when none is assigned, and only on frames
                    // where a rebuild is pending.
                    this.Camera = GameObject.Find("CameraInternal");
                }
                this.InitFromSerializedData();
            }
            base.transform.hasChanged = true;
        }

        /// <summary>
        /// Always destroys child 0, because DestroyImmediate removes it from the hierarchy at once
        /// and the next child moves to index 0. Every child is removed, not only the ones this
        /// system created.
        /// </summary>
        public void RemoveTrees()
        {
            while (base.transform.childCount > 0)
            {
                Transform child = base.transform.GetChild(0);
                UnityEngine.Object.DestroyImmediate(child.gameObject);
            }
        }

        /// <summary>
        /// Adds a MeshCollider to each enabled MeshRenderer under GroundCollision that has none,
        /// and removes those added colliders afterwards. Each instance is cast from 100 units above
        /// its position, straight down for 200 units, so ground within 100 units above or below is
        /// found. The first collider in list order that is hit wins. Instances with no hit keep
        /// their position.
        /// </summary>
        public void ReprojectToGround()
        {
            List<Collider> list = new List<Collider>();
            List<Collider> list2 = new List<Collider>();
            if (this.GroundCollision != null)
            {
                foreach (GameObject current in this.GroundCollision)
                {
                    List<MeshRenderer> list3 = current.GetComponentsInChildren<MeshRenderer>().ToList<MeshRenderer>();
                    foreach (MeshRenderer current2 in list3)
                    {
                        if (current2.enabled)
                        {
                            MeshCollider meshCollider = current2.gameObject.GetComponent<MeshCollider>();
                            if (meshCollider == null)
                            {
                                meshCollider = current2.gameObject.AddComponent<MeshCollider>();
                                list.Add(meshCollider);
                            }
                            list2.Add(meshCollider);
                        }
                    }
                }
            }
            this.RemoveTrees();
            foreach (TreeData.TreeInstance current3 in this.TreeData.TreeInstances)
            {
                foreach (Collider current4 in list2)
                {
                    Ray ray = new Ray(current3.Position + Vector3.up * 100f, Vector3.down);
                    RaycastHit raycastHit;
                    if (current4.Raycast(ray, out raycastHit, 200f))
                    {
                        // The assignment inside foreach compiles only because
                        // TreeData.TreeInstance is a reference type, so the new position is stored
                        // in TreeData itself.
                        current3.Position = raycastHit.point;
                        break;
                    }
                }
            }
            foreach (Collider current5 in list)
            {
                UnityEngine.Object.DestroyImmediate(current5);
            }
            this.InitFromSerializedData();
        }

        /// <summary>
        /// Requires a TreeRepo on the same object, no more 3D trees than billboards, and a
        /// TreeData. If any check fails, it logs an error and returns with mIsInitialized still
        /// false.
        /// </summary>
        public void InitFromSerializedData()
        {
            TreeRepo component = base.GetComponent<TreeRepo>();
            if (component == null)
            {
                Client.Logger.LogError("no tree repo component found, can not initialize tree system", null);
                return;
            }
            if (component.Trees3D.Count > component.TreesBillboard.Count)
            {
                Client.Logger.LogError("tree repo has more 3d than billboard trees, can not initialize tree system", null);
                return;
            }
            if (
                this.TreeData == null
            )
            {
                Client.Logger.LogError("tree data object is null, can not initialize tree system", null);
                return;
            }
            this.RemoveTrees();
            // At OFF, the build is marked done with no children, so Update does not keep retrying.
            if (this.mCurrentQuality == TreeQuality.OFF)
            {
                this.mIsInitialized = true;
                return;
            }
            List<TreeRepo.TreePair> list = component.BuildBillboardPairs();
            int num = list.Count;
            // A MaxTreeTypes of zero or less means there is no cap on tree types.
            if (this.MaxTreeTypes > 0)
            {
                num = System.Math.Min(this.MaxTreeTypes, num);
            }
            List<TreeMesh> list2 = new List<TreeMesh>();
            TreeShadows treeShadows = null;
            // A shadows child is created only at HIGH quality.
            if (this.CreateShadows && this.mCurrentQuality == TreeQuality.HIGH)
            {
                GameObject gameObject = new GameObject();
                gameObject.transform.parent = base.transform;
                gameObject.name = "Shadows";
                MeshRenderer component2 = ( gameObject.AddComponent( typeof(MeshRenderer) ) ) as MeshRenderer;
                component2.receiveShadows = false;
                gameObject.AddComponent(typeof(MeshFilter));
                treeShadows = ( gameObject.AddComponent(typeof(TreeShadows) ) ) as TreeShadows;
                treeShadows.Camera = this.Camera;
                treeShadows.UseGlobalBlendDistances = true;
            }
            for (int i = 0; i < num; i++)
            {
                TreeRepo.TreePair dB = list[i];
                GameObject gameObject2 = new GameObject();
                gameObject2.transform.parent = base.transform;
                gameObject2.name = "TreeMesh_" + dB.Billboard.name;
                MeshRenderer component3 = (gameObject2.AddComponent(typeof(MeshRenderer))) as MeshRenderer;
                component3.receiveShadows = false;
                gameObject2.AddComponent( typeof( MeshFilter ) );
                TreeMesh treeMesh = ( gameObject2.AddComponent(typeof(TreeMesh) ) ) as TreeMesh;
                list2.Add(treeMesh);
                if (treeMesh != null)
                {
                    treeMesh.Camera = this.Camera;
                    treeMesh.UseGlobalBlendDistances = true;
                    // Without a 3D prefab, the tree type is drawn only from its billboard
                    // material.
                    if (dB.Tree3D != null)
                    {
                        treeMesh.PrefabMesh = dB.Tree3D;
                    }
                    component3.sharedMaterial = dB.Billboard;
                }
                else
                {
                    Client.Logger.LogError("treemesh is null", null);
                }
            }
            int num2 = 0;
            foreach (TreeData.TreeInstance current in this.TreeData.TreeInstances)
            {
                // Keeps only the yaw, dropping pitch and roll. ToEulerAngles returns radians,
                // hence the conversion to degrees. The change is written back into the shared
                // TreeData instance.
                Vector3 vector = Quaternion.ToEulerAngles(current.Rotation);
                current.Rotation = Quaternion.AngleAxis(vector.y * Mathf.Rad2Deg, Vector3.up);
                // Deals instances round-robin: with 3 tree meshes, instances 0, 1, 2 and 3 go to
                // meshes 0, 1, 2 and 0. Each receiver gets its own TreeSystem.TreeInstance copy.
                list2[num2].AddTreeData(new TreeSystem.TreeInstance(current));
                if ( treeShadows )
                {
                    treeShadows.AddTreeData(new TreeSystem.TreeInstance(current));
                }
                num2++;
                num2 %= list2.Count;
            }
            foreach (TreeMesh current2 in list2)
            {
                // HIGH uses the full Density and LOW uses half: a Density of 1 becomes 0.5.
                if (this.mCurrentQuality == TreeQuality.HIGH)
                {
                    current2.Density = this.Density;
                }
                else
                {
                    if (this.mCurrentQuality == TreeQuality.LOW)
                    {
                        current2.Density = this.Density * 0.5f;
                    }
                }
                if (this.GroundCollision != null)
                {
                    current2.GroundCollision = this.GroundCollision;
                }
                current2.CreateTreeMesh(this.DefaultScale);
                current2.gameObject.transform.hasChanged = true;
            }
            if (treeShadows != null && this.CreateShadows)
            {
                // Shadows always use the full Density, whatever the quality level.
                treeShadows.Density = this.Density;
                treeShadows.GroundCollision = this.GroundCollision;
                treeShadows.CreateShadows();
            }
            this.mIsInitialized = true;
        }
        /// <summary>
        /// Passed to every TreeMesh and TreeShadows child. If it is null, Update looks up an object
        /// named "CameraInternal".
        /// </summary>
        public GameObject Camera;
        public int MaxTreeTypes;
        public bool ShowOnlyHQ;
        public bool Precache3dTrees;
        public bool ShowInEditor;
        public bool LightmapMode;
        /// <summary>
        /// Used to find ground in ReprojectToGround and also passed on to every child.
        /// </summary>
        public List<GameObject> GroundCollision;
        public TreeData TreeData;
        /// <summary>
        /// True once a build finishes or quality is OFF; Update rebuilds while it is false.
        /// </summary>
        private bool mIsInitialized;
        public float BlendNear;
        public float BlendCrossover;
        public float BlendFar;
        public float Density;
        public Vector2 DefaultScale;
        public bool CreateShadows;
        public int LowAtQuality;
        public int HighAtQuality;
        private TreeQuality mCurrentQuality;
        public enum TreeQuality { OFF, LOW, HIGH }
        /// <summary>
        /// A per-child copy of a TreeData instance; Mesh starts null and Visible starts true.
        /// </summary>
        public class TreeInstance
        {
            public TreeInstance(TreeData.TreeInstance ti)
            {
                this.Position = ti.Position;
                this.Rotation = ti.Rotation;
                this.Scale = ti.Scale;
                this.Mesh = null;
                this.Shade = ti.Shade;
                this.Priority = ti.Priority;
                this.Visible = true;
            }
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
            public GameObject Mesh;
            public Color Shade;
            public float Priority;
            public bool Visible;
        }
    }
}
