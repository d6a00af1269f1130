using UnityEngine;

namespace Client
{
    /// <summary>
    /// A strip decal grown one left/right vertex pair at a time; each new pair is joined to the
    /// one before it by two triangles. It holds width * height vertices.
    /// </summary>
    public class DecalStripe : DecalData
    {
        public DecalStripe(int width, int height, float lineWidth, float limitToAreaFactor, float projectDist, float forwardOffset, float maxTurnSpeed, bool locked, bool setMaterial, bool isDetach, bool projectStripe, bool hasNormals, bool hasTangents)
            : base(width * height, width * height, hasNormals, true, false, hasTangents)
        {
        }

        /// <summary>True when no room is left for another vertex pair after this one.</summary>
        public bool IsAlmostFull()
        {
            return this.VertexCount + 4 > this.GetVertices().Length;
        }

        public void Update(Vector3 left, Vector3 right)
        {
            this.AddVertex(left, null, new Color32(255, 255, 255, 255));
            this.AddVertex(right, null, new Color32(255, 255, 255, 255));
            int n = this.VertexCount;
            if (n >= 4)
            {
                this.AddTriangle(n - 4, n - 3, n - 2);
                this.AddTriangle(n - 3, n - 1, n - 2);
            }
        }
    }
}
