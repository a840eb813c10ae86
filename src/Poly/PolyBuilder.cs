/*
 * Builds a faceted pyramid or bipyramid mesh around the Y axis from a ring of base points in the
 * XZ plane. Each public-facing builder fills BaseVertices with a differently shaped ring, then
 * calls BuildPyramidFromBase, which turns that ring into triangles and assigns the result to the
 * MeshFilter. All five fields must be set before any builder runs, because nothing here creates
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galbetro.Components.Poly
{
    public class PolyBuilder : BaseComponent
    {
        protected Mesh Mesh;
        protected List<Vector3> Vertices;
        protected List<int> Triangles;
        protected List<Vector3> BaseVertices;
        protected MeshFilter MeshFilter;

        protected void BuildPolygonPyramid(int sides, float radius, float topHeight, float bottomHeight)
        {
            var angleStep = (Mathf.PI * 2) / sides;
            this.BaseVertices.Clear();
            for (var i = 0; i < sides; i++)
            {
                var vertex = new Vector3(radius * Mathf.Cos(i * angleStep), 0, radius * Mathf.Sin(i * angleStep));
                this.BaseVertices.Add(vertex);
            }

            this.BuildPyramidFromBase(topHeight, bottomHeight);
        }

        protected void BuildPolygramPyramid(int sides, float radius, float ratio, float topHeight, float bottomHeight = 0)
        {
            // Integer division halves the point count so that, for an even count, the points still
            // span one full turn: sides 10 gives a 36° step, and the even indices are scaled by
            // ratio to form one set of star points.
            var polygonSides = sides / 2;
            var angleStep = Mathf.PI / polygonSides;
            this.BaseVertices.Clear();
            for (var i = 0; i < sides; i++)
            {
                var vertex = new Vector3(radius * Mathf.Cos(i * angleStep), 0, radius * Mathf.Sin(i * angleStep));
                if (i % 2 == 0)
                {
                    vertex *= ratio;
                }
                this.BaseVertices.Add(vertex);
            }
            this.BuildPyramidFromBase(topHeight, bottomHeight);
        }

        protected void BuildSteppedPolygramPyramid(int sides, float radius, List<float> ratios, float topHeight, float bottomHeight = 0)
        {
            var angleStep = (Mathf.PI * 2) / sides;
            this.BaseVertices.Clear();
            for (var i = 0; i < sides; i++)
            {
                var vertex = new Vector3(radius * Mathf.Cos(i * angleStep), 0, radius * Mathf.Sin(i * angleStep));
                // Only the ratio at index i % ratios.Count applies, so ratios [1, 0.5] shrink
                // every odd vertex; an empty list leaves the ring unscaled.
                for (var ii = 0; ii < ratios.Count; ii++)
                {
                    if (i % ratios.Count == ii)
                    {
                        vertex *= ratios[ii];
                    }
                }
                this.BaseVertices.Add(vertex);
            }

            this.BuildPyramidFromBase(topHeight, bottomHeight);
        }

        /// <summary>
        /// Vertices are not shared between faces, so RecalculateNormals gives each face flat
        /// shading.
        /// </summary>
        protected void BuildPyramidFromBase(float topHeight, float bottomHeight)
        {
            var numSides = this.BaseVertices.Count;
            this.Vertices.Clear();
            this.Triangles.Clear();

            var topVertex = new Vector3(0, topHeight, 0);
            var bottomVertex = new Vector3(0, -bottomHeight, 0);
            for (var i = 0; i < numSides; i++)
            {
                var vertex = this.BaseVertices[i];
                var nextVertex = this.BaseVertices[(i + 1) % numSides];

                this.Vertices.Add(topVertex);
                this.Vertices.Add(nextVertex);
                this.Vertices.Add(vertex);
                // The Count before each Add equals the index of the matching vertex, because
                // vertices and indices grow three at a time together.
                this.Triangles.Add(this.Triangles.Count);
                this.Triangles.Add(this.Triangles.Count);
                this.Triangles.Add(this.Triangles.Count);

                // The bottom face lists the edge in reverse order so it faces the other way; with
                // bottomHeight 0 or less, the base is left open.
                if (bottomHeight > 0)
                {
                    this.Vertices.Add(bottomVertex);
                    this.Vertices.Add(vertex);
                    this.Vertices.Add(nextVertex);
                    this.Triangles.Add(this.Triangles.Count);
                    this.Triangles.Add(this.Triangles.Count);
                    this.Triangles.Add(this.Triangles.Count);
                }
            }

            // Clearing first stops old triangle indices from pointing past a shorter new vertex
            // list.
            this.Mesh.Clear();
            this.Mesh.SetVertices(this.Vertices);
            this.Mesh.SetTriangles(this.Triangles, 0);
            this.Mesh.RecalculateNormals();
            this.MeshFilter.mesh = this.Mesh;
        }
    }
}
