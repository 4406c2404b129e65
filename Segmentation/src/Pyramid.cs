/*
 * Stores an image as a multi-level hierarchy of nodes and adjacency edges in parallel flat arrays,
 * and lets the user edit a segmentation made of groups of those nodes. A Pyramid is either built
 * from a photo or restored from a PyramidSerializable. To build it from a photo, the photo is
 * resized, converted to a 128-offset CIELAB encoding and handed to Builder. Merge, Split,
 * Despeckle and SetColor each build a Record, apply it with Do, drop any redo tail and append it,
 * so Undo and Redo can walk the list. Except SetColor, each then recomputes Borders for the new
 * groups and their neighbours. Edits find the group under a pixel through pixelGroup at index x +
 * y * width, which is also the node index ReadBitmap gives that pixel.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Imaging;
using Sketcher;

namespace Segmentation
{
	public class Pyramid
	{
		/// <summary>
		/// Undo history of Record objects; entry 0 is the initial state and is never undone.
		/// </summary>
		public ArrayList records;
		public ArrayList groups;
		public Borders borders;
		/// <summary>
		/// Index in records of the last applied record; -1 until an initial record exists.
		/// </summary>
		public int currentRecord;

		/// <summary>
		/// Capacity of every per-node array, not the number of nodes in use.
		/// </summary>
		public int pixelLength;
		/// <summary>
		/// Level L holds nodes pixelLevelOffset[L] up to pixelLevelOffset[L+1] - 1; level 0 starts
		/// with the image pixels in row-major order.
		/// </summary>
		public int[] pixelLevelOffset;
		/// <summary>
		/// Three entries per node at 3*i, each component shifted by +128 and clamped to 0..255.
		/// </summary>
		public ushort[] pixelValue; //CIELAB components for each pixel
		public ushort[] pixelValueSD; //contrast for each pixel
		public int[] pixelArea; //area of each pixel
		public int[] pixelParent; //index of the parent of each pixel
		public int[] pixelChild; //index of the first child of each pixel
		public int[] pixelSib; //index of the first sibling of each pixel
		/// <summary>
		/// -1 means the node belongs to no group.
		/// </summary>
		public int[] pixelGroup; //index of the group where each pixel currently belongs
				 
		public int[] edgeMap; //maps the first edge of each pixel
		public int[] edgeChild;
		public int[] edgeSib;

		public int[] edgeReverse; //indexes for the reverse complement edge
		public int[] edgeReverseMap; //maps node2 -> edge[2*edgeReverse]
		public int[] edgePair; //the nodes connected by each edge [node1, node2, node1, node2, ...]
		public ushort[] edgeValue; //average contrast difference for two pixels
		public int[] edgeArea; //count sum: average contrast * area = sum (node1 + node2)
		public int[] edgeParent; //index of the parent edge
		public int edgeLength; //max number of edges- if exceeded we need to increase the edge table size
		
		public int height; //rows
		public int width; //cols
		public double sharpness;
		public Sketch sketch; //the sketch associated with the Pyramid
		public int levelCount; //the number of levels in the pyramid
		public int level; //the current selected level in the pyramid
	
		public int[] edgeLevelOffset; //index of the first edge in each level
		/// <summary>
		/// Only edges joining two different nodes are counted.
		/// </summary>
		public int[] edgeLevelLength; //the sum of the areas of all edges in each level

		/// <summary>
		/// Copies the saved arrays and rebuilds each group with its saved colour values. It then
		/// computes all borders and stores one initial record (type 4), which lists every restored
		/// group as new. edgeValue, edgeArea and edgeParent are not restored and stay null.
		/// </summary>
		public Pyramid(PyramidSerializable pyr)
		{
			currentRecord = -1;

			width = pyr.width;
			height = pyr.height;
			levelCount = pyr.levelCount;
			level = pyr.level;
			pixelLength = pyr.pixelLength;
			pixelLevelOffset = new int[pyr.pixelLevelOffset.Length];
			pixelValue = new ushort[3 * pixelLength];
			pixelValueSD = new ushort[pixelLength];
			pixelArea = new int[pixelLength];
			pixelParent = new int[pixelLength];
			pixelChild = new int[pixelLength];
			pixelSib = new int[pixelLength];
			pixelGroup = new int[pixelLength];
			pyr.pixelLevelOffset.CopyTo(pixelLevelOffset, 0);
			pyr.pixelValue.CopyTo(pixelValue, 0);
			pyr.pixelArea.CopyTo(pixelArea, 0);
			pyr.pixelParent.CopyTo(pixelParent, 0);
			pyr.pixelChild.CopyTo(pixelChild, 0);
			pyr.pixelSib.CopyTo(pixelSib, 0);
			ArrayList groupIds;
			Record record;

			for (int i = 0; i < pixelGroup.Length; ++i)
			{
				pixelGroup[i] = -1;
			}

			edgeMap = new int[pixelLength];
			edgeReverseMap = new int[pixelLength];
			edgeLevelOffset = new int[pyr.edgeLevelOffset.Length];
			edgeLength = pyr.edgeLength;
			edgePair = new int[2 * edgeLength];
			edgeReverse = new int[edgeLength];
			edgeChild = new int[edgeLength];
			edgeSib = new int[edgeLength];
			pyr.edgeLevelOffset.CopyTo(edgeLevelOffset, 0);
			pyr.edgeMap.CopyTo(edgeMap, 0);
			pyr.edgePair.CopyTo(edgePair, 0);
			pyr.edgeReverse.CopyTo(edgeReverse, 0);
			pyr.edgeReverseMap.CopyTo(edgeReverseMap, 0);
			pyr.edgeChild.CopyTo(edgeChild, 0);
			pyr.edgeSib.CopyTo(edgeSib, 0);
			edgeLevelLength = new int[levelCount];
			pyr.edgeLevelLength.CopyTo(edgeLevelLength, 0);
			edgeValue = null; edgeArea = null; edgeParent = null;

			groups = new ArrayList(); // create initial groups
			groupIds = new ArrayList();

			for (int i = 0; i < pyr.groups.Count; ++i)
			{
				Group group = new Group(this, ((GroupSerializable)pyr.groups[i]).nodes);

				group.groupValue0 = ((GroupSerializable)pyr.groups[i]).groupValue0;
				group.groupValue1 = ((GroupSerializable)pyr.groups[i]).groupValue1;
				group.groupValue2 = ((GroupSerializable)pyr.groups[i]).groupValue2;

				groups.Add(group); groupIds.Add(group.id);
			}

			borders = new Borders(this);
			borders.Compute();

			records = new ArrayList(); // create initial record
			record = new Record(this, 4, level, new ArrayList(), groupIds);
			record.Do(false);
			records.Add(record);
			// The initial record sits at index 0, and Undo stops there, so this state cannot be
			// undone.
			currentRecord = 0;

			sketch = new Sketch(pyr.sketchSerializable); // create initial sketch
		}

		public Pyramid(Bitmap photo, Sketch sketch, int width, int height)
		{
			// After this constructor currentRecord stays -1 and records and groups stay empty, so
			// SetLevel has to run before Merge, Split, Despeckle, SetColor or Undo index records.
			currentRecord = -1;
			this.width = width;
			this.height = height;
			this.sketch = sketch;
			Bitmap bitmap;

			// Create and prepare a bitmap for ReadImage
			if (photo.Width == width && photo.Height == height)
			{
				// Sizes already match, so the photo is copied pixel for pixel, whatever its DPI.
				bitmap = new Bitmap(width, height);
				
				Graphics graphics = Graphics.FromImage(bitmap);
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.DrawImage(photo, 0, 0, width, height);
				graphics.Dispose();
			}
			else
			{
				bitmap = new Bitmap(width, height);

				Graphics graphics = Graphics.FromImage(bitmap);
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				// Scales the whole photo into the width × height bitmap with bicubic
				// interpolation.
				graphics.DrawImage(photo, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, photo.Width, photo.Height, GraphicsUnit.Pixel);
				graphics.Dispose();
			}
			width = bitmap.Width;
			height = bitmap.Height;
			level = 0;
			levelCount = 0;

			// Fixed capacities: a 100 × 50 image gives 50,000 node slots, 100,000 edge slots and
			// 150,000 colour entries.
			pixelLength = 10 * width * height; edgeLength = 20 * width * height;
			pixelValue = new ushort[3 * pixelLength];
			pixelValueSD = new ushort[pixelLength];
			pixelArea = new int[pixelLength];
			pixelParent = new int[pixelLength];
			pixelChild = new int[pixelLength];
			pixelSib = new int[pixelLength];
			pixelGroup = new int[pixelLength];
			edgeMap = new int[pixelLength]; edgeReverseMap = new int[pixelLength];
			edgePair = new int[2 * edgeLength];
			edgeValue = new ushort[edgeLength];
			edgeArea = new int[edgeLength];
			edgeParent = new int[edgeLength];
			edgeChild = new int[edgeLength];
			edgeSib = new int[edgeLength];
			edgeReverse = new int[edgeLength];
			pixelLevelOffset = new int[200];
			// The loop below reads edgeLevelOffset[levelCount], so at most 199 levels fit in these
			// 200 entries.
			edgeLevelOffset = new int[200];

			// Read the pixel data (converting to CIELAB)
			try { ReadBitmap(bitmap); }
			catch (Exception exc) { throw exc; }
		
			// Build the pyramid of edge/pixel elements
			Builder builder = new Builder(this);
			levelCount = builder.Build();

			// Create the list of groups
			groups = new ArrayList();

			// Create records to store undo / redo operations
			records = new ArrayList();

			// Create a borders object to store information about group borders
			borders = new Borders(this);

			// Builder is not needed anymore, free up resources
			builder.Dispose();

			// Sums edgeArea over the edges of each level, using edgeLevelOffset[i] to
			// edgeLevelOffset[i+1] as that level's range.
			edgeLevelLength = new int[levelCount];
			for (int i = 0; i < levelCount; ++i)
			{
				int start = edgeLevelOffset[i];
				int end = edgeLevelOffset[i+1];

				edgeLevelLength[i] = 0;
				for (int j = start; j < end; ++j)
				{
					if (edgePair[2*j] != edgePair[2*j+1])
						edgeLevelLength[i] += edgeArea[j];
				}
			}
		}

		/// <summary>
		/// Partitions nodes into connected subgroups with a stack-driven depth-first walk that uses
		/// Connection as adjacency. Each subgroup is appended to groups, and its index is appended
		/// to newGroups. Every assigned node tests all other nodes, so the cost grows with the
		/// square of nodes.Count. Example: for a, b, c where only a and b connect, a opens subgroup
		/// 0 and pushes b, b joins subgroup 0, then c opens subgroup 1.
		/// </summary>
		private void AssignToGroups(ArrayList nodes, ArrayList newGroups)
		{
			Stack remaining = new Stack();
			ArrayList[] subgroups = new ArrayList[nodes.Count];
			bool[] assigned = new bool[nodes.Count];
			for (int i = 0; i < assigned.GetLength(0); ++i) assigned[i] = false;
			int subgroupCount = 0;
			bool done = false;

			int current = 0;
			while (current < nodes.Count && !done)
			{
				for (int i = 0; i < subgroupCount; ++i)
				{
					for (int j = 0; j < subgroups[i].Count; ++j)
					{
						int group = (int)subgroups[i][j];
						// The assigned check keeps a node from joining a second subgroup once the
						// first match is found.
						if (Connection((int)nodes[current], group) && !assigned[current])
						{
							subgroups[i].Add((int)nodes[current]);
							for (int k = 0; k < nodes.Count; ++k)
								if (k != current && !assigned[k] && Connection((int)nodes[current], (int)nodes[k])) remaining.Push(k);
							assigned[current] = true;
							break;
						}
					}
				}
				// No existing subgroup touches this node, so it starts a new one.
				if (!assigned[current])
				{
					subgroups[subgroupCount] = new ArrayList();
					subgroups[subgroupCount].Add((int)nodes[current]);
					subgroupCount++;
					for (int k = 0; k < nodes.Count; ++k)
						if (k != current && !assigned[k] && Connection((int)nodes[current], (int)nodes[k])) remaining.Push(k);
					assigned[current] = true;
				}

				// Takes the next unassigned node from the stack. Once the stack is empty, any
				// unassigned node is picked to seed another subgroup, and the loop ends when none
				// is left.
				done = true;
				while (remaining.Count > 0)
				{
					int k = (int)remaining.Pop();
					if (!assigned[k])
					{
						current = k;
						done = false;
						break;
					}
				}
				if (done)
					for (int i = 0; i < assigned.GetLength(0); ++i)
						if (!assigned[i])
						{
							current = i;
							done = false;
						}				
			}

			for (int j = 0; j < subgroupCount; ++j)
			{
				Group group = new Group(this, subgroups[j]);
				newGroups.Add(groups.Count);
				groups.Add(group);
			}
		}

		/// <summary>
		/// True when the two nodes share an ancestor once both are lifted to the same level, or
		/// when an edge in that level joins them. The lower node is raised through pixelParent one
		/// level at a time.
		/// </summary>
		private bool Connection(int node1, int node2)
		{
			int level1=Level(node1), level2=Level(node2);

			while (level1<level2)
			{
				node1=pixelParent[node1];
				level1++;
			}
			while (level2<level1)
			{
				node2=pixelParent[node2];
				level2++;
			}
			
			if (node1==node2)
				return true;
			else
			{
				// The edge scan expects each pair to be stored under its smaller node index, so
				// the nodes are ordered first.
				if (node1>node2)
				{
					int temp=node1; node1=node2; node2=temp;
				}
				int levelEnd = edgeLevelOffset[level1+1];

				// Edges of a node are contiguous from edgeMap[node1]; the scan stops at the first
				// edge of another node or at the end of the level.
				for (int i = 2 * edgeMap[node1]; i < 2 * levelEnd && edgePair[i] == node1; i+=2)
				{
					if (node2 == edgePair[i+1])
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Merges into the clicked group every neighbour that lies across an internal border
		/// assembly whose length is at most maxSize. The result is recorded as a type 3 record, and
		/// the method always returns true.
		/// </summary>
		public bool Despeckle(int x, int y, int maxSize)
		{
			ArrayList oldGroups = new ArrayList(); //groups which will be removed in a merge
			ArrayList newGroups = new ArrayList(); //the merged group
			int group = pixelGroup[x + y * width];
			Group mGroup = (Group)groups[group];
			oldGroups.Add(group);
			ArrayList mGroupNodes = new ArrayList(); mGroupNodes.AddRange(mGroup.nodes);
			Border mBorder = (Border)borders.borders[group];
			
			// check wheter there are any small enough assemblies
			for (int i = 0; i < mBorder.assemblies.Count; ++i)
			{
				Assembly assembly = (Assembly)mBorder.assemblies[i];
				if (!assembly.external && assembly.length <= maxSize)
				{
					for (int j = 0; j < assembly.pieces.Count; ++j)
					{
						Piece piece = (Piece)assembly.pieces[j];
						// Takes the group on the other side of the piece; a left side of -1 is
						// skipped.
						if (piece.leftGroupId == group)
						{
							// remove this assembly ... can be left outside
							Group nGroup = (Group)groups[piece.rightGroupId];
							oldGroups.Add(nGroup.id);
							foreach (int node in nGroup.nodes)
							{
								// Skips nodes already collected so the merged group holds each
								// node once.
								if (!mGroupNodes.Contains(node))
									mGroupNodes.Add(node);
							}
						}
						else if (piece.rightGroupId == group && piece.leftGroupId != -1)
						{
							// remove this assembly ... can be left outside
							Group nGroup = (Group)groups[piece.leftGroupId];
							oldGroups.Add(nGroup.id);
							foreach (int node in nGroup.nodes)
							{
								if (!mGroupNodes.Contains(node))
									mGroupNodes.Add(node);
							}
						}
					}
				}
			}

			Group g = new Group(this, mGroupNodes);
			newGroups.Add(groups.Count);
			groups.Add(g);

			Record before = (Record)records[currentRecord];
			Record current = new Record(this, 3, before.level, oldGroups, newGroups);
			current.Do(false);
			// Drops any redo tail before appending. Example: with five records and currentRecord 2
			// after two undos, records 3 and 4 are removed and the new record becomes index 3.
			currentRecord++;
			if ((records.Count - currentRecord) > 0) records.RemoveRange(currentRecord, records.Count - currentRecord);
			records.Add(current);
			borders.Compute(newGroups);
			ArrayList neighbours = borders.Neighbours(newGroups);
			borders.Compute(neighbours);
			return true;
		}

		/// <summary>
		/// Releases the arrays, groups, records and borders and then forces a collection; the
		/// object is unusable afterwards.
		/// </summary>
		public void Dispose()
		{
			pixelValue = null; pixelValueSD = null; pixelArea = null; pixelParent = null; pixelChild = null;
			pixelSib = null; pixelGroup = null; pixelLevelOffset = null;
			edgeMap = null; edgeReverseMap = null; edgePair = null; edgeValue = null; edgeArea = null; edgeParent = null;
			edgeChild = null; edgeSib = null; edgeReverse = null; edgeLevelOffset = null;

			if (groups != null)
			{
				foreach (Group group in groups) group.Dispose();
				groups.Clear();
				groups = null;
			}
			if (records != null)
			{
				foreach (Record record in records) record.Dispose();
				records.Clear();
				records=null;
			}
			if (borders != null) borders.Dispose();

			GC.Collect();
		}

		/// <summary>
		/// CIELAB f(t): cube root above 0.008856, linear segment below.
		/// </summary>
		private static double Fxyz(double t)
		{
			return ((t > 0.008856) ? Math.Pow(t, (1.0 / 3.0)) : (7.787 * t + 16.0 / 116.0));
		}

		/// <summary>
		/// Returns white for a pixel with no group, otherwise the group's stored Lab values
		/// converted to sRGB.
		/// </summary>
		public Color GetColor(int x, int y)
		{
			int group = pixelGroup[x + y * width];
			Group mGroup;
			if (group == -1) { return Color.White; }
			else { mGroup = (Group)groups[group]; return (Lab2RGB(Color.FromArgb((byte)Math.Round(mGroup.groupValue0), (byte)Math.Round(mGroup.groupValue1), (byte)Math.Round(mGroup.groupValue2)))); }
		}

		/// <summary>
		/// Inverse of RGB2Lab for a Color whose R, G and B hold L*, a* and b*, each shifted by 128.
		/// Example: (228, 128, 128) gives fx = fy = fz = 1, so XYZ is the D65 white and the result
		/// is clamped to (255, 255, 255).
		/// </summary>
		public static Color Lab2RGB(Color color0)
		{
			double epsilon = 6.0 / 29.0;

			// X Y Z according to reference white D65
			double fy = (color0.R + 16 - 128) / 116.0;
			double fx = fy + (color0.G - 128) / 500.0;
			double fz = fy - (color0.B - 128) / 200.0;

			// Inverse of f: cubes above 6/29, uses the linear segment below.
			double xr = fx > epsilon ? Math.Pow(fx, 3.0) : (fx - 4 / 29.0) * 3.0 * Math.Pow(epsilon, 2.0);
			double yr = fy > epsilon ? Math.Pow(fy, 3.0) : (fy - 4 / 29.0) * 3.0 * Math.Pow(epsilon, 2.0);
			double zr = fz > epsilon ? Math.Pow(fz, 3.0) : (fz - 4 / 29.0) * 3.0 * Math.Pow(epsilon, 2.0);

			// Scales by the D65 reference white.
			double x = xr * 0.9505;
			double y = yr;
			double z = zr * 1.0890;

			// convert XYZ to sRGB
			double[] c = new Double[3];
			// Linear XYZ to linear sRGB matrix.
			c[0] = 3.241 * x - 1.5374 * y - 0.4986 * z;
			c[1] = -0.9692 * x + 1.8760 * y + 0.0416 * z;
			c[2] = 0.0556 * x - 0.2040 * y + 1.0570 * z;

			// Applies the sRGB gamma curve.
			for (int i = 0; i < 3; ++i) c[i] = (c[i] <= 0.0031308) ? c[i] * 12.92 : 1.055 * Math.Pow(c[i], (1.0 / 2.4)) - 0.055;

			ushort red = (ushort)Math.Round(Math.Max(0, Math.Min(255, c[0] * 255.0)));
			ushort green = (ushort)Math.Round(Math.Max(0, Math.Min(255, c[1] * 255.0)));
			ushort blue = (ushort)Math.Round(Math.Max(0, Math.Min(255, c[2] * 255.0)));

			c = null;
			return Color.FromArgb(red, green, blue);
		}

		/// <summary>
		/// Finds the level by scanning offsets for the first one above the node and stepping back.
		/// Example: offsets 0, 5000, 6250 and node 5100 stop at index 2, returning 1. Nodes past
		/// the last offset get levelCount - 1.
		/// </summary>
		private int Level(int node)
		{
			int index;
			for (index=0; index<levelCount && node>=pixelLevelOffset[index]; index++);
			// node is contained in level :index-1: (assuming node is valid)
			index--;
			return index;
		}

		/// <summary>
		/// Joins the groups under two pixels into one new group recorded as type 1. Returns false
		/// when both pixels already share a group.
		/// </summary>
		public bool Merge(int x1, int y1, int x2, int y2)
		{
			// check whether the two points are different
			ArrayList oldGroups = new ArrayList(); //groups which will be removed in a merge
			ArrayList newGroups = new ArrayList(); //the merged group
			int group1 = pixelGroup[x1 + y1 * width];
			int group2 = pixelGroup[x2 + y2 * width];
			if (group1 == group2) { return false; }
			Group mGroup = (Group)groups[group1]; Group nGroup = (Group)groups[group2];
			oldGroups.Add(group1); oldGroups.Add(group2);
			ArrayList mGroupNodes = new ArrayList();
			mGroupNodes.AddRange(mGroup.nodes);
			mGroupNodes.AddRange(nGroup.nodes);
			Group g = new Group(this, mGroupNodes);
			newGroups.Add(groups.Count); groups.Add(g);
			Record before = (Record)records[currentRecord];
			Record current = new Record(this, 1, before.level, oldGroups, newGroups);
			current.Do(false);
			currentRecord++;
			if ((records.Count - currentRecord) > 0) records.RemoveRange(currentRecord, records.Count - currentRecord);
			records.Add(current); borders.Compute(newGroups);
			ArrayList neighbours = borders.Neighbours(newGroups); borders.Compute(neighbours);
			return true;
		}

		/// <summary>
		/// Converts every pixel to encoded Lab in row-major order, so pixel (x, y) becomes node x +
		/// y * width.
		/// </summary>
		private unsafe void ReadBitmap(Bitmap photo)
		{
			BitmapData bmData = photo.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			short pixelSize = 3;
			byte* pScan0 = (byte*)bmData.Scan0;
			int stride = bmData.Stride;
			int index = 0;

			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					// Format24bppRgb stores bytes as blue, green, red, hence offsets +2, +1, +0.
					// Stride is used because rows can carry padding.
					RGB2Lab((*(pScan0 + x * pixelSize + y * stride + 2)), (*(pScan0 + x * pixelSize + y * stride + 1)), (*(pScan0 + x * pixelSize + y * stride + 0)), ref pixelValue[3 * index], ref pixelValue[3 * index + 1], ref pixelValue[3 * index + 2]);
					index++;
				}

			photo.UnlockBits(bmData);
		}

		/// <summary>
		/// Re-applies the next record if one exists after the current one.
		/// </summary>
		public void Redo()
		{
			if (currentRecord < records.Count - 1)
			{
				currentRecord++;
				Record record = (Record)records[currentRecord];
				record.Do(true);
				// Types 0, 1 and 3 come from Split, Merge and Despeckle and change group
				// membership, so all borders are recomputed.
				if (record.type == 0 || record.type == 1 || record.type == 3) borders.Compute();
			}
		}

		/// <summary>
		/// sRGB to CIELAB (D65), with each channel shifted by 128 and clamped to 0..255. Example:
		/// white gives L* 100, a* 0, b* 0, stored as (228, 128, 128); black gives (128, 128, 128).
		/// </summary>
		public static Color RGB2Lab(Color color0)
		{
			double red0 = color0.R / 255.0;
			double green0 = color0.G / 255.0;
			double blue0 = color0.B / 255.0;

			// RGB to XYZ conversion
			red0 = red0 > 0.04045 ? Math.Pow((red0 + 0.055) / 1.055, 2.4) : red0 / 12.92;
			green0 = green0 > 0.04045 ? Math.Pow((green0 + 0.055) / 1.055, 2.4) : green0 / 12.92;
			blue0 = blue0 > 0.04045 ? Math.Pow((blue0 + 0.055) / 1.055, 2.4) : blue0 / 12.92;

			double x = red0 * 0.4124 + green0 * 0.3576 + blue0 * 0.1805;
			double y = red0 * 0.2126 + green0 * 0.7152 + blue0 * 0.0722;
			double z = red0 * 0.0193 + green0 * 0.1192 + blue0 * 0.9505;

			double red = 116.0 * Fxyz(y / 1.0) - 16;         // L* channel
			double green = 500 * (Fxyz(x / 0.9505) - Fxyz(y / 1.0)); // a channel
			double blue = 200 * (Fxyz(y / 1.0) - Fxyz(z / 1.0890));  // b channel

			// Values of a* or b* outside -128..127 are clipped by the clamp.
			ushort red1 = (ushort)Math.Round(Math.Max(0, Math.Min(255, red + 128)));
			ushort green1 = (ushort)Math.Round(Math.Max(0, Math.Min(255, green + 128)));
			ushort blue1 = (ushort)Math.Round(Math.Max(0, Math.Min(255, blue + 128)));

			return Color.FromArgb(red1, green1, blue1);
		}

		/// <summary>
		/// Same conversion as the Color overload, written through references so ReadBitmap can fill
		/// pixelValue in place.
		/// </summary>
		public static void RGB2Lab(int red0, int green0, int blue0, ref ushort red, ref ushort green, ref ushort blue)
		{
			double red1 = red0 / 255.0;
			double green1 = green0 / 255.0;
			double blue1 = blue0 / 255.0;

			// RGB to XYZ conversion
			red1 = red1 > 0.04045 ? Math.Pow((red1 + 0.055) / 1.055, 2.4) : red1 / 12.92;
			green1 = green1 > 0.04045 ? Math.Pow((green1 + 0.055) / 1.055, 2.4) : green1 / 12.92;
			blue1 = blue1 > 0.04045 ? Math.Pow((blue1 + 0.055) / 1.055, 2.4) : blue1 / 12.92;

			double x = red1 * 0.4124 + green1 * 0.3576 + blue1 * 0.1805;
			double y = red1 * 0.2126 + green1 * 0.7152 + blue1 * 0.0722;
			double z = red1 * 0.0193 + green1 * 0.1192 + blue1 * 0.9505;

			red1 = 116.0 * Fxyz(y / 1.0) - 16;         // L* channel
			green1 = 500 * (Fxyz(x / 0.9505) - Fxyz(y / 1.0)); // a channel
			blue1 = 200 * (Fxyz(y / 1.0) - Fxyz(z / 1.0890));  // b channel

			red = (ushort)Math.Round(Math.Max(0, Math.Min(255, red1 + 128)));
			green = (ushort)Math.Round(Math.Max(0, Math.Min(255, green1 + 128)));
			blue = (ushort)Math.Round(Math.Max(0, Math.Min(255, blue1 + 128)));
		}

		/// <summary>
		/// Records a colour change for the pixel's group; a pixel with no group is ignored. Borders
		/// are left alone because membership does not change.
		/// </summary>
		public void SetColor(Color color, int x, int y)
		{
			color = RGB2Lab(color);
			int group = pixelGroup[x + y * width];
			if (group != -1)
			{
				Record before = (Record)records[currentRecord];
				Record current = new Record(this, group, before.level, color);
				current.Do(false);
				currentRecord++;
				if ((records.Count - currentRecord) > 0) records.RemoveRange(currentRecord, records.Count - currentRecord);
				records.Add(current);
			}
		}

		/// <summary>
		/// Resets the segmentation to one group per node of the chosen level, clears the undo
		/// history and recomputes all borders. Example: offsets 5000 and 6250 for levels 1 and 2
		/// make 1250 single-node groups at level 1.
		/// </summary>
		public void SetLevel(int level)
		{
			this.level = level;

			for (int i = 0; i < pixelGroup.Length; ++i)
			{
				pixelGroup[i] = -1;
			}

			int start = pixelLevelOffset[level]; int end = pixelLevelOffset[level + 1];
			groups.Clear();
			ArrayList groupIds = new ArrayList();
			for (int i = start; i < end; ++i)
			{
				ArrayList nodes = new ArrayList();
				nodes.Add(i); Group nGroup = new Group(this, nodes);
				groups.Add(nGroup); groupIds.Add(nGroup.id);
			}
			records.Clear();
			Record record = new Record(this, 4, level, new ArrayList(), groupIds);
			record.Do(false);
			records.Add(record);
			currentRecord = 0;
			borders = new Borders(this);
			borders.Compute();
		}

		/// <summary>
		/// Splits the group under a pixel and records the result as type 0. Returns false when the
		/// pixel has no group or the split is impossible.
		/// </summary>
		public bool Split(int x, int y)
		{
			ArrayList oldGroups = new ArrayList(); //groups which will be removed in a split
			ArrayList newGroups = new ArrayList(); //the two new groups
			int group = pixelGroup[x + y * width];
			if (group == -1) { return false; }
			Group mGroup = (Group)groups[group];
			oldGroups.Add(group);

			// Single-node group: a smaller part is cut out of that node's subtree.
			if (mGroup.nodes.Count == 1)
			{
				//Split within a single pixel
				ArrayList lnodes = new ArrayList();
				ArrayList remaining = new ArrayList();
				// i climbs from the pixel to the group's node, and j keeps the highest ancestor
				// that has siblings and less than half the node's area.
				int i = x + y * width, j = x + y * width, area = pixelArea[(int)mGroup.nodes[0]];
				while (pixelGroup[pixelParent[i]] == group)
				{
					if (pixelChild[pixelParent[i]] == i && pixelSib[i] == -1) { }
					else
					{
						int area1 = pixelArea[i];
						if (area1 < area / 2) { j = i; }
					}
					i = pixelParent[i];
				}

				int level1 = Level(i), level2 = Level(j);
				// No such smaller ancestor was found, so there is nothing to split off.
				if (level1 == level2) return false;
				lnodes.Add(j);

				// Collects every descendant of the group's node at j's level, leaving out j
				// itself.
				Stack remaining1 = new Stack();
				remaining1.Push(i);
				while (remaining1.Count > 0)
				{
					int node=(int)remaining1.Pop();
					if (Level(node) == level2)
						remaining.Add(node);
					else
					{
						for (int k=pixelChild[node]; k != -1; k=pixelSib[k])
						{
							if (k != j) remaining1.Push(k);
						}
					}
				}

				// The collected nodes are regrouped by connectivity, and j becomes a group of its
				// own.
				if (remaining.Count>0) AssignToGroups(remaining, newGroups);
				Group g1 = new Group(this, lnodes);
				newGroups.Add(groups.Count); groups.Add(g1);
			}
			else
			{
				ArrayList lnodes = new ArrayList();
				ArrayList remaining = new ArrayList();
				int i = x + y * width;
				while (pixelGroup[pixelParent[i]] == group) i = pixelParent[i];
				// Multi-node group: the member node containing the pixel becomes its own group,
				// and the other members are regrouped by connectivity.
				lnodes.Add(i);

				for (int j = 0; j < mGroup.nodes.Count; ++j)
				{
					if ((int)mGroup.nodes[j] != i)
					{
						remaining.Add(mGroup.nodes[j]);
					}
				}

				AssignToGroups(remaining, newGroups);
				Group g = new Group(this, lnodes);
				newGroups.Add(groups.Count); groups.Add(g);
			}

			Record before = (Record)records[currentRecord];
			Record current = new Record(this, 0, before.level, oldGroups, newGroups);
			current.Do(false);
			currentRecord++;
			if ((records.Count - currentRecord) > 0) records.RemoveRange(currentRecord, records.Count - currentRecord);
			records.Add(current);
			borders.Compute(newGroups);
			ArrayList neighbours = borders.Neighbours(newGroups);
			borders.Compute(neighbours);
			return true;
		}

		/// <summary>
		/// Reverts the current record and steps back; it never steps below the initial record at
		/// index 0.
		/// </summary>
		public void Undo()
		{
			if (currentRecord != 0)
			{
				Record record = (Record)records[currentRecord];
				record.Undo();
				currentRecord--;
				if (record.type == 0 || record.type == 1 || record.type == 3) borders.Compute();
			}
		}
	}
}
