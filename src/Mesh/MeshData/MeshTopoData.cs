/*
 * Holds a 2D mesh as nodes and elements, each kept in a dictionary that maps an item to itself,
 * and converts it between forms. It builds a quad grid from a raster of cell values, smooths
 * triangle nodes, derives bounds, faces and boundary rings, and writes either a text mesh file or
 * a PFS MESH section. IMeshNode.Index is shared scratch state. Smooth, UpdateInternals,
 * ExportToMesh and ToString each renumber the nodes in dictionary order before using those
 * numbers. So element and segment output is only valid after the node pass that comes before it in
 * the same method.
 */
using LANNOLOR.Flooding.Interface.DataModule;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using static LANNOLOR.PFS.PFSDllWrapper;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshData
{
	public class MeshTopoData : IMeshTopoData
	{
		/// <summary>
		/// Scratch accumulator for Smooth, one per node; only X and Y are summed there.
		/// </summary>
		internal struct CoordXYZ
		{
			internal double X;

			internal double Y;

			internal double Z;
		}

		/// <summary>
		/// Each limit caps how many items go into one PFS keyword before ToString starts the next
		/// numbered keyword, and it is also written as the Max_*_Count value.
		/// </summary>
		private const int MaxNNodesInFile = 500000;

		private const int MaxNElementsInFile = 500000;

		private const int MaxNSegmentsInFile = 500000;

		/// <summary>
		/// Bounding box of the node coordinates, set only by UpdateInternals; with no nodes the
		/// maxima stay at double.MinValue and the minima at double.MaxValue.
		/// </summary>
		private double _dXmax;

		private double _dXmin;

		private double _dYmax;

		private double _dYmin;

		private double _dZmax;

		private double _dZmin;

		/// <summary>
		/// Smallest and largest element area, also refreshed only by UpdateInternals.
		/// </summary>
		private double _fMinArea;

		private double _fMaxArea;

		/// <summary>
		/// Not computed in this class; ToString writes it as Tri_Element_Count.
		/// </summary>
		public int NoTriElements
		{
			get;
			set;
		}

		/// <summary>
		/// Not computed in this class; ToString writes it as Tri_Point_Count.
		/// </summary>
		public int NoTriNodes
		{
			get;
			set;
		}

		/// <summary>
		/// Each node maps to itself, so a probe node that compares equal to a stored one fetches
		/// the stored instance, as GetMeshNodeByPos does.
		/// </summary>
		public Dictionary<IMeshNode, IMeshNode> Nodes
		{
			get;
			set;
		}

		public Dictionary<IMeshElement, IMeshElement> Elements
		{
			get;
			set;
		}

		/// <summary>
		/// Segments written to the Segments_ keywords; their end nodes are flagged IsOnArc by
		/// SetEdgeSegments, which Smooth then leaves in place.
		/// </summary>
		public HashSet<IMeshSegment> ArcEdgeSegments
		{
			get;
			set;
		}

		/// <summary>
		/// Rebuilt from element edges on every UpdateInternals call.
		/// </summary>
		public HashSet<IMeshSegment> MeshElemFaces
		{
			get;
			private set;
		}

		/// <summary>
		/// One closed ring of boundary nodes per list, filled only by UpdateInternals(true).
		/// </summary>
		public List<List<IMeshNode>> MeshDomainPeripheryNodes
		{
			get;
			private set;
		}

		/// <summary>
		/// Read by element position in ToString, so when set it needs an entry for every element;
		/// when null each element gets -1.
		/// </summary>
		public IList<int> PolygonIndex
		{
			get;
			set;
		}

		/// <summary>
		/// A mesh with nodes but no elements is not empty here, although ExportToMesh writes
		/// nothing for it.
		/// </summary>
		public bool IsEmpty => Nodes.Count == 0 && Elements.Count == 0;

		public MeshTopoData()
		{
			Nodes = new Dictionary<IMeshNode, IMeshNode>();
			Elements = new Dictionary<IMeshElement, IMeshElement>();
			ArcEdgeSegments = new HashSet<IMeshSegment>();
			MeshElemFaces = new HashSet<IMeshSegment>();
			MeshDomainPeripheryNodes = new List<List<IMeshNode>>();
		}

		public void SetEdgeSegments(List<IMeshSegment> edgeSegments)
		{
			// Only the set is cleared, so nodes flagged by an earlier call keep IsOnArc set to
			// true.
			ArcEdgeSegments.Clear();
			foreach (IMeshSegment edgeSegment in edgeSegments)
			{
				ArcEdgeSegments.Add(edgeSegment);
				edgeSegment.Start.IsOnArc = true;
				edgeSegment.End.IsOnArc = true;
			}
		}

		public IMeshNode GetMeshNodeByPos(double x, double y)
		{
			// The lookup finds a stored node only if MeshNode equality matches this probe, which
			// has zero Z and attribute.
			IMeshNode key = new MeshNode(x, y, 0.0, 0);
			if (Nodes.ContainsKey(key))
			{
				return Nodes[key];
			}
			return null;
		}

		public IMeshNode AddNewNode(double x, double y, double z = 0.0, int a = 0)
		{
			MeshNode meshNode = new MeshNode(x, y, z, a);
			// Dictionary.Add throws if an equal node is already stored.
			Nodes.Add(meshNode, meshNode);
			return meshNode;
		}

		public IMeshElement AddNewElement(int nodeCount)
		{
			// The caller fills the node array; unlike PureAddElement, this does not register the
			// element in its nodes' ConnectedElements.
			MeshElement meshElement = new MeshElement(nodeCount);
			Elements.Add(meshElement, meshElement);
			return meshElement;
		}

		/// <summary>
		/// Laplacian smoothing over triangles only: each free node moves to the mean of the
		/// vertices of every triangle touching it, counting itself once per triangle. Elements with
		/// more than three nodes contribute nothing, and a node that no triangle touches stays.
		/// </summary>
		public void Smooth(int iteration = 6)
		{
			List<IMeshNode> nodes = Nodes.Values.ToList();
			CoordXYZ[] sums = new CoordXYZ[nodes.Count];
			int[] counts = new int[nodes.Count];
			for (int i = 0; i < nodes.Count; i++)
			{
				// Indexes into sums and counts; every node of every element must be in Nodes for
				// these to match.
				nodes[i].Index = i;
			}
			for (int pass = 0; pass < iteration; pass++)
			{
				// Sums are collected for the whole mesh before any node moves, so each pass uses
				// the previous positions. For example, a node in two triangles ends with a count
				// of 6.
				foreach (IMeshElement element in Elements.Values)
				{
					if (element.Nodes.Length > 3)
					{
						continue;
					}
					foreach (IMeshNode vertex in element.Nodes)
					{
						foreach (IMeshNode node in element.Nodes)
						{
							sums[node.Index].X += vertex.X;
							sums[node.Index].Y += vertex.Y;
							counts[node.Index]++;
						}
					}
				}
				// A node in no triangle has a count of zero and keeps its place, as a node on an arc
				// does.
				for (int i = 0; i < nodes.Count; i++)
				{
					if (!nodes[i].IsOnArc && counts[i] > 0)
					{
						nodes[i].X = sums[i].X / counts[i];
						nodes[i].Y = sums[i].Y / counts[i];
					}
					sums[i].X = 0.0;
					sums[i].Y = 0.0;
					counts[i] = 0;
				}
			}
			// Positions changed while the nodes were dictionary keys, so the dictionary is
			// refilled to place each node again by its current state.
			Nodes.Clear();
			foreach (IMeshNode node in nodes)
			{
				Nodes.Add(node, node);
			}
		}

		public void ExportToMesh(string filePath, string utmZone, int nBase = 1)
		{
			// Also keeps Max below from running on an empty sequence.
			if (Nodes.Count == 0 || Elements.Count == 0)
			{
				return;
			}
			string directoryName = Path.GetDirectoryName(filePath);
			if (directoryName != null && !Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
			// The using declarations close the file if writing throws.
			using FileStream fileStream = File.Open(filePath, FileMode.Create);
			using StreamWriter streamWriter = new StreamWriter(fileStream);
			// The first line holds two fixed numbers, the node count and the zone text as given.
			streamWriter.WriteLine("{0} {1} {2} {3}", 100079, 1000, Nodes.Count, utmZone);
			int number = 0;
			foreach (IMeshNode node in Nodes.Values)
			{
				// Numbers start at nBase; with nBase 1 the third node is written as 3. The element
				// lines below reuse these numbers.
				node.Index = number++ + nBase;
				streamWriter.WriteLine("{0} {1} {2} {3} {4}", node.Index, node.X.ToString(CultureInfo.InvariantCulture), node.Y.ToString(CultureInfo.InvariantCulture), node.Z.ToString(CultureInfo.InvariantCulture), node.Attribute);
			}
			// The element header declares the most nodes an element has, with type 25 where there
			// are quads; a triangle then gets 0 as its fourth node.
			int maxNodes = Elements.Keys.Max(e => e.Nodes.Length);
			streamWriter.WriteLine("{0} {1} {2}", Elements.Count, maxNodes, maxNodes > 3 ? 25 : 21);
			number = 0;
			foreach (IMeshElement element in Elements.Values)
			{
				IMeshNode[] nodes = element.Nodes;
				// Elements are numbered in the same way; in a file with quads, a triangle line
				// ends in 0.
				streamWriter.WriteLine("{0} {1} {2} {3}{4}", number++ + nBase, nodes[0].Index, nodes[1].Index, nodes[2].Index, maxNodes > 3 ? " " + (nodes.Length > 3 ? nodes[3].Index : 0) : "");
			}
			streamWriter.Close();
			fileStream.Close();
		}

		public void UpdateInternals(bool calculatePeriphery = false)
		{
			// Reset so that the first node sets each bound.
			_dXmax = (_dYmax = (_dZmax = double.MinValue));
			_dXmin = (_dYmin = (_dZmin = double.MaxValue));
			int index = 0;
			foreach (IMeshNode node in Nodes.Values)
			{
				node.Index = index++;
				_dXmax = Math.Max(_dXmax, node.X);
				_dYmax = Math.Max(_dYmax, node.Y);
				_dZmax = Math.Max(_dZmax, node.Z);
				_dXmin = Math.Min(_dXmin, node.X);
				_dYmin = Math.Min(_dYmin, node.Y);
				_dZmin = Math.Min(_dZmin, node.Z);
			}
			_fMinArea = double.MaxValue;
			_fMaxArea = double.MinValue;
			MeshElemFaces.Clear();
			HashSet<IMeshSegment> peripherySegments = new HashSet<IMeshSegment>();
			foreach (IMeshElement element in Elements.Values)
			{
				// Area depends on IMeshElement.GetArea; with no elements the range stays reset to
				// double.MaxValue and double.MinValue.
				double area = element.GetArea();
				_fMinArea = Math.Min(_fMinArea, area);
				_fMaxArea = Math.Max(_fMaxArea, area);
				for (int i = 0; i < element.Nodes.Length; i++)
				{
					// Edges wrap from the last node back to the first; a triangle ABC gives AB, BC
					// and CA.
					MeshSegment face = new MeshSegment(element.Nodes[i], element.Nodes[(i + 1) % element.Nodes.Length]);
					MeshElemFaces.Add(face);
					if (calculatePeriphery)
					{
						// A face seen a second time is shared by two elements and is dropped,
						// while a face seen once stays as boundary. This depends on MeshSegment
						// equality matching both elements' copies of the shared face.
						if (peripherySegments.Contains(face))
						{
							peripherySegments.Remove(face);
						}
						else
						{
							peripherySegments.Add(face);
						}
					}
				}
			}
			if (calculatePeriphery)
			{
				CalculateBndNodes(peripherySegments);
			}
		}

		private void CalculateBndNodes(HashSet<IMeshSegment> meshBoundarySegments)
		{
			MeshDomainPeripheryNodes.Clear();
			if (meshBoundarySegments.Count != 0)
			{
				// Maps each boundary node to the boundary segments that touch it. A node's
				// attribute is set to 1 the first time it is seen, unless it already has a nonzero
				// code.
				Dictionary<IMeshNode, List<IMeshSegment>> segmentsByNode = new Dictionary<IMeshNode, List<IMeshSegment>>();
				foreach (IMeshSegment meshBoundarySegment in meshBoundarySegments)
				{
					if (segmentsByNode.ContainsKey(meshBoundarySegment.Start))
					{
						segmentsByNode[meshBoundarySegment.Start].Add(meshBoundarySegment);
					}
					else
					{
						segmentsByNode.Add(meshBoundarySegment.Start, new List<IMeshSegment>(2) { meshBoundarySegment });
						if (meshBoundarySegment.Start.Attribute == 0)
						{
							meshBoundarySegment.Start.Attribute = 1;
						}
					}
					if (segmentsByNode.ContainsKey(meshBoundarySegment.End))
					{
						segmentsByNode[meshBoundarySegment.End].Add(meshBoundarySegment);
						continue;
					}
					segmentsByNode.Add(meshBoundarySegment.End, new List<IMeshSegment>(2) { meshBoundarySegment });
					if (meshBoundarySegment.End.Attribute == 0)
					{
						meshBoundarySegment.End.Attribute = 1;
					}
				}
				// Example: a lone quad ABCD gives A the list [AB, DA]. The walk goes A, B, C, D
				// and stops on returning to A.
				while (segmentsByNode.Count > 0)
				{
					List<IMeshNode> loop = new List<IMeshNode>();
					KeyValuePair<IMeshNode, List<IMeshSegment>> start = segmentsByNode.First();
					IMeshNode meshNode = start.Key;
					IMeshSegment meshSegment = start.Value[0];
					loop.Add(meshNode);
					// The start node is removed first, so the walk ends by comparing against
					// loop[0] rather than looking the start up again.
					segmentsByNode.Remove(meshNode);
					meshNode = !ReferenceEquals(meshSegment.Start, meshNode) ? meshSegment.Start : meshSegment.End;
					// Each node reached must still have two segments in its list. The walk leaves
					// by the one it did not arrive on.
					while (!ReferenceEquals(meshNode, loop[0]))
					{
						IMeshSegment firstSegment = segmentsByNode[meshNode][0];
						IMeshSegment secondSegment = segmentsByNode[meshNode][1];
						loop.Add(meshNode);
						segmentsByNode.Remove(meshNode);
						meshSegment = ReferenceEquals(firstSegment, meshSegment) ? secondSegment : firstSegment;
						meshNode = !ReferenceEquals(meshSegment.Start, meshNode) ? meshSegment.Start : meshSegment.End;
					}
					MeshDomainPeripheryNodes.Add(loop);
				}
			}
		}

		public void CreateQuadrangleMeshFromDfs2(double lowerLeftPointX, double lowerLeftPointY, int nx, int ny, double dx, double dy, double rotation, float fDelVal, float[] Arr)
		{
			List<IMeshNode> nodes = new List<IMeshNode>();
			// Degrees to radians; the grid is turned clockwise about the lower-left point. At 90
			// degrees, grid x = dx maps to (lowerLeftPointX, lowerLeftPointY - dx).
			rotation = rotation * Math.PI / 180.0;
			for (int i = 0; i <= ny; i++)
			{
				for (int j = 0; j <= nx; j++)
				{
					double x = j * dx;
					double y = i * dy;
					double mapX = y * Math.Sin(rotation) + x * Math.Cos(rotation) + lowerLeftPointX;
					double mapY = y * Math.Cos(rotation) - x * Math.Sin(rotation) + lowerLeftPointY;
					// A temporary Z from the cell whose lower-left corner this is, clamped on the
					// last row and column; it is replaced below.
					double z = Arr[Math.Min(i, ny - 1) * nx + Math.Min(j, nx - 1)];
					// Nodes on the outer row or column get attribute 1. This needs nx and ny of at
					// least 1, and Arr must hold nx*ny cells in row-major order.
					int attribute = (j % nx != 0 && i % ny != 0) ? 0 : 1;
					MeshNode meshNode = new MeshNode(mapX, mapY, z, attribute);
					Nodes.Add(meshNode, meshNode);
					nodes.Add(meshNode);
				}
			}
			for (int i = 0; i < ny; i++)
			{
				for (int j = 0; j < nx; j++)
				{
					// With nx = 2, cell (0,0) uses nodes 0, 1, 4 and 3 in that order, going round
					// the cell.
					int lowerLeft = i * (nx + 1) + j;
					int lowerRight = i * (nx + 1) + j + 1;
					int upperLeft = (i + 1) * (nx + 1) + j;
					int upperRight = (i + 1) * (nx + 1) + j + 1;
					MeshElement meshElement = new MeshElement(4);
					meshElement.Nodes[0] = nodes[lowerLeft];
					meshElement.Nodes[1] = nodes[lowerRight];
					meshElement.Nodes[2] = nodes[upperRight];
					meshElement.Nodes[3] = nodes[upperLeft];
					PureAddElement(meshElement);
					meshElement.Id = 0;
				}
			}
			for (int i = 0; i <= ny; i++)
			{
				for (int j = 0; j <= nx; j++)
				{
					bool onFirstOrLastRow = i % ny == 0;
					bool onFirstOrLastColumn = j % nx == 0;
					if (!onFirstOrLastColumn && !onFirstOrLastRow)
					{
						// Interior nodes take the mean of their four cells; cells 1, 2, 3 and 4
						// give 2.5.
						float lowerLeftCell = Arr[(i - 1) * nx + j - 1];
						float lowerRightCell = Arr[(i - 1) * nx + j];
						float upperLeftCell = Arr[i * nx + j - 1];
						float upperRightCell = Arr[i * nx + j];
						nodes[i * (nx + 1) + j].Z = (lowerLeftCell + lowerRightCell + upperLeftCell + upperRightCell) / 4f;
					}
					else if (onFirstOrLastColumn && !onFirstOrLastRow)
					{
						// Nodes on the side columns average the cell below and above; j = nx is
						// clamped to the last column.
						float lowerCell = Arr[Math.Min(j, nx - 1) + (i - 1) * nx];
						float upperCell = Arr[Math.Min(j, nx - 1) + i * nx];
						nodes[i * (nx + 1) + j].Z = (lowerCell + upperCell) / 2f;
					}
					else if (!onFirstOrLastColumn && onFirstOrLastRow)
					{
						float leftCell = Arr[j - 1 + Math.Min(i, ny - 1) * nx];
						float rightCell = Arr[j + Math.Min(i, ny - 1) * nx];
						nodes[i * (nx + 1) + j].Z = (leftCell + rightCell) / 2f;
					}
				}
			}
			// Corners match no branch above and are set last from the finished edge and interior
			// values. The four corners of a corner cell then average to that cell's value. With a
			// cell value of 10 and neighbours 9, 11 and 12, the corner gets 40 - 32 = 8.
			nodes[0].Z = Arr[0] * 4f - nodes[1].Z - nodes[nx + 1].Z - nodes[nx + 2].Z;
			nodes[nx].Z = Arr[nx - 1] * 4f - nodes[nx - 1].Z - nodes[2 * nx].Z - nodes[2 * nx + 1].Z;
			nodes[ny * (nx + 1)].Z = Arr[(ny - 1) * nx] * 4f - nodes[ny * (nx + 1) + 1].Z - nodes[(ny - 1) * (nx + 1)].Z - nodes[(ny - 1) * (nx + 1) + 1].Z;
			nodes[(ny + 1) * (nx + 1) - 1].Z = Arr[ny * nx - 1] * 4f - nodes[(ny + 1) * (nx + 1) - 2].Z - nodes[ny * (nx + 1) - 2].Z - nodes[ny * (nx + 1) - 1].Z;
			// Refreshes bounds, node numbering and faces for the new grid.
			UpdateInternals();
		}

		private void PureAddElement(MeshElement element)
		{
			foreach (IMeshNode node in element.Nodes)
			{
				// Registers the element with each node, which AddNewElement does not do.
				node.ConnectedElements.Add(element);
			}
			Elements.Add(element, element);
		}

		public void ToString(IntPtr hFile)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// A mesh with no nodes still writes the section, with zero counts and the limits.
			if (Nodes.Count == 0)
			{
				pfsAddSection(hFile, "MESH");
				pfsAddKeyword(hFile, "Data", 0);
				pfsAddKeyword(hFile, "Nodes", 0);
				pfsAddKeyword(hFile, "Max_Node_Count", MaxNNodesInFile);
				pfsAddKeyword(hFile, "Elements", 0);
				pfsAddKeyword(hFile, "Max_Element_Count", MaxNElementsInFile);
				pfsAddKeyword(hFile, "Segments", 0);
				pfsAddKeyword(hFile, "Max_Segment_Count", MaxNSegmentsInFile);
				pfsEndSection(hFile);
				return;
			}
			pfsAddSection(hFile, "MESH");
			// Numbers the nodes from 0 and refreshes faces and bounds before anything is written.
			UpdateInternals();
			pfsAddKeyword(hFile, "Node_Count", Nodes.Count);
			pfsAddKeyword(hFile, "Max_Node_Count", MaxNNodesInFile);
			pfsAddKeyword(hFile, "Element_Count", Elements.Count);
			pfsAddKeyword(hFile, "Max_Element_Count", MaxNElementsInFile);
			pfsAddKeyword(hFile, "Segment_Count", ArcEdgeSegments.Count);
			pfsAddKeyword(hFile, "Max_Segment_Count", MaxNSegmentsInFile);
			pfsAddKeyword(hFile, "Tri_Point_Count", NoTriNodes);
			pfsAddKeyword(hFile, "Tri_Element_Count", NoTriElements);
			int index = 0;
			int chunkNumber = 0;
			int inChunk = 0;
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			foreach (IMeshNode node in Nodes.Values)
			{
				node.Index = index;
				stringBuilder.AppendFormat(invariantCulture, "{0} {1} {2} {3} {4} ", index, node.X, node.Y, node.Z, node.Attribute);
				inChunk++;
				// Flushes a full chunk or the last node. For example, 1,200,000 nodes give Nodes_1
				// and Nodes_2 with 500,000 each and Nodes_3 with 200,000.
				if (inChunk == MaxNNodesInFile || index == Nodes.Count - 1)
				{
					chunkNumber++;
					pfsAddKeyword(hFile, string.Format("Nodes_{0}", chunkNumber), stringBuilder.ToString());
					stringBuilder.Clear();
					inChunk = 0;
				}
				index++;
			}
			bool hasPolygonIndex = PolygonIndex != null;
			index = 0;
			chunkNumber = 0;
			inChunk = 0;
			foreach (IMeshElement element in Elements.Values)
			{
				int nodeCount = element.Nodes.Length;
				// Each record holds the node count, the position, the node numbers from the pass
				// above, the element's own Index and its polygon index.
				stringBuilder.Append(nodeCount + " " + index + " ");
				for (int i = 0; i < nodeCount; i++)
				{
					stringBuilder.Append(element.Nodes[i].Index + " ");
				}
				stringBuilder.Append(element.Index + " " + (hasPolygonIndex ? PolygonIndex[index] : (-1)) + " ");
				inChunk++;
				if (inChunk == MaxNElementsInFile || index == Elements.Count - 1)
				{
					chunkNumber++;
					pfsAddKeyword(hFile, string.Format("Elements_{0}", chunkNumber), stringBuilder.ToString());
					stringBuilder.Clear();
					inChunk = 0;
				}
				index++;
			}
			index = 0;
			chunkNumber = 0;
			inChunk = 0;
			foreach (IMeshSegment arcEdgeSegment in ArcEdgeSegments)
			{
				stringBuilder.Append(arcEdgeSegment.Start.Index + " ");
				stringBuilder.Append(arcEdgeSegment.End.Index + " ");
				stringBuilder.Append(arcEdgeSegment.Index);
				// Only the last segment has no trailing space; node and element records keep
				// theirs.
				if (index + 1 != ArcEdgeSegments.Count)
				{
					stringBuilder.Append(" ");
				}
				inChunk++;
				if (inChunk == MaxNSegmentsInFile || index == ArcEdgeSegments.Count - 1)
				{
					chunkNumber++;
					pfsAddKeyword(hFile, string.Format("Segments_{0}", chunkNumber), stringBuilder.ToString());
					stringBuilder.Clear();
					inChunk = 0;
				}
				index++;
			}
			pfsEndSection(hFile);
		}
	}
}
