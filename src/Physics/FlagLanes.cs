/*
 * Builds per-lane pairs of flag positions along course splines, then turns each pair into two
 * colliders. PhysicFlags makes one FlagLane per spline. LoadOrRegenerate first reads the pairs
 * from a protobuf asset under the course path. Only in the editor does it fall back to deriving
 * them from the scene's flag meshes and writing the file back. FlagLane.InitFlagPairs sorts flag
 * centers by their spline value and pairs neighbours, InitPhysicsObjects places two colliders per
 * pair on the ground, and InitializeLanes then hands those colliders to the shared IClock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ProtoBuf;

using UnityEngine;

using Magic;
using Magic.Game.Common.User;

using AchievementsAndAds;
using Controls;
using J;

using Logger = Client.Logger;

namespace Physics {
  public class PhysicFlags {
    /// <summary>
    /// Serialized form of one lane. Lanes are stored as a list whose order must match the Lanes
    /// order, and member tag 1 must stay the same for existing asset files to load.
    /// </summary>
    [ProtoContract]
    public class FlagLaneData {
      [ProtoMember(1)]
      public List<Co> Pairs;
    }

    /// <summary>
    /// Holds one entry per spline passed to the constructor, with Index equal to its position in
    /// this list; loading and saving match lanes to file entries by that index.
    /// </summary>
    public List<FlagLane> Lanes = new List<FlagLane>();

    /// <summary>
    /// When false, LoadOrRegenerate stops once the pairs exist and creates no colliders.
    /// </summary>
    private bool initPhysicsObjects;

    private string coursePath;

    private const string FlagFileName = "PhysicFlags.bytes";

    public PhysicFlags(IClock physics, string course_path, List<RuntimeFlags.DuelContext> splines,
              bool init_physicobjects) {
      // Lane i receives splines[i] and Index i, so the order of the splines defines lane identity
      // in saved data.
      for (int i = 0; i < splines.Count(); i++) {
        FlagLane flagLane = new FlagLane(physics, i) {Spline = splines[i]};
        Lanes.Add(flagLane);
      }

      coursePath = course_path;
      initPhysicsObjects = init_physicobjects;
    }

    /// <summary>
    /// Passes each collider in every lane's Bodies to physics.A. Bodies is filled only by
    /// InitPhysicsObjects, so before that this call has nothing to add.
    /// </summary>
    public void InitializeLanes() {
      foreach (FlagLane current in Lanes) {
        current.AddBodies();
      }
    }

    /// <summary>
    /// Returns true once pairs exist for every lane. Outside the editor a failed load is final. In
    /// the editor every lane is regenerated even after one fails, and the file is saved whether or
    /// not all succeeded. Colliders are then built only if every lane succeeded and
    /// initPhysicsObjects is set.
    /// </summary>
    public bool LoadOrRegenerate() {
      bool num = LoadFromAsset();
      if (!num) {
        if (!UnityEngine.Application.isEditor) {
          Logger.a("flag deserialization failed!");
          return false;
        }

        Logger.Debug(LogCat.PHYSICS, "regenerating flag pairs");
        num = true;
        foreach (FlagLane current in Lanes) {
          if (!current.InitFlagPairs()) {
            num = false;
          }
        }

        if (UnityEngine.Application.isEditor) {
          SaveToFile();
        }
      }

      if (num && initPhysicsObjects) {
        Logger.Debug(LogCat.PHYSICS,
                    "PhysicFlags.Init: initializing physicobjects");
        foreach (FlagLane current2 in Lanes) {
          current2.InitPhysicsObjects();
        }
      }

      return num;
    }

    /// <summary>
    /// Deserializes a list of FlagLaneData from the bundled asset and copies each entry's Pairs
    /// into the lane at the same index. Returns false when the asset is missing, when
    /// deserialization throws (only logged, leaving the list null) or when the entry count differs
    /// from Lanes.Count; in those cases no lane is changed. The differences between Logger.J
    /// readings around the two steps are logged as load times.
    /// </summary>
    private bool LoadFromAsset() {
      double num = Logger.J();
      bool flag = false;
      string text = "Physic/" + coursePath + "/PhysicFlags.bytes";
      TextAsset textAsset = AssetBundleManager.LoadAssetWithDependencies(null, text, true) as TextAsset;
      double num2 = Logger.J();
      if (textAsset != null) {
        List<FlagLaneData> list = null;
        using (MemoryStream memoryStream =
               new MemoryStream(textAsset.bytes)) {
          try {
            list = Serializer.Deserialize<List<FlagLaneData>>(memoryStream);
          }
          catch (Exception ex) {
            Logger.a(ex.Message);
          }

          memoryStream.Close();
        }

        if (list != null && list.Count == Lanes.Count) {
          for (int i = 0; i < list.Count; i++) {
            Lanes[i].Pairs = list[i].Pairs;
          }

          double num3 = Logger.J();
          flag = true;
          Logger.A(LogCat.PHYSICS,
                      "flag loading done: lanes=" + Lanes.Count);
          foreach (FlagLane current in Lanes) {
            Logger.Debug(LogCat.PHYSICS,
                        "lane " + current.Index + ", count " +
                        (current.Pairs != null ? current.Pairs.Count : 0));
          }

          Logger.Debug(LogCat.PHYSICS, "Load Times: ");
          Logger.Debug(LogCat.PHYSICS, "GetAsset = " + (num2 - num));
          Logger.Debug(LogCat.PHYSICS, "Deserialize = " + (num3 - num2));
        }
        else {
          Logger.A(LogCat.PHYSICS,
                      "flag loading failed, path " + text);
        }

        // The asset is unloaded once its bytes have been deserialized; the lanes keep the
        // deserialized lists.
        Resources.UnloadAsset(textAsset);
      }
      else {
        Logger.A(LogCat.PHYSICS, "flag asset not found.");
      }


      return flag;
    }

    /// <summary>
    /// Writes into the project's Assets folder with FileMode.Create, so an existing file is
    /// replaced. With no lanes the file is still created but left empty, and a serializer exception
    /// is only logged.
    /// </summary>
    private void SaveToFile() {
      Logger.A(LogCat.PHYSICS, "serializing flags ...");
      using (FileStream fileStream =
             new FileStream("Assets/Physic/" + coursePath +
                            "/PhysicFlags.bytes", FileMode.Create,
                            FileAccess.Write, FileShare.None)) {
        if (Lanes.Count > 0) {
          List<FlagLaneData> list = Lanes.Select(ToLaneData).ToList();
          try {
            Serializer.Serialize(fileStream, list);
            Logger.A(LogCat.PHYSICS,
                        "serialized flag lanes=" + list.Count);
          }
          catch (Exception ex) {
            Logger.a(ex.Message);
          }
        }

        fileStream.Close();
      }
    }

    private static FlagLaneData ToLaneData(FlagLane flag_lane) {
      FlagLaneData result = new FlagLaneData {Pairs = flag_lane.Pairs};
      return result;
    }
  }

  public class FlagLane {
    /// <summary>
    /// Filled by InitFlagPairs or by loading from the asset; while it is null, InitPhysicsObjects
    /// returns early.
    /// </summary>
    public List<Co> Pairs;

    public int Index;

    public RuntimeFlags.DuelContext Spline;

    private IClock physics;

    /// <summary>
    /// InitPhysicsObjects adds two entries per pair to this list, left then right, and AddBodies
    /// reads it.
    /// </summary>
    public List<TrackCollider> Bodies = new List<TrackCollider>();

    protected JK Material = new JK(1, 0.85);

    public FlagLane(IClock physics, int flag_lane_index) {
      this.physics = physics;
      Index = flag_lane_index;
    }

    public void AddBodies() {
      foreach (TrackCollider current in Bodies) {
        physics.A(current);
      }
    }

    /// <summary>
    /// Derives Pairs from flag objects in the scene. The flag root comes from RaceWorldBase.A with
    /// "Flags", or with "flag_prefabs" if that is null; if both are null, false is returned and
    /// Pairs is left unchanged. Each flag center is turned into a spline value, the values are
    /// sorted, and consecutive values form one pair, so flags are taken two at a time in spline
    /// order.
    /// </summary>
    public bool InitFlagPairs() {
      Logger.Debug(LogCat.PHYSICS, "PhysicFlagLanes.InitFlagPairs()");
      GameObject gameObject =
          RaceWorldBase.A("Flags", Index);
      if (gameObject == null) {
        gameObject = RaceWorldBase.A("flag_prefabs", Index);
        if (gameObject == null) {
          Logger.a("Flags" + Index + " not found.");
          return false;
        }
      }

      Pairs = new List<Co>();
      List<GameObject> list = new List<GameObject>();
      List<Lod> list2 =
          gameObject.GetComponentsInChildren<Lod>().ToList();
      // When Lod components exist, each one contributes only its first LodRoot entry, preferring
      // its SkinnedMeshRenderer object and otherwise its MeshFilter object; a Lod with an empty
      // LodRoot adds nothing. Without any Lod, every MeshFilter under the root counts as a flag.
      if (list2.Count > 0) {
        foreach (Lod current in list2) {
          if (current.LodRoot.Count > 0) {
            SkinnedMeshRenderer component =
                current.LodRoot[0].GetComponent<SkinnedMeshRenderer>();
            if (component != null) {
              list.Add(component.gameObject);
            }
            else {
              MeshFilter component2 =
                  current.LodRoot[0].GetComponent<MeshFilter>();
              list.Add(component2.gameObject);
            }
          }
        }
      }
      else {
        list = new List<Component>(gameObject.GetComponentsInChildren(
                                       typeof(MeshFilter))).ConvertAll<GameObject>(ToGameObject);
      }

      list.Sort(CompareByName);
      List<double> splinePositions = new List<double>();
      Dictionary<double, DoubleVector3> centers = new Dictionary<double, DoubleVector3>();
      Logger.Debug(LogCat.PHYSICS, "Flag count: " + list.Count);
      foreach (GameObject current2 in list) {
        DoubleVector3 flagPosition = new DoubleVector3(current2.transform.position);
        DoubleVector3 center;
        MeshFilter component3 =
            current2.transform.GetComponent<MeshFilter>();
        if (component3 != null) {
          center = new DoubleVector3(component3.sharedMesh.bounds.center);
        }
        else {
          SkinnedMeshRenderer component4 =
              current2.transform.GetComponent<SkinnedMeshRenderer>();
          center = new DoubleVector3(component4.sharedMesh.bounds.center);
        }

        Logger.Debug(LogCat.PHYSICS,
                    "flagobject position = " + flagPosition);
        // The mesh bounds center is in mesh space and is shifted only by the world position,
        // without the transform's rotation or scale.
        center += flagPosition;
        DoubleVector3 samplePoint = center;
        Logger.Debug(LogCat.PHYSICS, current2.name +
                                    " get spline pos at " + samplePoint);
        // The returned value is both the sort key and the dictionary key that leads back to this
        // center.
        double splinePos = Spline.a(samplePoint, false);
        splinePositions.Add(splinePos);
        centers[splinePos] = center;
      }

      splinePositions.Sort();
      int pairIndex = 0;
      // Example: sorted values 10, 12, 40 and 43 give pairs (10, 12) and (40, 43), with midpoints
      // 11 and 41.5 stored in mz.
      for (int i = 0; i < splinePositions.Count; i += 2) {
        double first = splinePositions[i];
        double second = splinePositions[i + 1];
        DoubleVector3 firstCenter = centers[first];
        DoubleVector3 secondCenter = centers[second];
        // Only this copy of the midpoint is divided by Spline.C() before it is used for Spline.B
        // and the tangent; mz keeps the undivided midpoint.
        double t = (first + second) / 2.0;
        t /= Spline.C();
        DoubleVector3 splinePoint = Spline.B(t);
        DoubleVector3 tangent;
        Spline.A(out tangent, t);
        // Swapping the tangent's aOp and aOo components and negating one gives a vector
        // perpendicular to the tangent in that two-component plane, so the plane through
        // splinePoint separates the two flags.
        Direction3 normal = new Direction3(tangent.aOp, -tangent.aOo);
        Plane2 plane = new Plane2(normal, new Direction3(splinePoint.aOo,
                                    splinePoint.aOp));
        double side = plane.SignedDistance(new Direction3(firstCenter.aOo,
                                   firstCenter.aOp));
        // A negative signed distance for the first center puts it first in Co; otherwise the
        // second center goes first. The argument order of every pair therefore follows which side
        // of the plane each center lies on.
        Co pair = side < 0.0
                     ? new Co(pairIndex, firstCenter,
                              secondCenter)
                     : new Co(pairIndex, secondCenter,
                              firstCenter);
        pair.mz = (first + second) / 2.0;
        Pairs.Add(pair);
        pairIndex++;
      }

      return true;
    }

    /// <summary>
    /// For each pair, builds a frame from the vector between its two ends and places one collider
    /// at each end. The shape from physics.Bcu.A with sizes 0.42, 0.54 and 0.84 is shared by every
    /// collider.
    /// </summary>
    public void InitPhysicsObjects() {
      Jl shape =
          physics.Bcu.A(new DoubleVector3(0.42, 0.54, 0.84));
      if (Pairs == null) {
        Logger.Debug(LogCat.PHYSICS,
                    "PhysicFlagLane.InitPhysicsObjects: flag pairs is null");
        return;
      }

      foreach (Co current in Pairs) {
        DoubleVector3 left = current.A();
        DoubleVector3 right = current.a();
        DoubleVector3 across = right - left;
        DoubleVector3 up = DoubleVector3.aOU;
        // Removes across.a(up) times up from across and then calls across.B(). The result, up and
        // across.A(up) are passed in that order to Matrix3 as the frame of both colliders.
        across -= across.a(up) * up;
        across.B();
        DoubleVector3 forward = across.A(up);
        Matrix3 frame = new Matrix3(across, up, forward, true);
        // Each end moves 0.22 further out along across. The ground sample adds that offset back,
        // so it is taken 0.42 along forward from the unshifted flag center, and A receives that
        // height plus 0.2.
        double offset = 0.22;
        left -= across * offset;
        right += across * offset;
        left.A(1,
               GetGroundHeight(left + 0.42 * forward +
                 offset * across) +
               0.2);
        right.A(1,
              GetGroundHeight(right + 0.42 * forward -
                offset * across) +
              0.2);
        TrackCollider leftBody = physics.A(shape, true, false);
        leftBody.BcH.a(left, frame.B());
        leftBody.A(Material);
        // Both colliders of a pair share the same Material, the same BcG of 15 and the same
        // frame.B(), and g() is called on each before it is stored.
        leftBody.BcG = 15L;
        leftBody.g();
        Bodies.Add(leftBody);
        TrackCollider rightBody = physics.A(shape, true, false);
        rightBody.BcH.a(right, frame.B());
        rightBody.A(Material);
        rightBody.BcG = 15L;
        rightBody.g();
        Bodies.Add(rightBody);
      }
    }

    /// <summary>
    /// Casts from the point with aOP set to 5000 to the same point with aOP at -5000 and returns
    /// the hit's Bcr.aOP. A miss is logged and returns 0.0, which places the collider at 0.2.
    /// </summary>
    private double GetGroundHeight(DoubleVector3 world_pos) {
      RaycastHit2 hit;
      DoubleVector3 from = world_pos;
      from.aOP = 5000.0;
      DoubleVector3 to = from;
      to.aOP = -to.aOP;
      bool result = physics.A(out hit, from, to, true);
      if (result) {
        return hit.Bcr.aOP;
      }

      Logger.a("no hit.");
      return 0.0;
    }

    private static GameObject ToGameObject(Component component) {
      return component.gameObject;
    }

    /// <summary>
    /// string.CompareTo compares names with the current culture, so "flag10" sorts before "flag2".
    /// </summary>
    private static int CompareByName(GameObject first, GameObject second) {
      return first.name.CompareTo(second.name);
    }
  }
}
