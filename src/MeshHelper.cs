using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mesh work the skinning components need: copying, subdividing, smoothing vertices over their
/// neighbours, and normals and tangents worked out from the triangles.
/// </summary>
public static class MeshHelper
{
	public static Mesh DuplicateMesh(Mesh mesh)
	{
		return new Mesh
		{
			name = mesh.name,
			vertices = (Vector3[])mesh.vertices.Clone(),
			normals = (Vector3[])mesh.normals.Clone(),
			tangents = (Vector4[])mesh.tangents.Clone(),
			uv = (Vector2[])mesh.uv.Clone(),
			uv2 = (Vector2[])mesh.uv2.Clone(),
			colors = (Color[])mesh.colors.Clone(),
			triangles = (int[])mesh.triangles.Clone(),
			boneWeights = (BoneWeight[])mesh.boneWeights.Clone(),
			bindposes = (Matrix4x4[])mesh.bindposes.Clone(),
			bounds = mesh.bounds,
		};
	}

	/// <summary>
	/// Splits every triangle into four at its edge midpoints, once for each halving of level
	/// (2: once, 4: twice). Midpoints are shared by the triangles on both sides of an edge.
	/// </summary>
	public static void Subdivide(Mesh mesh, int level)
	{
		for (int pass = level; pass >= 2; pass /= 2)
		{
			var vertices = new List<Vector3>(mesh.vertices);
			var normals = new List<Vector3>(mesh.normals);
			var uv = new List<Vector2>(mesh.uv);
			var midpoints = new Dictionary<long, int>();
			int[] triangles = mesh.triangles;
			var result = new List<int>(triangles.Length * 4);

			System.Func<int, int, int> midpoint = (a, b) =>
			{
				long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
				int index;
				if (midpoints.TryGetValue(key, out index))
					return index;
				index = vertices.Count;
				vertices.Add((vertices[a] + vertices[b]) * 0.5f);
				if (normals.Count > b && normals.Count > a) normals.Add((normals[a] + normals[b]).normalized);
				if (uv.Count > b && uv.Count > a) uv.Add((uv[a] + uv[b]) * 0.5f);
				midpoints[key] = index;
				return index;
			};

			for (int t = 0; t + 2 < triangles.Length; t += 3)
			{
				int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
				int ab = midpoint(a, b), bc = midpoint(b, c), ca = midpoint(c, a);
				result.AddRange(new[] { a, ab, ca, ab, b, bc, ca, bc, c, ab, bc, ca });
			}

			mesh.vertices = vertices.ToArray();
			if (normals.Count == vertices.Count) mesh.normals = normals.ToArray();
			if (uv.Count == vertices.Count) mesh.uv = uv.ToArray();
			mesh.triangles = result.ToArray();
		}
	}

	static List<int>[] Neighbours(int vertexCount, int[] triangles)
	{
		var neighbours = new List<int>[vertexCount];
		for (int i = 0; i < vertexCount; i++)
			neighbours[i] = new List<int>();
		for (int t = 0; t + 2 < triangles.Length; t += 3)
			for (int k = 0; k < 3; k++)
			{
				int v = triangles[t + k];
				foreach (int n in new[] { triangles[t + (k + 1) % 3], triangles[t + (k + 2) % 3] })
					if (!neighbours[v].Contains(n))
						neighbours[v].Add(n);
			}
		return neighbours;
	}

	/// <summary> Each vertex moved to the mean of its neighbours (a vertex without any stays). </summary>
	public static Vector3[] laplacianFilter(Vector3[] vertices, int[] triangles)
	{
		var neighbours = Neighbours(vertices.Length, triangles);
		var result = new Vector3[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			if (neighbours[i].Count == 0)
			{
				result[i] = vertices[i];
				continue;
			}
			Vector3 sum = Vector3.zero;
			foreach (int n in neighbours[i])
				sum += vertices[n];
			result[i] = sum / neighbours[i].Count;
		}
		return result;
	}

	/// <summary>
	/// Laplacian smoothing that pulls each vertex back towards where it was (the HC filter):
	/// alpha weighs the original positions, beta the vertex's own correction against its
	/// neighbours'.
	/// </summary>
	public static Vector3[] hcFilter(Vector3[] original, Vector3[] vertices, int[] triangles, float alpha = 0f, float beta = 0.5f)
	{
		var neighbours = Neighbours(vertices.Length, triangles);
		Vector3[] smoothed = laplacianFilter(vertices, triangles);
		var correction = new Vector3[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
			correction[i] = smoothed[i] - (alpha * original[i] + (1 - alpha) * vertices[i]);

		for (int i = 0; i < vertices.Length; i++)
		{
			if (neighbours[i].Count == 0)
				continue;
			Vector3 sum = Vector3.zero;
			foreach (int n in neighbours[i])
				sum += correction[n];
			smoothed[i] -= beta * correction[i] + (1 - beta) * sum / neighbours[i].Count;
		}
		return smoothed;
	}

	/// <summary>
	/// Normals from the triangles: a corner takes the mean of the face normals, at the same
	/// position, that differ from its own face's by no more than angle degrees.
	/// </summary>
	public static void RecalculateNormals(Mesh mesh, float angle)
	{
		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;
		var faceNormals = new Vector3[triangles.Length / 3];
		var facesAt = new Dictionary<Vector3, List<int>>();
		for (int f = 0; f < faceNormals.Length; f++)
		{
			Vector3 a = vertices[triangles[f * 3]], b = vertices[triangles[f * 3 + 1]], c = vertices[triangles[f * 3 + 2]];
			faceNormals[f] = Vector3.Cross(b - a, c - a).normalized;
			for (int k = 0; k < 3; k++)
			{
				List<int> faces;
				if (!facesAt.TryGetValue(vertices[triangles[f * 3 + k]], out faces))
					facesAt[vertices[triangles[f * 3 + k]]] = faces = new List<int>();
				faces.Add(f);
			}
		}

		var normals = new Vector3[vertices.Length];
		for (int f = 0; f < faceNormals.Length; f++)
			for (int k = 0; k < 3; k++)
			{
				int v = triangles[f * 3 + k];
				Vector3 sum = Vector3.zero;
				foreach (int other in facesAt[vertices[v]])
					if (Mathf.Acos(Mathf.Clamp(Vector3.Dot(faceNormals[f], faceNormals[other]), -1f, 1f)) * Mathf.Rad2Deg <= angle)
						sum += faceNormals[other];
				normals[v] = sum.normalized;
			}
		mesh.normals = normals;
	}

	/// <summary> Tangents along the texture's u direction, w the handedness of the uv mapping. </summary>
	public static void calculateMeshTangents(Mesh mesh)
	{
		Vector3[] vertices = mesh.vertices, normals = mesh.normals;
		Vector2[] uv = mesh.uv;
		int[] triangles = mesh.triangles;
		var tan1 = new Vector3[vertices.Length];
		var tan2 = new Vector3[vertices.Length];
		var tangents = new Vector4[vertices.Length];
		if (uv.Length != vertices.Length || normals.Length != vertices.Length)
		{
			mesh.tangents = tangents;
			return;
		}

		for (int t = 0; t + 2 < triangles.Length; t += 3)
		{
			int i1 = triangles[t], i2 = triangles[t + 1], i3 = triangles[t + 2];
			Vector3 e1 = vertices[i2] - vertices[i1], e2 = vertices[i3] - vertices[i1];
			Vector2 d1 = uv[i2] - uv[i1], d2 = uv[i3] - uv[i1];
			float det = d1.x * d2.y - d2.x * d1.y;
			float r = det == 0f ? 0f : 1f / det;
			Vector3 sdir = (e1 * d2.y - e2 * d1.y) * r, tdir = (e2 * d1.x - e1 * d2.x) * r;
			foreach (int i in new[] { i1, i2, i3 })
			{
				tan1[i] += sdir;
				tan2[i] += tdir;
			}
		}

		for (int i = 0; i < vertices.Length; i++)
		{
			Vector3 n = normals[i];
			Vector3 tangent = (tan1[i] - n * Vector3.Dot(n, tan1[i])).normalized;
			float w = Vector3.Dot(Vector3.Cross(n, tan1[i]), tan2[i]) < 0f ? -1f : 1f;
			tangents[i] = new Vector4(tangent.x, tangent.y, tangent.z, w);
		}
		mesh.tangents = tangents;
	}
}
