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
	/// <summary>
	/// Holds mesh nodes, elements and arc segments, and derives bounds, area range, element faces
	/// and boundary loops from them on demand.
	/// </summary>
	public class MeshTopoData : IMeshTopoData
	{
		internal struct CoordXYZ
		{
			internal double X;

			internal double Y;

			internal double Z;
		}

		private const int MaxNNodesInFile = 500000;

		private const int MaxNElementsInFile = 500000;

		private const int MaxNSegmentsInFile = 500000;

		private double _dXmax;

		private double _dXmin;

		private double _dYmax;

		private double _dYmin;

		private double _dZmax;

		private double _dZmin;

		private double _fMinArea;

		private double _fMaxArea;

		public int NoTriElements
		{
			get;
			set;
		}

		public int NoTriNodes
		{
			get;
			set;
		}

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

		public HashSet<IMeshSegment> ArcEdgeSegments
		{
			get;
			set;
		}

		public HashSet<IMeshSegment> MeshElemFaces
		{
			get;
			private set;
		}

		public List<List<IMeshNode>> MeshDomainPeripheryNodes
		{
			get;
			private set;
		}

		public IList<int> PolygonIndex
		{
			get;
			set;
		}

		/// <summary>
		/// True only when both nodes and elements are empty; arc segments alone do not count.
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

		/// <summary>
		/// Replaces the arc segment set and flags both end nodes as on an arc, which Smooth uses to
		/// keep them fixed. Flags set by an earlier call are not cleared.
		/// </summary>
		public void SetEdgeSegments(List<IMeshSegment> edgeSegments)
		{
			ArcEdgeSegments.Clear();
			foreach (IMeshSegment edgeSegment in edgeSegments)
			{
				ArcEdgeSegments.Add(edgeSegment);
				edgeSegment.Start.IsOnArc = true;
				edgeSegment.End.IsOnArc = true;
			}
		}

		/// <summary>
		/// Lookup builds a probe node with the given coordinates, so it relies on node equality
		/// using X and Y; returns null when no node matches.
		/// </summary>
		public IMeshNode GetMeshNodeByPos(double x, double y)
		{
			IMeshNode key = new MeshNode(x, y, 0.0, 0);
			if (Nodes.ContainsKey(key))
			{
				return Nodes[key];
			}
			return null;
		}

		/// <summary>
		/// Throws if an equal node is already present, since Dictionary.Add rejects duplicate keys.
		/// </summary>
		public IMeshNode AddNewNode(double x, double y, double z = 0.0, int a = 0)
		{
			MeshNode meshNode = new MeshNode(x, y, z, a);
			Nodes.Add(meshNode, meshNode);
			return meshNode;
		}

		public IMeshElement AddNewElement(int nodeCount)
		{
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
			List<IMeshNode> list = Nodes.Values.ToList();
			Dictionary<IMeshElement, IMeshElement>.ValueCollection values = Elements.Values;
			CoordXYZ[] array = new CoordXYZ[list.Count];
			int[] array2 = new int[list.Count];
			// Index is reassigned here so it can address the accumulator arrays; any earlier
			// numbering is lost.
			for (int i = 0; i < list.Count; i++)
			{
				list[i].Index = i;
			}
			for (int j = 0; j < iteration; j++)
			{
				foreach (IMeshElement item in values)
				{
					if (item.Nodes.Length > 3)
					{
						continue;
					}
					foreach (IMeshNode meshNode in item.Nodes)
					{
						foreach (IMeshNode meshNode2 in item.Nodes)
						{
							array[meshNode2.Index].X += meshNode.X;
							array[meshNode2.Index].Y += meshNode.Y;
							array2[meshNode2.Index]++;
						}
					}
				}
				// A node in no triangle has a count of zero and keeps its place, as a node on an arc
				// does.
				for (int k = 0; k < list.Count; k++)
				{
					if (!list[k].IsOnArc && array2[k] > 0)
					{
						list[k].X = array[k].X / (double)array2[k];
						list[k].Y = array[k].Y / (double)array2[k];
					}
					// Sums are reset each pass so every iteration averages only the positions from
					// the previous pass.
					array[k].X = 0.0;
					array[k].Y = 0.0;
					array2[k] = 0;
				}
			}
			// Nodes are reinserted because moving X and Y changes their hash, which would leave
			// the dictionary unable to find them.
			Nodes.Clear();
			foreach (IMeshNode item2 in list)
			{
				Nodes.Add(item2, item2);
			}
		}

		/// <summary>
		/// Writes a text mesh file: a header with node count and projection, one line per node,
		/// then one line per element. Does nothing if there are no nodes or no elements.
		/// </summary>
		public void ExportToMesh(string filePath, string utmZone, int nBase = 1)
		{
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
			streamWriter.WriteLine("{0} {1} {2} {3}", 100079, 1000, Nodes.Count, utmZone);
			int num = 0;
			IMeshNode value;
			foreach (KeyValuePair<IMeshNode, IMeshNode> node in Nodes)
			{
				value = node.Value;
				// Node numbers start at nBase, so with the default of 1 the first node is written
				// as 1; element lines reuse these numbers.
				value.Index = num++ + nBase;
				streamWriter.WriteLine("{0} {1} {2} {3} {4}", value.Index, value.X.ToString(CultureInfo.InvariantCulture), value.Y.ToString(CultureInfo.InvariantCulture), value.Z.ToString(CultureInfo.InvariantCulture), value.Attribute);
			}
			// The element header declares the most nodes an element has, with type 25 where there
			// are quads; a triangle then gets 0 as its fourth node.
			int maxNodes = Elements.Keys.Max(e => e.Nodes.Length);
			streamWriter.WriteLine("{0} {1} {2}", Elements.Count, maxNodes, maxNodes > 3 ? 25 : 21);
			num = 0;
			IMeshElement value2;
			MeshNode obj;
			int index;
			int index2;
			int index3;
			foreach (KeyValuePair<IMeshElement, IMeshElement> element in Elements)
			{
				value2 = element.Value;
				obj = (MeshNode)value2.Nodes[0];
				index = obj.Index;
				obj = (MeshNode)value2.Nodes[1];
				index2 = obj.Index;
				obj = (MeshNode)value2.Nodes[2];
				index3 = obj.Index;
				streamWriter.WriteLine("{0} {1} {2} {3}{4}", num++ + nBase, index, index2, index3, maxNodes > 3 ? " " + (value2.Nodes.Length > 3 ? value2.Nodes[3].Index : 0) : "");
			}
			streamWriter.Close();
			fileStream.Close();
		}

		/// <summary>
		/// Recomputes bounds, area range, node indices and element faces. With calculatePeriphery
		/// it also keeps the faces used by exactly one element, which form the outer and hole
		/// boundaries.
		/// </summary>
		public void UpdateInternals(bool calculatePeriphery = false)
		{
			_dXmax = (_dYmax = (_dZmax = double.MinValue));
			_dXmin = (_dYmin = (_dZmin = double.MaxValue));
			int num2 = 0;
			IMeshNode value;
			double x;
			double y;
			double z;
			foreach (KeyValuePair<IMeshNode, IMeshNode> node in Nodes)
			{
				value = node.Value;
				x = value.X;
				y = value.Y;
				z = value.Z;
				((MeshNode)value).Index = num2++;
				_dXmax = Math.Max(_dXmax, x);
				_dYmax = Math.Max(_dYmax, y);
				_dZmax = Math.Max(_dZmax, z);
				_dXmin = Math.Min(_dXmin, x);
				_dYmin = Math.Min(_dYmin, y);
				_dZmin = Math.Min(_dZmin, z);
			}
			_fMinArea = double.MaxValue;
			_fMaxArea = double.MinValue;
			MeshElemFaces.Clear();
			HashSet<IMeshSegment> hashSet = new HashSet<IMeshSegment>();
			IMeshElement value2;
			double area;
			MeshSegment item;
			foreach (KeyValuePair<IMeshElement, IMeshElement> element in Elements)
			{
				value2 = element.Value;
				area = ((MeshElement)value2).GetArea();
				_fMinArea = Math.Min(_fMinArea, area);
				_fMaxArea = Math.Max(_fMaxArea, area);
				for (num2 = 0; num2 < value2.Nodes.Length; num2++)
				{
					item = new MeshSegment(value2.Nodes[num2], value2.Nodes[(num2 + 1) % value2.Nodes.Length]);
					MeshElemFaces.Add(item);
					if (calculatePeriphery)
					{
						// A face shared by two elements is added then removed; this matches only
						// if segment equality ignores direction, since neighbours traverse a
						// shared edge in opposite order.
						if (hashSet.Contains(item))
						{
							hashSet.Remove(item);
						}
						else
						{
							hashSet.Add(item);
						}
					}
				}
			}
			if (calculatePeriphery)
			{
				CalculateBndNodes(hashSet);
			}
		}

		/// <summary>
		/// Chains boundary segments into closed node loops, one list per loop. Nodes with attribute
		/// 0 on the boundary are given attribute 1.
		/// </summary>
		private void CalculateBndNodes(HashSet<IMeshSegment> meshBoundarySegments)
		{
			MeshDomainPeripheryNodes.Clear();
			if (meshBoundarySegments.Count != 0)
			{
				Dictionary<IMeshNode, List<IMeshSegment>> dictionary = new Dictionary<IMeshNode, List<IMeshSegment>>();
				List<IMeshSegment> list;
				List<IMeshSegment> list2;
				foreach (IMeshSegment meshBoundarySegment in meshBoundarySegments)
				{
					if (dictionary.ContainsKey(meshBoundarySegment.Start))
					{
						dictionary[meshBoundarySegment.Start].Add(meshBoundarySegment);
					}
					else
					{
						list = new List<IMeshSegment>(2)
						{
							meshBoundarySegment
						};
						dictionary.Add(meshBoundarySegment.Start, list);
						if (meshBoundarySegment.Start.Attribute == 0)
						{
							meshBoundarySegment.Start.Attribute = 1;
						}
					}
					if (dictionary.ContainsKey(meshBoundarySegment.End))
					{
						dictionary[meshBoundarySegment.End].Add(meshBoundarySegment);
						continue;
					}
					list2 = new List<IMeshSegment>(2)
					{
						meshBoundarySegment
					};
					dictionary.Add(meshBoundarySegment.End, list2);
					if (meshBoundarySegment.End.Attribute == 0)
					{
						meshBoundarySegment.End.Attribute = 1;
					}
				}
				// Each walk assumes every boundary node has exactly two segments; a node touching
				// more or fewer, such as where loops meet at one vertex, throws on index or key
				// lookup.
				while (dictionary.Count > 0)
				{
					List<IMeshNode> list3 = new List<IMeshNode>();
					KeyValuePair<IMeshNode, List<IMeshSegment>> keyValuePair = dictionary.First();
					IMeshNode meshNode = keyValuePair.Key;
					IMeshSegment meshSegment = dictionary.First().Value[0];
					list3.Add(meshNode);
					dictionary.Remove(meshNode);
					meshNode = ((!object.ReferenceEquals(meshSegment.Start, meshNode)) ? meshSegment.Start : meshSegment.End);
					// Walks until it returns to the start node, removing visited nodes so each
					// loop is produced once.
					while (!object.ReferenceEquals(meshNode, list3[0]))
					{
						IMeshSegment meshSegment2 = dictionary[meshNode][0];
						IMeshSegment meshSegment3 = dictionary[meshNode][1];
						list3.Add(meshNode);
						dictionary.Remove(meshNode);
						meshSegment = (object.ReferenceEquals(meshSegment2, meshSegment) ? meshSegment3 : meshSegment2);
						meshNode = ((!object.ReferenceEquals(meshSegment.Start, meshNode)) ? meshSegment.Start : meshSegment.End);
					}
					MeshDomainPeripheryNodes.Add(list3);
				}
			}
		}

		/// <summary>
		/// Builds one quad per raster cell with nodes at cell corners, so there are (nx+1)*(ny+1)
		/// nodes; for nx=2, ny=1 that is 6 nodes and 2 elements. Rotation is in degrees, clockwise
		/// about the lower-left point. Arr is row-major with nx values per row and fDelVal is not
		/// used.
		/// </summary>
		public void CreateQuadrangleMeshFromDfs2(double lowerLeftPointX, double lowerLeftPointY, int nx, int ny, double dx, double dy, double rotation, float fDelVal, float[] Arr)
		{
			List<IMeshNode> list = new List<IMeshNode>();
			rotation = rotation * System.Math.PI / 180.0;
			for (int i = 0; i <= ny; i++)
			{
				for (int j = 0; j <= nx; j++)
				{
					double x = (double)j * dx;
					double num = (double)i * dy;
					double x2 = num * System.Math.Sin(rotation) + x * System.Math.Cos(rotation) + lowerLeftPointX;
					double y = num * System.Math.Cos(rotation) - x * System.Math.Sin(rotation) + lowerLeftPointY;
					double x3 = x2;
					double y2 = y;
					double z = (double)Arr[System.Math.Min(i, ny - 1) * nx + System.Math.Min(j, nx - 1)];
					// Nodes on the outer edge of the grid get attribute 1, interior nodes 0.
					int attribute = (j % nx != 0 && i % ny != 0) ? 0 : 1;
					MeshNode meshNode = new MeshNode(x3, y2, z, attribute);
					Nodes.Add(meshNode, meshNode);
					list.Add(meshNode);
				}
			}
			for (int k = 0; k < ny; k++)
			{
				for (int l = 0; l < nx; l++)
				{
					int index = k * (nx + 1) + l;
					int index2 = k * (nx + 1) + l + 1;
					int index3 = (k + 1) * (nx + 1) + l;
					int index4 = (k + 1) * (nx + 1) + l + 1;
					MeshElement meshElement = new MeshElement(4);
					meshElement.Nodes[0] = list[index];
					meshElement.Nodes[1] = list[index2];
					meshElement.Nodes[2] = list[index4];
					// Corners go counter-clockwise in unrotated space: lower-left, lower-right,
					// upper-right, upper-left.
					meshElement.Nodes[3] = list[index3];
					PureAddElemt(meshElement);
					meshElement.Id = 0;
				}
			}
			// Interior nodes get the mean of the four cells around them and edge nodes the mean of
			// their two cells; corners are handled below.
			for (int m = 0; m <= ny; m++)
			{
				for (int n = 0; n <= nx; n++)
				{
					bool flag = m % ny == 0;
					bool flag2 = n % nx == 0;
					if (!flag2 && !flag)
					{
						float num2 = Arr[(m - 1) * nx + n - 1];
						float num3 = Arr[(m - 1) * nx + n];
						float num4 = Arr[m * nx + n - 1];
						float num5 = Arr[m * nx + n];
						list[m * (nx + 1) + n].Z = (double)((num2 + num3 + num4 + num5) / 4f);
					}
					else if (flag2 && !flag)
					{
						float num6 = Arr[System.Math.Min(n, nx - 1) + (m - 1) * nx];
						float num7 = Arr[System.Math.Min(n, nx - 1) + m * nx];
						list[m * (nx + 1) + n].Z = (double)((num6 + num7) / 2f);
					}
					else if (!flag2 && flag)
					{
						float num8 = Arr[n - 1 + System.Math.Min(m, ny - 1) * nx];
						float num9 = Arr[n + System.Math.Min(m, ny - 1) * nx];
						list[m * (nx + 1) + n].Z = (double)((num8 + num9) / 2f);
					}
				}
			}
			// Corner Z is chosen so the mean of the cell's four corner values equals the cell
			// value. For a cell of 10 with other corners 9, 11 and 12, the corner is 40-32=8.
			// Needs nx and ny of at least 2, or the corner equations overlap.
			list[0].Z = Arr[0] * 4f - list[1].Z - list[nx + 1].Z - list[nx + 2].Z;
			list[nx].Z = Arr[nx - 1] * 4f - list[nx - 1].Z - list[2 * nx].Z - list[2 * nx + 1].Z;
			list[ny * (nx + 1)].Z = Arr[(ny - 1) * nx] * 4f - list[ny * (nx + 1) + 1].Z - list[(ny - 1) * (nx + 1)].Z - list[(ny - 1) * (nx + 1) + 1].Z;
			list[(ny + 1) * (nx + 1) - 1].Z = Arr[ny * nx - 1] * 4f - list[(ny + 1) * (nx + 1) - 2].Z - list[ny * (nx + 1) - 2].Z - list[ny * (nx + 1) - 1].Z;
			UpdateInternals();
		}

		/// <summary>
		/// Registers the element with each of its nodes before adding it, so ConnectedElements
		/// stays consistent with Elements.
		/// </summary>
		private void PureAddElemt(MeshElement pEle)
		{
			IMeshNode[] nodes = pEle.Nodes;
			foreach (MeshNode meshNode in nodes)
			{
				meshNode.ConnectedElements.Add(pEle);
			}
			Elements.Add(pEle, pEle);
		}

		/// <summary>
		/// Writes the mesh into a PFS MESH section. Nodes, elements and segments are written in
		/// chunks of up to 500000 entries as keywords Nodes_1, Nodes_2 and so on.
		/// </summary>
		public void ToString(IntPtr hFile)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (Nodes.Count == 0)
			{
				pfsAddSection(hFile, "MESH");
				pfsAddKeyword(hFile, "Data", 0);
				pfsAddKeyword(hFile, "Nodes", 0);
				pfsAddKeyword(hFile, "Max_Node_Count", 500000);
				pfsAddKeyword(hFile, "Elements", 0);
				pfsAddKeyword(hFile, "Max_Element_Count", 500000);
				pfsAddKeyword(hFile, "Segments", 0);
				pfsAddKeyword(hFile, "Max_Segment_Count", 500000);
				pfsEndSection(hFile);
				return;
			}
			pfsAddSection(hFile, "MESH");
			// Renumbers nodes from zero so the element and segment lines can refer to them by
			// Index.
			UpdateInternals();
			pfsAddKeyword(hFile, "Node_Count", Nodes.Count);
			pfsAddKeyword(hFile, "Max_Node_Count", 500000);
			pfsAddKeyword(hFile, "Element_Count", Elements.Count);
			pfsAddKeyword(hFile, "Max_Element_Count", 500000);
			pfsAddKeyword(hFile, "Segment_Count", ArcEdgeSegments.Count);
			pfsAddKeyword(hFile, "Max_Segment_Count", 500000);
			pfsAddKeyword(hFile, "Tri_Point_Count", NoTriNodes);
			pfsAddKeyword(hFile, "Tri_Element_Count", NoTriElements);
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string keyword;
			IMeshNode value;
			foreach (KeyValuePair<IMeshNode, IMeshNode> node in Nodes)
			{
				value = node.Value;
				value.Index = num;
				stringBuilder.AppendFormat(invariantCulture, "{0} {1} {2} {3} {4} ", num, value.X, value.Y, value.Z, value.Attribute);
				num3++;
				if (num3 == 500000 || num == Nodes.Count - 1)
				{
					num2++;
					keyword = string.Format("Nodes_{0}", num2);
					pfsAddKeyword(hFile, keyword, stringBuilder.ToString());
					stringBuilder.Clear();
					num3 = 0;
				}
				num++;
			}
			bool flag = PolygonIndex != null;
			num = 0;
			num2 = 0;
			num3 = 0;
			IMeshElement value2;
			IMeshNode[] array;
			foreach (KeyValuePair<IMeshElement, IMeshElement> element in Elements)
			{
				value2 = element.Value;
				array = value2.Nodes;
				int num4 = value2.Nodes.Length;
				stringBuilder.Append(num4 + " " + num + " ");
				for (int i = 0; i < num4; i++)
				{
					stringBuilder.Append(((MeshNode)array[i]).Index + " ");
				}
				// Each element ends with its own Index and a polygon index, or -1 when
				// PolygonIndex is null; PolygonIndex must have an entry for every element in
				// enumeration order.
				stringBuilder.Append(value2.Index + " " + (flag ? PolygonIndex[num] : (-1)) + " ");
				num3++;
				if (num3 == 500000 || num == Elements.Count - 1)
				{
					num2++;
					keyword = string.Format("Elements_{0}", num2);
					pfsAddKeyword(hFile, keyword, stringBuilder.ToString());
					stringBuilder.Clear();
					num3 = 0;
				}
				num++;
			}
			num = 0;
			num2 = 0;
			num3 = 0;
			foreach (IMeshSegment arcEdgeSegment in ArcEdgeSegments)
			{
				stringBuilder.Append(((MeshNode)arcEdgeSegment.Start).Index + " ");
				stringBuilder.Append(((MeshNode)arcEdgeSegment.End).Index + " ");
				stringBuilder.Append(arcEdgeSegment.Index);
				if (num + 1 != ArcEdgeSegments.Count)
				{
					stringBuilder.Append(" ");
				}
				num3++;
				if (num3 == 500000 || num == ArcEdgeSegments.Count - 1)
				{
					num2++;
					keyword = string.Format("Segments_{0}", num2);
					pfsAddKeyword(hFile, keyword, stringBuilder.ToString());
					stringBuilder.Clear();
					num3 = 0;
				}
				num++;
			}
			pfsEndSection(hFile);
		}
	}
}
