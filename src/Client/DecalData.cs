/*
 * Holds one decal's geometry in fixed-capacity arrays allocated up front: positions and triangle
 * indices always, and normals, tangents, colors and UVs only when requested. AddVertex and
 * AddTriangle fill the arrays from the front, and VertexCount and TriangleIndexCount mark how much
 * is used, while the Set methods overwrite vertices already added. Bounds grows with every
 * position written and never shrinks. The flags and Lifetime carry per-decal state that DecalMesh
 * reads and updates when culling and fading.
 */
using UnityEngine;

namespace Client
{
    public class DecalData
    {
        /// <summary>
        /// Number of used slots in the vertex arrays; entries past it are spare capacity.
        /// </summary>
        public int VertexCount;
        public int TriangleIndexCount;
        public Bounds Bounds;
        public bool IsVisible;

        public bool InCullRange;
        public bool IsFading;
        /// <summary>
        /// Fade multiplier counted down from 1; when drawn, a value other than 1 scales the decal's
        /// vertex alpha.
        /// </summary>
        public float Lifetime = 1;

        private Vector3[] verts;
        private int[] indices;
        private Vector3[] normals;
        private Vector4[] tangents;
        private Color32[] colors;
        private Vector2[] uvs;

        public DecalData(int maxVertexCount, int maxTriangleCount, bool hasNormals = false, bool hasVertexColor = false, bool hasUV = false, bool hasTangents = false)
        {
            this.verts    = new Vector3[maxVertexCount];
            // Three index slots per triangle, so maxTriangleCount 10 gives 30.
            this.indices  = new int[maxTriangleCount * 3];

            // Optional attribute arrays stay null when not requested; the getters then return null
            // and the writers skip them.
            if (hasNormals)
            {
                this.normals  = new Vector3[maxVertexCount];
            }
            
            if (hasTangents)
            {
                this.tangents = new Vector4[maxVertexCount];
            }

            if (hasVertexColor)
            {
                this.colors   = new Color32[maxVertexCount];
            }

            if (hasUV)
            {
                this.uvs      = new Vector2[maxVertexCount];
            }
        }
        
        public Vector3[] GetVertices() { return this.verts; }
        public int[] GetTriangles() { return this.indices; }
        public Vector3[] GetNormals() { return this.normals; }
        public Vector4[] GetTangents() { return this.tangents; }
        public Color32[] GetColors() { return this.colors; }
        public Vector2[] GetUvs() { return this.uvs; }

        public void AddVertex(
            Vector3 pos, 
            Vector3 ? normal = null, 
            Color32 ? color = null, 
            Vector2 ? uv = null, 
            Vector4 ? tangent = null)
        {
            // When capacity is reached the vertex is dropped with an error, and the count stays
            // unchanged.
            if (this.VertexCount >= this.GetVertices().Length)
            {
                Logger.Error("Decal vertex array is full!");
                return;
            }
            
            // The first vertex resets Bounds to a zero-size box at its position, so the default
            // box around the origin is not merged in.
            if (this.VertexCount == 0)
            {
                this.Bounds = new Bounds(pos, Vector3.zero);
            }
            
            // An attribute is stored only if a value is passed and its array exists; otherwise
            // that slot keeps its earlier contents, which are zero for a new array.
            if (normal.HasValue && this.GetNormals() != null)
            {
                this.GetNormals()[this.VertexCount] = normal.Value;
            }
            
            if (tangent.HasValue && this.GetTangents() != null)
            {
                this.GetTangents()[this.VertexCount] = tangent.Value;
            }
            
            if (color.HasValue && this.GetColors() != null)
            {
                this.GetColors()[this.VertexCount] = color.Value;
            }
            
            if (uv.HasValue && this.uvs != null)
            {
                this.uvs[this.VertexCount] = uv.Value;
            }

            this.Bounds.Encapsulate(pos);
            // Writes at the current count as index, then increments it.
            this.GetVertices()[this.VertexCount++] = pos;
        }
        
        public void CopyVertex(DecalData input, int i)
        {
            // Reads slot i of the input directly, without checking i against input.VertexCount;
            // attributes the input lacks are passed as null, and attributes this decal lacks are
            // dropped by AddVertex.
            var normal  = input.GetNormals()  == null ? (Vector3?)null  : (Vector3?)input.GetNormals()[i];
            var tangent = input.GetTangents() == null ? (Vector4?)null  : (Vector4?)input.GetTangents()[i];
            var color   = input.GetColors()   == null ? (Color32?)null : (Color32?)input.GetColors()[i];
            var uv      = input.uvs      == null ? (Vector2?)null  : (Vector2?)input.uvs[i];
            
            this.AddVertex(input.GetVertices()[i], normal, color, uv, tangent);
        }

        public void SetPosition(int i, Vector3 vertex)
        {
            if (i >= this.VertexCount)
            {
                Logger.Error("Trying to set position outside of bounds!");
                return;
            }
            
            // Bounds is widened to the new position but never shrunk, so moving a vertex inward
            // leaves the old extent in place.
            this.Bounds.Encapsulate(vertex);
            this.GetVertices()[i] = vertex;
        }

        public void SetVertex(int i, Vector3 vertex, Color32 color, Vector2? uv = null)
        {
            // Requires the color array even when only the position changes; with no colors nothing
            // is written.
            if (i >= this.VertexCount || this.GetColors() == null)
            {
                Logger.Error("No vertex or trying to set vertex outside of bounds!");
                return;
            }
            
            this.Bounds.Encapsulate(vertex);
            this.GetVertices()[i] = vertex;
            if (this.GetColors() != null)
            {
                this.GetColors()[i] = color;
            }

            if (uv.HasValue && this.GetUvs() != null)
            {
                this.GetUvs()[i] = uv.Value;
            }
        }

        public void SetColor(int i, Color32 color)
        {
            if (i >= this.VertexCount || this.GetColors() == null)
            {
                Logger.Error("No colors or trying to set color outside of bounds!");
                return;
            }
            
            this.GetColors()[i] = color;
        }

        public void SetNormal(int i, Vector3 normal)
        {
            if (i >= this.VertexCount || this.GetNormals() == null)
            {
                Logger.Error("No normals or trying to set normal outside of bounds!");
                return;
            }
            
            this.GetNormals()[i] = normal;
        }

        public void SetTangent(int i, Vector4 tangent)
        {
            if (i >= this.VertexCount || this.GetTangents() == null)
            {
                Logger.Error("No tangents or trying to set tangent outside of bounds!");
                return;
            }
            
            this.GetTangents()[i] = tangent;
        }

        public void AddTriangle(int i0, int i1, int i2)
        {
            // Needs room for all three indices, so a triangle that does not fit is dropped whole.
            // Indices are not checked against VertexCount and are local to this decal.
            if (this.TriangleIndexCount + 3 > this.GetTriangles().Length)
            {
                Logger.Error("Decal index array is full!");
                return;
            }

            this.GetTriangles()[this.TriangleIndexCount++] = i0;
            this.GetTriangles()[this.TriangleIndexCount++] = i1;
            this.GetTriangles()[this.TriangleIndexCount++] = i2;
        }
    }
}
