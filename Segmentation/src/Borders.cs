/*
 * Traces the boundaries between segmented groups of a Pyramid and answers neighbour queries over
 * them. Borders keeps one Border per group id, created on demand and filled by Compute, and
 * Neighbours then reads the Assembly and Piece lists those borders hold. Vector turns a pair of
 * pixel indices into a directed edge between pixel corners, Block chains such edges end to end
 * into Piece objects, and Piece sums the turns along its corner path.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Segmentation
{
	public class Borders
	{
		/// <summary>
		/// Indexed by group id and padded up to the largest id computed, so a slot can hold a
		/// Border for a group that is not current.
		/// </summary>
		public ArrayList borders;
		public int height;
		public Pyramid pyramid;
		public int width;
		
		public Borders (Pyramid pyramid)
		{
			this.pyramid = pyramid;
			
			width = pyramid.width;
			height = pyramid.height;
			
			borders = new ArrayList();
		}
		
		public void Compute()
		{
			// The while loop pads borders with fresh Border objects until index g.id exists.
			for (int i = pyramid.groups.Count - 1; i >= 0; i--) {
				Group g = (Group) pyramid.groups[i];
				if (g.current) {
					while (g.id >= borders.Count)
						borders.Add(new Border(this));
					((Border) borders[g.id]).Compute();
				}
			}
		}
		
		public void Compute(ArrayList groups)
		{
			// Sorts the caller's list in place; entries are indices into pyramid.groups and must
			// all be boxed ints for the sort and cast.
			groups.Sort();
			
			for (int i = groups.Count - 1; i >= 0; i--) {
				Group g = (Group) pyramid.groups[(int) groups[i]];			
				while (g.id >= borders.Count)
					borders.Add(new Border(this));
				((Border) borders[g.id]).Compute();
			}
		}
		
		/// <summary>
		/// After this, Compute and Neighbours throw NullReferenceException, since both read borders
		/// and pyramid.
		/// </summary>
		public void Dispose()
		{
			borders.Clear();
			borders = null;
			pyramid = null;
		}
		
		/// <summary>
		/// Returns ids of groups sharing a piece with any listed group, leaving out listed ids and
		/// duplicates; -1 entries are skipped. Compute must already have built a Border for each
		/// listed group.
		/// </summary>
		public ArrayList Neighbours(ArrayList groups)
		{
			ArrayList neighbourGroups = new ArrayList();
						
			for (int i = groups.Count - 1; i >= 0; i--) {
				if ((int) groups[i] != -1) {
					Group g = (Group) pyramid.groups[(int) groups[i]];
					Border border = (Border) borders[g.id];
					for (int j = 0; j < border.assemblies.Count; j++) {
						Assembly assembly = (Assembly) border.assemblies[j];
						for (int k = 0; k < assembly.pieces.Count; k++) {
							Piece piece = (Piece) assembly.pieces[k];
							
							// The group can sit on either side of a piece, and the other side is
							// taken as the neighbour.
							if (piece.leftGroupId == g.id) {
								if (!neighbourGroups.Contains(piece.rightGroupId) && !groups.Contains(piece.rightGroupId))
									neighbourGroups.Add(piece.rightGroupId);
							} else {
								if (piece.rightGroupId == g.id && piece.leftGroupId != -1 && !neighbourGroups.Contains(piece.leftGroupId) && !groups.Contains(piece.leftGroupId))
									neighbourGroups.Add(piece.leftGroupId);
							}
						}
					}
				}
			}
			return neighbourGroups;
		}
	}
	
	public class Piece
	{
		public int angle;
		public int id;
		public int leftGroupId;
		public Point[] pixels;
		public int rightGroupId;
		public VecPiece vecPiece;
		
		public Piece(int id, int leftGroupId, int rightGroupId, ArrayList pixelsArray)
		{
			this.id = id;
			this.leftGroupId = leftGroupId;
			this.rightGroupId = rightGroupId;
			pixels = new Point[pixelsArray.Count];
			pixelsArray.CopyTo(pixels);
			
			angle = 0;
			// Sums the turn at each interior pixel, so fewer than three pixels gives 0; e.g.
			// (0,0),(1,0),(1,1) turns from +X to +Y, giving 90.
			for (int i = 0; i < pixels.GetLength(0) - 2; i++)
				angle += Angle(pixels[i], pixels[i + 1], pixels[i + 2]);
		}
		
		/// <summary>
		/// Compares the step pt1→pt2 with pt2→pt3: same direction 0, reversal 180, quarter turn +90
		/// or -90. A zero step returns 0.
		/// </summary>
		public int Angle(Point pt1, Point pt2, Point pt3)
		{
			Point s1 = new Point(pt2.X - pt1.X, pt2.Y - pt1.Y);
			Point s2 = new Point(pt3.X - pt2.X, pt3.Y - pt2.Y);
			
			if (s1.X >= 1) {
				if (s2.X >= 1)
					return 0;
				else if (s2.X <= -1)
					return 180;
				else if (s2.Y >= 1)
					return 90;
				else if (s2.Y <= -1)
					return -90;
			} else if (s1.X <= -1) {
				if (s2.X >= 1)
					return 180;
				else if (s2.X <= -1)
					return 0;
				else if (s2.Y >= 1)
					return -90;
				else if (s2.Y <= -1)
					return 90;
			} else if (s1.Y >= 1) {
				if (s2.X >= 1)
					return -90;
				else if (s2.X <= -1)
					return 90;
				else if (s2.Y >= 1)
					return 0;
				else if (s2.Y <= -1)
					return 180;
			} else if (s1.Y <= -1) {
				if (s2.X >= 1)
					return 90;
				else if (s2.X <= -1)
					return -90;
				else if (s2.Y >= 1)
					return 180;
				else if (s2.Y <= -1)
					return 0;
			}

			return 0;
		}
	}
	
	public class Block
	{
		public int id;
		public int leftGroupId;
		public ArrayList pieces;
		public int rightGroupId;
		private ArrayList vectors;
		private Hashtable vectorStart;
		private Hashtable vectorStop;
		private int width;
		
		public Block(int id, int leftGroupId, int rightGroupId, int width)
		{
			this.id = id;
			this.leftGroupId = leftGroupId;
			this.rightGroupId = rightGroupId;
			this.width = width;
			vectors = new ArrayList();
			vectorStart = new Hashtable();
			vectorStop = new Hashtable();
			pieces = new ArrayList();
		}
		
		public void AddVector(int leftNode, int rightNode, int width)
		{
			Vector vector = new Vector(leftNode, rightNode, width);
			// Key is the corner's index on a grid one column wider than the pixels, doubled so
			// code fills the low bit; a repeated key makes Hashtable.Add throw. Keys use this
			// width argument, while Compute looks them up with the field width.
			vectorStart.Add(2 * (vector.coords[0].X + vector.coords[0].Y * (width + 1)) + vector.code, vectors.Count);
			vectorStop.Add(2 * (vector.coords[1].X + vector.coords[1].Y * (width + 1)) + vector.code, vectors.Count);
			vectors.Add(vector);
		}
		
		/// <summary>
		/// Splits the stored vectors into chains, stores each as a Piece, then empties the vector
		/// tables so new vectors can be added; pieces are kept.
		/// </summary>
		public void Compute()
		{
			int size = 0;
			bool[] flag = new bool[vectors.Count];
			for (int i = 0; i < flag.GetLength(0); i++)
				flag[i] = false;
			
			// size counts flagged vectors; each pass seeds a chain with the first unflagged one.
			while (size < vectors.Count) {
				ArrayList alPoints = new ArrayList();
				for (int i = 0; i < flag.GetLength(0); i++) {
					if (!flag[i]) {
						Vector v = (Vector) vectors[i];
						alPoints.Add(v.coords[0]);
						alPoints.Add(v.coords[1]);
						flag[i] = true;
						size++;
						break;
					}
				}
				
				bool search = false;
				// Extends forward from the last corner, trying a vector with code 0 before code 1;
				// stops when none is found or the match is already flagged.
				do {
					search = true;
					Point end = (Point) alPoints[alPoints.Count - 1];
					int key = 2 * (end.X + end.Y * (width + 1));
					if (vectorStart.Contains(key)) {
						int ind = (int) vectorStart[key];
						if (!flag[ind]) {
							Vector v = (Vector) vectors[ind];
							alPoints.Add(v.coords[1]);
							flag[ind] = true;
							size++;
							search = false;
						}
					}
					if (search) {
						key = 2 * (end.X + end.Y * (width + 1)) + 1;
						if (vectorStart.Contains(key)) {
							int ind = (int) vectorStart[key];
							if (!flag[ind]) {
								Vector v = (Vector) vectors[ind];
								alPoints.Add(v.coords[1]);
								flag[ind] = true;
								size++;
								search = false;
							}
						}
					}
				} while (!search);
				
				search = false;
				// Extends backward the same way through vectorStop, prepending start corners.
				do {
					search = true;
					Point start = (Point) alPoints[0];
					int key = 2 * (start.X + start.Y * (width + 1));
					if (vectorStop.Contains(key)) {
						int ind = (int) vectorStop[key];
						if (!flag[ind]) {
							Vector v = (Vector) vectors[ind];
							alPoints.Insert(0, v.coords[0]);
							flag[ind] = true;
							size++;
							search = false;
						}
					}
					if (search) {
						key = 2 * (start.X + start.Y * (width + 1)) + 1;
						if (vectorStop.Contains(key)) {
							int ind = (int) vectorStop[key];
							if (!flag[ind]) {
								Vector v = (Vector) vectors[ind];
								alPoints.Insert(0, v.coords[0]);
								flag[ind] = true;
								size++;
								search = false;
							}
						}
					}
				} while (!search);
				
				Piece piece = new Piece(pieces.Count, leftGroupId, rightGroupId, alPoints);
				pieces.Add(piece);
				alPoints.Clear();
			}
			vectorStart.Clear();
			vectorStop.Clear();
			vectors.Clear();
		}
	}
	
	public class Vector
	{
		public byte code;
		public Point[] coords;
		private Point leftCoords;
		private Point rightCoords;
		
		/// <summary>
		/// Nodes are row-major with width columns, so node 23 with width 10 is (3,2). For
		/// side-by-side or stacked nodes, the edge lies on the side of the right pixel facing the
		/// left one; e.g. left (2,1), right (3,1) gives code 0 and runs from corner (3,2) to (3,1).
		/// </summary>
		public Vector(int leftNode, int rightNode, int width)
		{
			leftCoords = new Point(leftNode % width, leftNode / width);
			rightCoords = new Point(rightNode % width, rightNode / width);
			coords = new Point[2];
			
			if (rightCoords.Y == leftCoords.Y) {
				if (rightCoords.X < leftCoords.X) {
					code = 1;
					coords[0] = new Point(rightCoords.X + 1, rightCoords.Y);
					coords[1] = new Point(rightCoords.X + 1, rightCoords.Y + 1);
				} else {
					code = 0;
					coords[0] = new Point(rightCoords.X, rightCoords.Y + 1);
					coords[1] = new Point(rightCoords.X, rightCoords.Y);
				}
			} else {
				if (rightCoords.Y > leftCoords.Y) {
					code = 1;
					coords[0] = new Point(rightCoords.X, rightCoords.Y);
					coords[1] = new Point(rightCoords.X + 1, rightCoords.Y);
				} else {
					code = 0;
					coords[0] = new Point(rightCoords.X + 1, rightCoords.Y + 1);
					coords[1] = new Point(rightCoords.X, rightCoords.Y + 1);
				}
			}
		}
	}
	
	public class Assembly
	{
		public bool external;
		public int groupId;
		public int id;
		public int length;
		public ArrayList pieces;
		
		/// <summary>
		/// Starts with no pieces, length 0 and external set.
		/// </summary>
		public Assembly(int groupId)
		{
			this.groupId = groupId;
			pieces = new ArrayList();
			length = 0;
			external = true;
		}
	}
}
