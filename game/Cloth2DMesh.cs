using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary> Represents 2D mesh with first and last vertex have position zero and (width, height). All points in between are setup by source vertices arrangement. </summary>
public class Cloth2DMesh
{
	/// <summary> Total amount of vertices in this mesh. </summary>
	private int VertexCount
	{
		// Recounted on every call from the row lengths, so it always includes filler vertices
		// added during initialization.
		get
		{
			int count = 0;
			m_vertexData.ForEach(t => count += t.Count);
			return count;
		}
	}

	/// <summary> Prepares mesh data from array of 2D points. Points must be defined in 0..1 space, where 0,0 corresponds mesh's (0, 0, 0) position and 1,1 corresponds to mesh's (width, 0, height). </summary>
	/// <param name="pointVector"> Relative positions of points in mesh. isPositionInPointsRelative parameter sets how to treat coordinates of input points. </param>
	/// <param name="width"> Width of the mesh. </param>
	/// <param name="height"> Height of the mesh. </param>
	/// <param name="isPositionInPointsRelative"> If it's true, then points are treated as relative to the mesh. If it isn't, then points are treated like exact positions in 3D space. </param>
	public void InitializeFromUserPoints(List<Cloth2DPointDescription> pointVector, float width, float height, bool isPositionInPointsRelative = true)
	{
		// Null or empty input returns early and keeps the previously built mesh.
		if (pointVector == null || pointVector.Count == 0)
		{
			return;
		}
		
		m_vertexData.Clear();

		List<Cloth2DPoint> allPoints = new List<Cloth2DPoint>();
		for (int i = 0; i < pointVector.Count; ++i)
		{
			// The list index is stored so SetVertexPosition can find this point later; corners and
			// filler vertices get -1.
			allPoints.Add(new Cloth2DPoint(pointVector[i], i));
		}

		if (isPositionInPointsRelative)
		{
			foreach (var p in allPoints)
			{
				p.Position.x *= width;
				p.Position.z *= height;
			}
		}

		// Both corners are always added, so the grid spans (0,0,0) to (width,0,height) even when
		// no user point lies there.
		allPoints.Add(Cloth2DPoint.Zero);
		allPoints.Add(new Cloth2DPoint(new Vector3(width, 0.0f, height), -1));

		// Sorting by Z and then X gives the row-major order that the row grouping and every buffer
		// builder rely on.
		allPoints.Sort(Cloth2DPoint.GetComparer(Cloth2DPoint.VertexComparerType.PositionXZAscending));

		List<Cloth2DPoint> forFilterAllPoints = new List<Cloth2DPoint>();
		foreach (var point in allPoints)
		{
			bool duplicate = false;
			forFilterAllPoints.ForEach(t =>
			{
				// Of near-coincident points, the one sorted first is kept.
				if (point.IsPositionEqual(t))
				{
					duplicate = true;
				}
			});
			if (!duplicate)
			{
				forFilterAllPoints.Add(point);
			}
		}
		allPoints = forFilterAllPoints;

		// verts by Z coordinate
		for (int i = 0; i < allPoints.Count; i++)
		{
			// A new row starts when Z differs by 0.1 or more, or when either Z lies exactly on 0
			// or height.
			if (i == 0 || !Cloth2DPoint.IsPositionComponentEqual(allPoints[i - 1].Position.z, allPoints[i].Position.z, height))
			{
				m_vertexData.Add(new List<Cloth2DPoint>());
			}
			
			m_vertexData.Last().Add(allPoints[i]);
		}
		
		// all verts in Mesh should have the same X
		// its needed for proper mesh triangulation
		
		for (int i = 0; i < m_vertexData.Count; i++)
		{
			// Row lengths are re-read on each pass, so vertices inserted here are propagated to
			// the other rows as well.
			for (int k = 0; k < m_vertexData[i].Count; k++)
			{
				var a = m_vertexData[i][k].Position;
				// Copies this X into every other row, so all rows end up with the same columns.
				for (int j = 0; j < m_vertexData.Count; j++)
				{
					if (j == i)
					{
						continue;
					}

					for (int p = 0; p < m_vertexData[j].Count; p++)
					{
						var b = m_vertexData[j][p].Position;

						if (Cloth2DPoint.IsPositionComponentEqual(b.x, a.x, width))
						{
							break;
						}
						
						// The new vertex goes before the first vertex more than 0.1 to the right,
						// or after the last one, so the row stays sorted by X. Filler vertices
						// have zero amplitude, speed and phase.
						if (b.x - a.x > 0.1f || p == (m_vertexData[j].Count - 1))
						{
							var newVert = new Cloth2DPoint(new Vector3(a.x, 0.0f, b.z), -1);
							if (b.x - a.x > 0.1f)
							{
								m_vertexData[j].Insert(p, newVert);
							}
							else
							{
								m_vertexData[j].Add(newVert);
							}
							break;
						}
					}
				}
			}
		}

		// Stored only after a successful build. CreateUVBuffer divides by these values.
		m_width = width;
		m_height = height;
	}

	/// <summary>
	/// One entry (amplitude, speed, phase shift) per vertex for the Y axis, in the same order as
	/// CreateVertexBuffer.
	/// </summary>
	public Vector3[] CreatePackedYAxisData()
	{
		Vector3[] customVertexData = new Vector3[VertexCount];

		int i = 0;
		for (int rowIndex = 0; rowIndex < m_vertexData.Count; rowIndex++)
		{
			for (int columnIndex = 0; columnIndex < m_vertexData[rowIndex].Count; columnIndex++)
			{
				customVertexData[i] = new Vector3(
					m_vertexData[rowIndex][columnIndex].PointDescription.Amplitude.y,
					m_vertexData[rowIndex][columnIndex].PointDescription.Speed.y,
					m_vertexData[rowIndex][columnIndex].PointDescription.PhaseShift.y);
				i++;
			}
		}
		return customVertexData;
	}

	public Vector3[] CreatePackedXAxisData()
	{
		Vector3[] customVertexData = new Vector3[VertexCount];

		int i = 0;
		for (int rowIndex = 0; rowIndex < m_vertexData.Count; rowIndex++)
		{
			for (int columnIndex = 0; columnIndex < m_vertexData[rowIndex].Count; columnIndex++)
			{
				customVertexData[i] = new Vector3(
					m_vertexData[rowIndex][columnIndex].PointDescription.Amplitude.x,
					m_vertexData[rowIndex][columnIndex].PointDescription.Speed.x,
					m_vertexData[rowIndex][columnIndex].PointDescription.PhaseShift.x);
				i++;
			}
		}
		return customVertexData;
	}

	/// <summary> Provides UVs array which can be assigned to Mesh.uv property. These coordinates are equal to 2D positions that was specified by InitializeFromUserPoints(). </summary>
	public Vector2[] CreateUVBuffer()
	{
		Vector2[] customVertexData = new Vector2[VertexCount];

		int i = 0;
		for (int rowIndex = 0; rowIndex < m_vertexData.Count; rowIndex++)
		{
			for (int columnIndex = 0; columnIndex < m_vertexData[rowIndex].Count; columnIndex++)
			{
				// Example: x 25 in a mesh 50 wide gives U 0.5.
				customVertexData[i] = new Vector2(m_vertexData[rowIndex][columnIndex].Position.x / m_width, m_vertexData[rowIndex][columnIndex].Position.z / m_height);
				i++;
			}
		}
		return customVertexData;
	}

	public int[] CreateIndexBuffer()
	{
		int rowCount = m_vertexData.Count;
		// Assumes every row has as many vertices as the first row, and throws if the mesh was
		// never built. Example: 3 rows of 4 give (4-1)·(3-1)·6 = 36 indices.
		int colCount = m_vertexData[0].Count;
		int[] data = new int[(colCount - 1) * (rowCount - 1) * 2 * 3];

		// write to triangle array
		int index = 0;
		for (int row = 0; row < rowCount - 1; row++)
		{
			for (int col = 0; col < colCount - 1; col++)
			{
				// Each cell becomes two triangles: (r,c),(r+1,c),(r,c+1) and
				// (r+1,c),(r+1,c+1),(r,c+1).
				data[index] = row * colCount + col;
				data[index + 1] = (row + 1) * colCount + col;
				data[index + 2] = row * colCount + col + 1;

				data[index + 3] = (row + 1) * colCount + col;
				data[index + 4] = (row + 1) * colCount + col + 1;
				data[index + 5] = row * colCount + col + 1;
				index += 6;
			}
		}
		return data;
	}

	public void SetVertexPosition(int index, Vector3 position)
	{
		for (int rowIndex = 0; rowIndex < m_vertexData.Count; rowIndex++)
		{
			for (int columnIndex = 0; columnIndex < m_vertexData[rowIndex].Count; columnIndex++)
			{
				// Only user points carry a non-negative index. Rows are not re-sorted after a
				// move.
				if (m_vertexData[rowIndex][columnIndex].IndexInOriginalBuffer == index)
				{
					m_vertexData[rowIndex][columnIndex].Position = position;
					return;
				}
			}
		}
	}

	public Vector3[] CreateVertexBuffer()
	{
		Vector3[] customVertexData = new Vector3[VertexCount];

		int i = 0;
		for (int rowIndex = 0; rowIndex < m_vertexData.Count; rowIndex++)
		{
			for (int columnIndex = 0; columnIndex < m_vertexData[rowIndex].Count; columnIndex++)
			{
				customVertexData[i] = m_vertexData[rowIndex][columnIndex].Position;
				i++;
			}
		}
		return customVertexData;
	}

	private List<List<Cloth2DPoint>> m_vertexData = new List<List<Cloth2DPoint>>();
	private float m_width = 50.0f;
	private float m_height = 50.0f;
	
}
