/*
 * Builds scene components on bare GameObjects and checks the geometry and data they produce: lift
 * ropes and gondolas, spline length and closest-point search, tree instance parsing and billboard
 * meshes, mesh combining, the image effect chain, the spline walker and the gap finder. Components
 * are wired by hand through their public fields, and frames are stepped with
 * PlayerLoopHost.RunFrame wherever the component acts in its update. Several tests destroy their
 * objects at the end so that later frames do not run them.
 */
using System.Collections.Generic;
using System.Linq;
using Runtime.MeshProcessing;
using Runtime.Splines;
using Runtime.Vegetation;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Scene-authoring components and image effects put on GameObjects of the engine stand-in.
	public class SceneComponentTests
	{
		/// <summary>
		/// Towers are children of the lift, which is how CollectTowers finds them; the span mesh is
		/// named after the second tower, as in T2Mesh.
		/// </summary>
		private static SkiLiftTowerConfig Tower(Transform lift, string name, Vector3 position)
		{
			GameObject tower = new GameObject(name);
			tower.transform.parent = lift;
			tower.transform.position = position;
			return tower.AddComponent<SkiLiftTowerConfig>();
		}

		[Fact]
		public void SkiLiftBuildsSaggingRopesAndGondolasBetweenItsTowers()
		{
			SkiLift lift = new GameObject("Lift").AddComponent<SkiLift>();
			Tower(lift.transform, "T1", new Vector3(0, 10, 0));
			Tower(lift.transform, "T2", new Vector3(0, 10, 30));
			// The towers are collected before the ropes are built; the span between T1 and T2 is
			// 30 units long along z at a height of 10.
			lift.CollectTowers();
			lift.BuildRopeMeshes();

			Transform span = lift.transform.Find("RopeMeshes").Find("T2Mesh");
			Mesh rope = span.GetComponent<MeshFilter>().sharedMesh;
			// Two ropes of StepsPerCurve + 1 rings plus the end ring, three vertices a ring.
			Assert.Equal(2 * (lift.StepsPerCurve + 2) * 3, rope.vertices.Length);
			// Each of the StepsPerCurve + 1 gaps between rings joins 3 sides with 2 triangles
			// each, which is 18 indices; with 10 steps and 2 ropes that is 396 indices.
			Assert.Equal(2 * (lift.StepsPerCurve + 1) * 18, rope.triangles.Length);
			// The middle of the span hangs below both ends: the handles sag by span/3 * looseness * 0.1.
			Vector3 tangent = Vector3.zero;
			float sagY = lift.EvaluateRopePoint(new Vector3(0, 10, 0), new Vector3(0, 10, 30), 1f, 0.5f, ref tangent).y;
			// If both Bezier handles are lowered by 1 (30/3 × 1 × 0.1), the midpoint of a cubic
			// drops by 3/8 + 3/8 of that, which gives the 0.75.
			Assert.Equal(10f - 0.75f, sagY, 3);
			float curve = lift.MeasureRopeCurveLength(new Vector3(0, 10, 0), new Vector3(0, 10, 30), 1f);
			// The sagging curve is longer than the 30-unit chord, but by less than 1%.
			Assert.InRange(curve, 30f, 30.3f);

			lift.GondolaRef = new GameObject("Gondola");
			lift.GondolaDistance = 10f;
			lift.BuildGondolas();
			// With a gondola spacing of 10 on this lift, the left side must hold four gondolas.
			Assert.Equal(4, lift.transform.Find("LeftGondolas").childCount);
		}

		private static ControlPointSetup Point(Vector3 position)
		{
			GameObject go = new GameObject("CP");
			go.transform.position = position;
			return go.AddComponent<ControlPointSetup>();
		}

		/// <summary>
		/// Two 10-unit straight segments along x, built from three control points; each segment is
		/// subdivided before it is added.
		/// </summary>
		private static SplineSetup StraightSpline()
		{
			SplineSetup spline = new GameObject("Spline").AddComponent<SplineSetup>();
			ControlPointSetup a = Point(new Vector3(0, 0, 0));
			ControlPointSetup b = Point(new Vector3(10, 0, 0));
			ControlPointSetup c = Point(new Vector3(20, 0, 0));
			foreach (var pair in new[] { (a, b), (b, c) })
			{
				SegmentSetup segment = new GameObject("Seg").AddComponent<SegmentSetup>();
				segment.ControlPointA = pair.Item1;
				segment.ControlPointB = pair.Item2;
				segment.Subdivide();
				spline.AddSegment(segment);
			}
			return spline;
		}

		[Fact]
		public void SplineMeasuresArcLengthAndFindsTheClosestPoint()
		{
			SplineSetup spline = StraightSpline();
			// Two segments of 10 each give an arc length of 20.
			Assert.Equal(20f, spline.ArcLength, 2);
			// Constant-speed evaluation maps the fraction to distance, so 0.25 × 20 gives x = 5.
			Assert.Equal(5f, spline.GetPositionConstantSpeed(0.25f).x, 1);

			float t;
			int seg;
			Vector3 closest = spline.FindClosestPointOnSpline(out t, out seg, new Vector3(15, 4, 0));
			// The point (15, 4, 0) projects onto the second segment, index 1, at x = 15 on the
			// line y = 0.
			Assert.Equal(1, seg);
			Assert.Equal(15f, closest.x, 1);
			Assert.Equal(0f, closest.y, 2);
		}

		[Fact]
		public void TreeDataParsesInstanceLinesAndSkipsBadOnes()
		{
			TreeData data = ScriptableObject.CreateInstance<TreeData>();
			// Each line holds a name, a position x/y/z, a rotation of four values and a scale
			// x/y/z; the empty line and the "broken" line, whose position has only two values, are
			// skipped.
			data.InitializeFromString("fir,1/2/3,0/0/0/1,1/1.5/1\n\nbroken,1/2,0/0/0/1,1/1/1\npine,4/5/6,0/1/0/0,2/2/2\n");
			Assert.Equal(2, data.TreeInstances.Count);
			Assert.Equal("pine", data.TreeInstances[1].Name);
			Assert.Equal(new Vector3(1, 2, 3), data.TreeInstances[0].Position);
			Assert.Equal(1.5f, data.TreeInstances[0].Scale.y);
		}

		private static MeshRenderer Quad(Transform parent, Vector3 position, Material material)
		{
			GameObject go = new GameObject("Quad");
			go.transform.parent = parent;
			go.transform.position = position;
			Mesh mesh = new Mesh();
			mesh.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up };
			mesh.triangles = new[] { 0, 1, 2 };
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			MeshRenderer renderer = go.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = material;
			return renderer;
		}

		[Fact]
		public void MeshCombinerMergesRenderersPerMaterialIntoWorldSpace()
		{
			MeshCombiner combiner = new GameObject("Scene").AddComponent<MeshCombiner>();
			Material snow = new Material((Shader)null) { name = "snow" };
			Quad(combiner.transform, new Vector3(0, 0, 0), snow);
			Quad(combiner.transform, new Vector3(5, 0, 0), snow);
			GameObject combined = combiner.CombineScene();
			Mesh mesh = combined.GetComponent<MeshFilter>().sharedMesh;
			// Each triangle has 3 vertices and both share one material, so they merge into a
			// single mesh of 6 vertices.
			Assert.Equal(6, mesh.vertices.Length);
			// The second triangle sits at x = 5, and its Vector3.right vertex ends at x = 6 in
			// world space.
			Assert.Equal(6f, mesh.vertices.Max(v => v.x));
		}

		[Fact]
		public void ImageEffectChainRunsItsEffectsAfterTheCameraRendersAndHandsTheResultToTheScreen()
		{
			GameObject go = new GameObject("FxCamera");
			Camera camera = go.AddComponent<Camera>();
			MotionBlur blur = go.AddComponent<MotionBlur>();
			blur.BlurShader = new Shader();
			blur.BlurAmount = 1f;
			ImageEffectChain chain = go.AddComponent<ImageEffectChain>();
			chain.Cameras = new List<Camera> { camera };
			chain.PostFx = new List<ImageEffectBase> { blur };
			GameObject screen = new GameObject("ScreenCamera");
			screen.AddComponent<Camera>();
			screen.AddComponent<FinalBlitToScreen>().ImageEffectChain = chain;
			PlayerLoopHost.RunFrame();

			// After one frame the camera renders into a texture the width of the screen.
			Assert.NotNull(camera.targetTexture);
			Assert.Equal(Screen.width, camera.targetTexture.width);
			Assert.NotNull(chain.TargetTexture);
			// The blur's output is the texture the chain exposes, which FinalBlitToScreen is given
			// to draw.
			Assert.Same(blur.RenderTarget, chain.TargetTexture);
			Assert.Equal(0.92f, blur.BlurAmount);
			Object.DestroyImmediate(go);
			Object.DestroyImmediate(screen);
		}

		[Fact]
		public void TreeSystemBuildsOneBillboardMeshPerTreeTypeFromItsTreeData()
		{
			GameObject go = new GameObject("Trees");
			TreeRepo repo = go.AddComponent<TreeRepo>();
			repo.Trees3D = new List<GameObject>();
			// Billboard materials are matched by name, and each gets its own child object named
			// TreeMesh_ followed by the material name.
			repo.TreesBillboard = new List<Material> { new Material((Shader)null) { name = "Fir_bb" }, new Material((Shader)null) { name = "Pine_bb" } };
			TreeSystem trees = go.AddComponent<TreeSystem>();
			// With shadows off, only the billboard meshes are built.
			trees.CreateShadows = false;
			trees.EditorCreateFromString("fir,0/0/0,0/0/0/1,1/1/1\nfir,10/0/0,0/0/0/1,1/1/1\nfir,20/0/0,0/0/0/1,1/1/1\n");
			PlayerLoopHost.RunFrame();

			Transform fir = go.transform.Find("TreeMesh_Fir_bb");
			Assert.NotNull(fir);
			Assert.NotNull(go.transform.Find("TreeMesh_Pine_bb"));
			// Instances are dealt round-robin: two to the first type, one to the second, four corners a billboard.
			Assert.Equal(8, fir.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
			Object.DestroyImmediate(go);
		}

		[Fact]
		public void TestWalkerWalksTheSplineAndProblemSpotFinderMarksVerticesWithNoGroundBelow()
		{
			TestWalker walker = new GameObject("Walker").AddComponent<TestWalker>();
			walker.Spline = StraightSpline();
			// The walker is moved in its update, so it advances only as frames are run.
			walker.Speed = 6f;
			for (int i = 0; i < 30; i++)
			{
				PlayerLoopHost.RunFrame();
			}
			// 30 frames of 1/30 s at 6 m/s along the x axis.
			Assert.Equal(6f, walker.transform.position.x, 1);
			// The walker is destroyed so that later frames in other tests do not move it.
			Object.DestroyImmediate(walker.gameObject);

			App.Ui.ProblemSpotFinder finder = new GameObject("Finder").AddComponent<App.Ui.ProblemSpotFinder>();
			GameObject source = new GameObject("Source");
			finder.SourceCollider = source.AddComponent<MeshCollider>();
			// The source vertices lie at x = 1, 8 and 15 at height 0.
			finder.SourceCollider.sharedMesh = new Mesh { vertices = new[] { new Vector3(1, 0, 1), new Vector3(8, 0, 1), new Vector3(15, 0, 1) }, triangles = new[] { 0, 1, 2 } };
			GameObject target = new GameObject("Target");
			finder.TargetCollider = target.AddComponent<MeshCollider>();
			// The target triangle covers x and z from 0 to 10 at y = -1, so only the vertex at x =
			// 15 has no ground beneath it.
			finder.TargetCollider.sharedMesh = new Mesh { vertices = new[] { new Vector3(0, -1, 0), new Vector3(0, -1, 10), new Vector3(10, -1, 0) }, triangles = new[] { 0, 1, 2 } };
			finder.GapMarkerPrefab = new GameObject("Gap");
			finder.markerParent = new GameObject("Markers").transform;
			finder.FindProblemSpots();
			// Exactly one marker is expected, placed under markerParent.
			Transform marker = Assert.Single(Enumerable.Range(0, finder.markerParent.childCount).Select(i => finder.markerParent.GetChild(i)));
			Assert.Equal(new Vector3(15, 0.62f, 1), marker.position);
		}
	}
}
