using System.Collections.Generic;
using UnityEngine;

namespace Galbetro.Data.Assets
{
    /// <summary>
    /// A hand-made shape for one level: its outline, and a mesh or none to build one from the
    /// outline.
    /// </summary>
    public class CustomPoly : ScriptableObject
    {
        public int Level;

        public List<Vector3> OutlineVertices = new List<Vector3>();

        public Mesh CustomMesh;

        public float Radius = 0.5f;

        /// <summary>
        /// 0 keeps the computed speed.
        /// </summary>
        public float RotationSpeed;

        public Vector3 DestroyRotateOffset;

        public Vector3 DestroyPositionOffset;
    }
}
