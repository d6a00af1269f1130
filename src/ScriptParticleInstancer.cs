/*
 * Replaces a legacy ParticleEmitter crowd with one combined mesh. On the first LateUpdate with
 * particles it picks a random instance mesh per particle and switches the emitter off. With
 * AlignToView it re-combines the source meshes every frame, each turned toward the main camera,
 * except on mobile. Otherwise it builds one quad per instance, combines them once at the particle
 * positions and animates a flipbook through the shared material's texture offsets. Changing
 * TilingSize forces a rebuild, and OnDestroy restores the offsets recorded in Awake.
 */
using UnityEngine;
using System;

[ObfuscatorSkipMonoBehaviour]
[RequireComponent(typeof(MeshFilter))]
public class ScriptParticleInstancer : MonoBehaviour
{
	public float ScaleFactor = 1;
	public GameObject[] InstanceGeometry;
	public ParticleEmitter ParticeSystemEmitter;
	public bool AlignToView = true;
	public float TilingSize = 1.7f;
	public int TilingX = 0;
	public int TilingY = 0;
	public int TilingYMax = 0;
	public float TilingTime = 1;
	public Color[] Colors;
	
	Vector2 mMaskOffset;
	Vector2 mTilingOffset;
	float mTilingSize;
	
	private CombineInstance[] combine;
	private int mTileCounterX = 0;
	private int mTileCounterY = 0;
	float currentDelay = 0f;
	Material mat;
		
	/// <summary>
	/// The component disables itself when the quality settings turn the crowd off. AlignToView is
	/// forced off when a tiling animation is also set.
	/// </summary>
	public void Awake()
	{
		XmlGameQuality qual = MagicGame.Quality as XmlGameQuality;
		if (qual != null)
		{
			if (!qual.EnableCrowd)
			{
				enabled = false;
				return;
			}
		}
		
		if (AlignToView && TilingX > 0 && TilingY > 0)
        {
            Client.Logger.Warning("CPU Crowd and tiling animation is activated. Switching to using GPU.", null);
            AlignToView = false;
        }
		if (AlignToView && Client.Logger.GetPlatformType() == MagicPlatform.MOBILE)
            Client.Logger.Warning("Encountered runtime CPU alignment of particles.", null);
		
		Renderer r = gameObject.GetComponent<Renderer>();
		if (r != null)
		{
			// These offsets come from the shared material that TilingAnim later edits, so
			// OnDestroy can put them back.
			mat = r.sharedMaterial;
			if (mat != null)
			{
				mTilingOffset = mat.GetTextureOffset("_MainTex");
				if (mat.HasProperty("_MaskTex"))
					mMaskOffset = mat.GetTextureOffset("_MaskTex");
			}
		}
		currentDelay = TilingTime;	
		mTilingSize = TilingSize;	
	}
	
	public void LateUpdate()
	{
		if (ParticeSystemEmitter.particleCount == 0)
			return;
		
		if (mTilingSize != TilingSize)
		{
			ClearCache();
			mTilingSize = TilingSize;
		}
        
		Vector3 one = new Vector3(1f, 1f, 1f);
		if (combine == null)
		{
			Particle[] particles = ParticeSystemEmitter.particles;

			// Seeding with 0 makes every rebuild pick the same meshes, colors and size jitter.
			UnityEngine.Random.seed = 0;
			// 200 particles with ScaleFactor 0.5 give 100 instances.
			int count = (int)(particles.Length * ScaleFactor);
			combine = new CombineInstance[count];
			
			// All four quad corners sit at the origin; the corner extents go into uv2 instead, in
			// the same 0, 1, 3, 2 order as the UVs.
			Vector3[] vertices = new Vector3[]
			{
 				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero
			};
			
			int[] triangles = 
			{
				0, 2, 1,
				0, 3, 2,
			};
			
			for (int i = 0;  i < count;  ++i)
            {
				int num = UnityEngine.Random.Range(0, InstanceGeometry.Length);

				if (num == InstanceGeometry.Length) 
					num--;

				if(AlignToView)
					combine[i].mesh = InstanceGeometry[num].GetComponent<MeshFilter>().sharedMesh;
				else
				{
					Mesh mesh = null;
					Color[] clrs = null;
					Vector2[] uvs = InstanceGeometry[num].GetComponent<MeshFilter>().sharedMesh.uv;
					Vector3[] verts = InstanceGeometry[num].GetComponent<MeshFilter>().sharedMesh.vertices;
					
					// If both tiling counts are positive, size, colors and UVs are jittered. If
					// both are zero, x and y are scaled by TilingSize. Any other mix keeps the
					// source vertices.
					if (TilingX > 0 && TilingY > 0)
					{
						AlignToTiling(ref uvs, ref verts, out clrs);
					}
					else
					if (TilingX == 0 && TilingY == 0)
					{
						InstanceGeometry[num].GetComponent<MeshFilter>().sharedMesh.vertices.CopyTo(verts, 0);
						for (int vi = 0; vi < verts.Length; vi++)
						{
							verts[vi].x *= TilingSize;
							verts[vi].y *= TilingSize;
						}
					}
				
					mesh = new Mesh();
					mesh.vertices = vertices;
					mesh.uv = new Vector2[] {uvs[0], uvs[1], uvs[3], uvs[2]};
					mesh.uv2 = new Vector2[] {new Vector2(verts[0].x, verts[0].y), new Vector2(verts[1].x, verts[1].y), new Vector2(verts[3].x, verts[3].y), new Vector2(verts[2].x, verts[2].y)};
					mesh.colors = clrs;
					mesh.triangles = triangles;
					
					combine[i].mesh = mesh;
				}
				
            }
			
            // Only the quad mode combines here, at the particle positions; AlignToView computes
            // transforms again every frame below.
            if (!AlignToView)
            {
                for (int i = 0; i < combine.Length; ++i)
                    combine[i].transform = Matrix4x4.TRS(particles[i].position, Quaternion.identity, one);
               
				GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
            }
			
            ParticeSystemEmitter.emit = false;
            ParticeSystemEmitter.enabled = false;
        }
        
        if (Camera.main != null && AlignToView)
        {
			if (Client.Logger.GetPlatformType() != MagicPlatform.MOBILE)
            {
                Vector3 cameraPosition = Camera.main.transform.position;
				Particle[] particles = ParticeSystemEmitter.particles;

				for (int i = 0; i < combine.Length; ++i)
					combine[i].transform = Matrix4x4.TRS(particles[i].position, Quaternion.LookRotation(cameraPosition - particles[i].position), one);
                 
				GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
            }
        }
		else
		if(Camera.main != null)
		{
			TilingAnim();
			Shader.SetGlobalVector("_CamUp", Vector3.up);
		}
	}
	
	public void OnDestroy()
	{
		Reset();
		
		if(mat != null)
		{
			mat.SetTextureOffset("_MainTex", mTilingOffset);
			
			if(mat.HasProperty("_MaskTex"))
				mat.SetTextureOffset("_MaskTex", mMaskOffset);
		}
	}
	
	/// <summary>
	/// Re-enables the emitter and destroys the cached instance meshes and the combined mesh,
	/// leaving the filter empty so the next LateUpdate rebuilds.
	/// </summary>
	public void Reset()
	{
		ParticeSystemEmitter.emit = true;
		ParticeSystemEmitter.enabled = true;
		
		ClearCache();
		
		Destroy(GetComponent<MeshFilter>().mesh);
		GetComponent<MeshFilter>().mesh = null;
	}
	
	/// <summary>
	/// Every TilingTime seconds this moves to the next cell. The x offset is column/TilingX and y
	/// is 1 - row/(TilingYMax × TilingY). With TilingX 4, TilingY 2 and TilingYMax 1 it steps
	/// (0,1), (0.25,1), (0.5,1), (0.75,1), (0,0.5), then back to the first row.
	/// </summary>
	private void TilingAnim()
	{
		if (TilingX == 0 || TilingY == 0)
			return;
		
		if (mat == null)
			return;
		
		if(currentDelay > 0)
		{
			currentDelay -= Time.deltaTime;
			return;
		}
		
		currentDelay = TilingTime;
		Vector2 off = new Vector2(((float)1/(float)TilingX)*mTileCounterX, 1- (((float)1/(float)(TilingYMax*TilingY)) * mTileCounterY)  );
		mat.SetTextureOffset("_MainTex", off);
		mat.SetTextureOffset("_MaskTex", off);
		mTileCounterX++;
		
		if(mTileCounterX >= TilingX)
		{
			mTileCounterX = 0;
			mTileCounterY++;
			
			mTileCounterY = mTileCounterY >= TilingY ? 0 : mTileCounterY;
		}
	}
	
	
	private void ClearCache()
	{
		if (combine != null)
		{
			for (int i = 0; i < combine.Length; i++)
			{
				Destroy(combine[i].mesh);
				combine[i].mesh = null;
			}
			combine = null;
		}
	}
	
	/// <summary>
	/// Colors must be non-null. Vertices 0 and 1 share one random color, and 2 and 3 keep it unless
	/// a 10% roll picks again. Each axis is scaled by TilingSize ± 0.1, so 1.7 gives 1.6 to 1.8.
	/// </summary>
	private void AlignToTiling(ref Vector2[] uvs, ref Vector3[] verts, out Color[] clrs)
	{
		clrs = null;
		if (Colors.Length > 0)
		{
			int num = UnityEngine.Random.Range(0, Colors.Length);
			
			clrs = new Color[4];
			clrs[0] = Colors[num];
			clrs[1] = Colors[num];

			if (UnityEngine.Random.value > 0.9f)
				num = UnityEngine.Random.Range(0, Colors.Length);

			clrs[2] = Colors[num];
			clrs[3] = Colors[num];
		}
		
		float factorX = mTilingSize + UnityEngine.Random.value*0.2f - 0.1f;
		float factorY = mTilingSize + UnityEngine.Random.value*0.2f - 0.1f;

		Vector3[] vs = new Vector3[4];
		vs[0] = new Vector3((verts[0].x*factorX), (verts[0].y*factorY), verts[0].z);
		vs[1] = new Vector3((verts[1].x*factorX), (verts[1].y*factorY), verts[1].z);
		vs[2] = new Vector3((verts[2].x*factorX), (verts[2].y*factorY), verts[2].z);
		vs[3] = new Vector3((verts[3].x*factorX), (verts[3].y*factorY), verts[3].z);
		verts = vs;

		// Only a single-row sheet gets a random column: with TilingX 4 and a pick of 2, the UVs
		// shift right by 0.5.
		if (TilingY != 1)
			return;
			
		int randomRange = UnityEngine.Random.Range(0, TilingX);
		float xStart = uvs[0].x + ((float)randomRange/(float)TilingX);
		float xEnd = uvs[1].x + ((float)randomRange/(float)TilingX);
		float yTop = uvs[0].y;
		float yBot = uvs[2].y;

		uvs = new Vector2[4];
		uvs[0] = new Vector2(xStart, yTop);
		uvs[1] = new Vector2(xEnd, yTop);
		uvs[2] = new Vector2(xStart, yBot);
		uvs[3] = new Vector2(xEnd, yBot);
	}
}
