/*
 * Rescales edge lines from a width0 by height0 source image onto a width by height grid of cells,
 * and decides which cells each line keeps. ComputePixels runs from the constructor and from
 * Remove. It first turns every line into a run of cells with MakeOutline, which records
 * 4-neighbour links in connections. Only then does IncludeExcludeOutline claim cells in marked and
 * map, so its link checks see every line. Add does the same for lines appended by Hysteresis.Add.
 * ComputeEdges later walks the lines along cell corners and, through SetEdge, sets boundary
 * segments beside held cells in edges.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;

namespace Sketcher
{
	public class Outline
	{
		private Hysteresis hysteresis = null;
		/// <summary>
		/// Size of the image the line pixels are in; width and height are divided by it to give the
		/// scale factors.
		/// </summary>
		private int width0=0, height0=0;
		public int width=0, height=0;
		/// <summary>
		/// Boundary segments between cells, null until ComputeEdges fills it; each row uses the
		/// same 2*width-1 slot layout as connections.
		/// </summary>
		public bool[] edges = null;
		/// <summary>
		/// Per cell: 0 is free, 1 is held by one line's end and can still take one more end, 2 is
		/// held for good.
		/// </summary>
		public ushort[] marked = null;
		/// <summary>
		/// True for held cells; ComputeEdges refills it from marked, and SetEdge clears cells once
		/// the edge path has moved past them.
		/// </summary>
		private bool[] marked0 = null;
		/// <summary>
		/// Links between 4-adjacent cells, shared by all lines. In each row of 2*width-1 slots, 2*x
		/// links (x,y) to (x+1,y), 2*x+1 links it down to (x,y+1), and slot 2*width-2 is the down
		/// link of the last column. For width 4, (3,0)-(3,1) is slot 6 and (1,2)-(2,2) is slot
		/// 2+2*7 = 16.
		/// </summary>
		private bool[] connections = null;
		/// <summary>
		/// Index in lines of the line holding each cell, -1 when none.
		/// </summary>
		private int[] map = null;
		public ArrayList lines = null;
		/// <summary>
		/// The cells either side of the edge SetEdge last examined; the 0 fields hold those of the
		/// last edge it set, kept between calls so a step can clear the previous step's cells.
		/// </summary>
		Point leftPixel = new Point(-1,-1);
		Point leftPixel0 = new Point(-1,-1);
		Point rightPixel = new Point(-1,-1);
		Point rightPixel0 = new Point(-1,-1);
		/// <summary>
		/// Neighbour offsets in ring order: left, up-left, up, up-right, right, down-right, down,
		/// down-left; odd indices are diagonals.
		/// </summary>
		short[] xp = new short[]{-1,-1,0,1,1,1,0,-1};
		short[] yp = new short[]{0,-1,-1,-1,0,1,1,1};
		//-------------------------------------------------------------
		public Outline(Hysteresis hysteresis, int width0, int height0, int width, int height)
		{
			this.width = width;
			this.height = height;
			this.width0 = width0;
			this.height0 = height0;
			this.hysteresis = hysteresis;
			// Allocated once here; ComputePixels clears it on every rebuild.
			connections = new bool[height*(2*width-1)];
			ComputePixels();
		}
		//-------------------------------------------------------------
		public void Add(ArrayList pixels0)
		{
			// Hysteresis.Add returns how many lines it appended, so the last current entries of
			// hysteresis.lines are the new ones; they become the last entries of lines too,
			// keeping both lists index-aligned.
			int current = hysteresis.Add(pixels0);
			for(int i=hysteresis.lines.Count-current; i<hysteresis.lines.Count; i++)
			{
				Line line = (Line)hysteresis.lines[i];
				OutlineLine outlineLine = MakeOutline(line);
				lines.Add(outlineLine);
			}
			// Claims come after all new runs have added their links, since the claim checks read
			// connections; cells already held by earlier lines stay theirs.
			for(int i=lines.Count-current; i<lines.Count; i++)
			{
				OutlineLine outlineLine = (OutlineLine)lines[i];
				IncludeExcludeOutline(outlineLine, i);
			}
		}
		//-------------------------------------------------------------
		public void ComputeEdges()
		{
			// Nodes here are cell corners from 0 to width and 0 to height, so positions are
			// rounded and clamped to width, unlike the floor to width-1 in MakeOutline.
			float rX = (float)width/(float)width0;
			float rY = (float)height/(float)height0;
			edges = new bool[height*(2*width+1)];
			leftPixel = new Point(-1,-1);
			rightPixel = new Point(-1,-1);
			leftPixel0 = new Point(-1,-1);
			rightPixel0 = new Point(-1,-1);
			for(int i=0; i<edges.Length; i++)
				edges[i] = false;
			// SetEdge clears marked0 as it goes, so each run starts again from the held cells.
			for(int i=0; i<marked.Length; i++)
				marked0[i] = marked[i]>0;

			for(int i=0; i<hysteresis.lines.Count; i++)
			{
				Line line = (Line)hysteresis.lines[i];
				for(int j=0; j<line.pixels.Count-1; j++)
				{
					Point p1 = (Point)line.pixels[j];
					Point node1 = new Point(Math.Min(width,(int)Math.Round(p1.X*rX)), Math.Min(height,(int)Math.Round(p1.Y*rY)));

					Point p2 = (Point)line.pixels[j+1];
					Point node2 = new Point(Math.Min(width,(int)Math.Round(p2.X*rX)), Math.Min(height,(int)Math.Round(p2.Y*rY)));

					if(node1!=node2)
					{
						// Straight steps go to SetEdge, which writes only steps of length one.
						if(node1.X==node2.X && node1.Y!=node2.Y)
							SetEdge(node1, node2, true);
						else if(node1.X!=node2.X && node1.Y==node2.Y)
							SetEdge(node1, node2, true);
						else if(Math.Abs(node1.X-node2.X) + Math.Abs(node1.Y-node2.Y)==2)
						{
							Point newNode1 = new Point(node1.X, node2.Y);
							Point newNode2 = new Point(node2.X, node1.Y);
							// The corner with the smaller summed distance to the two scaled points
							// wins, and ties go to newNode1. For scaled points (1.2,0.9) and
							// (2.3,2.4), with nodes (1,1) and (2,2), d1 through (1,2) is about
							// 2.26 and d2 through (2,1) about 2.32, so the path turns at (1,2).
							double d1 = Math.Sqrt((p1.X*rX-newNode1.X)*(p1.X*rX-newNode1.X)+(p1.Y*rY-newNode1.Y)*(p1.Y*rY-newNode1.Y))
							+ Math.Sqrt((p2.X*rX-newNode1.X)*(p2.X*rX-newNode1.X)+(p2.Y*rY-newNode1.Y)*(p2.Y*rY-newNode1.Y));
							double d2 = Math.Sqrt((p1.X*rX-newNode2.X)*(p1.X*rX-newNode2.X)+(p1.Y*rY-newNode2.Y)*(p1.Y*rY-newNode2.Y))
							+ Math.Sqrt((p2.X*rX-newNode2.X)*(p2.X*rX-newNode2.X)+(p2.Y*rY-newNode2.Y)*(p2.Y*rY-newNode2.Y));
							if(d1<=d2)
							{
								SetEdge(node1, newNode1, true);
								SetEdge(newNode1,node2, true);
							}
							else
							{
								SetEdge(node1, newNode2, true);
								SetEdge(newNode2,node2, true);
							}
						}
					}
				}
			}
		}
		//-------------------------------------------------------------
		private void ComputePixels()
		{
			// Rebuilds all cell state from hysteresis.lines, so positions in lines always match
			// the current hysteresis list.
			for(int i=0; i<connections.Length; i++)
				connections[i] = false;
			marked = new ushort[width*height];
			marked0 = new bool[width*height];
			for(int i=0; i<marked.Length; i++)
			{
				marked[i] = 0;
				marked0[i] = false;
			}
			map = new int[width*height];
			for(int i=0; i<map.Length; i++)
				map[i]=-1;
			lines = new ArrayList();
			for(int i=0; i<hysteresis.lines.Count; i++)
			{
				Line line = (Line)hysteresis.lines[i];
				OutlineLine outlineLine = MakeOutline(line);
				lines.Add(outlineLine);
			}
			// Runs after all links exist; lines earlier in the list claim contested cells first.
			for(int i=0; i<lines.Count; i++)
			{
				OutlineLine outlineLine = (OutlineLine)lines[i];
				IncludeExcludeOutline(outlineLine, i);
			}
		}
		//-------------------------------------------------------------
		private void Connect(OutlinePixel outlinePixel1, OutlinePixel outlinePixel2)
		{
			Point pixel1 = new Point(outlinePixel1.x, outlinePixel1.y);
			Point pixel2 = new Point(outlinePixel2.x, outlinePixel2.y);
			Connect(pixel1, pixel2);
		}
		//-------------------------------------------------------------
		private void Connect(Point pixel1, Point pixel2)
		{
			// Only 4-adjacent pairs get a link; diagonal or farther pairs are ignored, so
			// MakeOutline splits diagonal steps before calling this.
			if(pixel1.X==pixel2.X && Math.Abs(pixel1.Y-pixel2.Y)==1)
			{
				if(pixel1.X==width-1)
					connections[2*pixel1.X+Math.Min(pixel1.Y,pixel2.Y)*(2*width-1)] = true;
				else
					connections[2*pixel1.X+1+Math.Min(pixel1.Y,pixel2.Y)*(2*width-1)] = true;
			}
			else if(pixel1.Y==pixel2.Y && Math.Abs(pixel1.X-pixel2.X)==1)
			{
				connections[2*Math.Min(pixel1.X,pixel2.X)+pixel1.Y*(2*width-1)] = true;
			}
		}
		//-------------------------------------------------------------
		private bool Connected(OutlinePixel outlinePixel1, OutlinePixel outlinePixel2)
		{
			Point pixel1 = new Point(outlinePixel1.x, outlinePixel1.y);
			Point pixel2 = new Point(outlinePixel2.x, outlinePixel2.y);
			return Connected(pixel1, pixel2);
		}
		//-------------------------------------------------------------
		private bool Connected(OutlinePixel outlinePixel1, Point pixel2)
		{
			Point pixel1 = new Point(outlinePixel1.x, outlinePixel1.y);
			return Connected(pixel1, pixel2);
		}
		//-------------------------------------------------------------
		private bool Connected(Point pixel1, Point pixel2)
		{
			// Reads the slot Connect writes; pairs that are not 4-adjacent report false.
			if(pixel1.X==pixel2.X && Math.Abs(pixel1.Y-pixel2.Y)==1)
			{
				if(pixel1.X==width-1)
					return connections[2*pixel1.X+Math.Min(pixel1.Y,pixel2.Y)*(2*width-1)];
				else
					return connections[2*pixel1.X+1+Math.Min(pixel1.Y,pixel2.Y)*(2*width-1)];
			}
			else if(pixel1.Y==pixel2.Y && Math.Abs(pixel1.X-pixel2.X)==1)
			{
				return connections[2*Math.Min(pixel1.X,pixel2.X)+pixel1.Y*(2*width-1)];
			}
			return false;
		}
		//-------------------------------------------------------------
		private int ConnectionsCount(Point pixel)
		{
			// Counts links from pixel to its down, up, left and right neighbours, 0 to 4, skipping
			// sides on the grid border.
			int num = 0;
			if(pixel.Y<height-1)
			{
				if(pixel.X==width-1)
				{
					if(connections[2*pixel.X+pixel.Y*(2*width-1)])
						num++;
				}
				else
				{
					if(connections[2*pixel.X+1+pixel.Y*(2*width-1)])
						num++;
				}
			}
			if(pixel.Y>0)
			{
				if(pixel.X==width-1)
				{
					if(connections[2*pixel.X+(pixel.Y-1)*(2*width-1)])
						num++;
				}
				else
				{
					if(connections[2*pixel.X+1+(pixel.Y-1)*(2*width-1)])
						num++;
				}
			}
			if(pixel.X>0 && connections[2*(pixel.X-1)+pixel.Y*(2*width-1)])
				num++;
			if(pixel.X<width-1 && connections[2*pixel.X+pixel.Y*(2*width-1)])
				num++;
			return num;
		}
		//-------------------------------------------------------------
		public void Dispose()
		{
			// Every array is nulled, so the outline cannot be used afterwards.
			for(int i=0; i<lines.Count; i++)
				((OutlineLine)lines[i]).Dispose();
			lines.Clear();
			connections = null;
			edges = null;
			marked = null;
			marked0 = null;
			map = null;
			xp = null;
			yp = null;
			GC.Collect();
		}
		//-------------------------------------------------------------
		private void IncludeExcludeOutline(OutlineLine outlineLine, int outlineId)
		{
			// Cells are judged in order along the line. A cell at 2 is never shared. A cell at 1
			// lets this line keep it only as an end, which lifts it to 2; an interior cell there
			// is dropped.
			for(int i=0; i<outlineLine.pixels.Count; i++)
			{
				OutlinePixel outlinePixel = (OutlinePixel)outlineLine.pixels[i];
				if(marked[outlinePixel.x+outlinePixel.y*width]>=2)
					outlinePixel.included = false;
				else if(marked[outlinePixel.x+outlinePixel.y*width]==1 && i!=0 && i!=outlineLine.pixels.Count-1)
					outlinePixel.included = false;
				else if(marked[outlinePixel.x+outlinePixel.y*width]==1)
				{
					outlinePixel.included = true;
					marked[outlinePixel.x+outlinePixel.y*width] = 2;
					marked0[outlinePixel.x+outlinePixel.y*width] = true;
					map[outlinePixel.x+outlinePixel.y*width] = outlineId;
				}
				else if(marked[outlinePixel.x+outlinePixel.y*width]==0)
				{
					// For a free cell, the flag turns true when a neighbour held by another line
					// is not linked to it, and the cell is then dropped; lines thus keep a
					// one-cell gap unless they were drawn touching.
					bool included = false;
					for(int j=0; j<8; j++)
					{
						if(outlinePixel.x+xp[j]>=0 && outlinePixel.x+xp[j]<width &&
							outlinePixel.y+yp[j]>=0 && outlinePixel.y+yp[j]<height &&
							marked[outlinePixel.x+xp[j]+(outlinePixel.y+yp[j])*width]>0 &&
							map[outlinePixel.x+xp[j]+(outlinePixel.y+yp[j])*width]!=outlineId)
						{
							Point node = new Point(outlinePixel.x+xp[j], outlinePixel.y+yp[j]);
							if(!Connected(outlinePixel, node))
							{
								// A diagonal neighbour still counts as linked when links join them
								// through either shared side cell, as (4,4) to (5,5) through (4,5)
								// or (5,4).
								if(j%2==1)
								{
									Point node1 = new Point(outlinePixel.x, node.Y);
									if(Connected(outlinePixel, node1) && Connected(node1, node))
										continue;
									Point node2 = new Point(node.X, outlinePixel.y);
									if(Connected(outlinePixel, node2) && Connected(node2, node))
										continue;
									included = true;
								}
								else
									included = true;
								break;
							}
						}
					}
					if(!included)
					{
						outlinePixel.included = true;
						// Ends get 1 so another line's end may still join here; interior cells get
						// 2.
						if(i==0 || i==outlineLine.pixels.Count-1)
						{
							marked[outlinePixel.x+outlinePixel.y*width] = 1;
							marked0[outlinePixel.x+outlinePixel.y*width] = true;
							map[outlinePixel.x+outlinePixel.y*width] = outlineId;
						}
						else
						{
							marked[outlinePixel.x+outlinePixel.y*width] = 2;
							marked0[outlinePixel.x+outlinePixel.y*width] = true;
							map[outlinePixel.x+outlinePixel.y*width] = outlineId;
						}
					}
					else
						outlinePixel.included = false;
				}
			}
		}
		//-------------------------------------------------------------
		private OutlineLine MakeOutline(Line line)
		{
			// Each source pixel falls in the cell given by flooring its scaled position, clamped
			// to the last row and column. Consecutive pixels in one cell share one OutlinePixel
			// spanning start to stop: with rX 0.5, x 4 and 5 both give cell 2, start 0, stop 1. An
			// empty line gives an empty OutlineLine.
			float rX = (float)width/(float)width0;
			float rY = (float)height/(float)height0;
			OutlineLine outlineLine = new OutlineLine();
			OutlinePixel outlinePixel = null;
			for(int i=0; i<line.pixels.Count; i++)
			{
				Point p = (Point)line.pixels[i];
				Point node = new Point(Math.Min(width-1,(int)Math.Floor(p.X*rX)), Math.Min(height-1,(int)Math.Floor(p.Y*rY)));
				if(i==0 || outlinePixel==null)
				{
					outlinePixel = new OutlinePixel(node.X, node.Y);
					outlinePixel.start = i;
					outlinePixel.stop = i;
					outlineLine.AddPixel(outlinePixel);
				}
				else if(outlinePixel.x!=node.X || outlinePixel.y!=node.Y)
				{
					Point p0 = (Point)line.pixels[i-1];
					Point node0 = new Point(Math.Min(width-1,(int)Math.Floor(p0.X*rX)), Math.Min(height-1,(int)Math.Floor(p0.Y*rY)));
					outlinePixel = new OutlinePixel(node.X, node.Y);
					outlinePixel.start = i;
					outlinePixel.stop = i;
					outlineLine.AddPixel(outlinePixel);
					// A diagonal step is linked through the side cell whose centre, node plus 0.5,
					// lies nearer the scaled midpoint, with ties going to newNode1. For scaled
					// pixels (2.3,3.8) and (3.1,4.6) the midpoint is (2.7,4.2): squared 0.13 to
					// (2,4) against 1.13 to (3,3), so the link goes through (2,4).
					if(Math.Abs(node.X-node0.X)==1 && Math.Abs(node.Y-node0.Y)==1)
					{
						Point newNode1 = new Point(node.X, node0.Y);
						Point newNode2 = new Point(node0.X, node.Y);
						PointF center = new PointF(0.5f*(p.X+p0.X), 0.5f*(p.Y+p0.Y));
						float d1 = (newNode1.X-center.X*rX+0.5f)*(newNode1.X-center.X*rX+0.5f)+(newNode1.Y-center.Y*rY+0.5f)*(newNode1.Y-center.Y*rY+0.5f);
						float d2 = (newNode2.X-center.X*rX+0.5f)*(newNode2.X-center.X*rX+0.5f)+(newNode2.Y-center.Y*rY+0.5f)*(newNode2.Y-center.Y*rY+0.5f);
						if(d1<=d2)
						{
							Connect(node, newNode1);
							Connect(newNode1, node0);
						}
						else
						{
							Connect(node, newNode2);
							Connect(newNode2, node0);
						}
					}
					else
						Connect(node, node0);
				}
				else
					outlinePixel.stop = i;
			}
			return outlineLine;
		}
		//-------------------------------------------------------------
		public void Remove(ArrayList pixels0)
		{
			// Every remaining line's cells are rebuilt; edges keeps its old content until
			// ComputeEdges runs again.
			hysteresis.Remove(pixels0);
			ComputePixels();
		}
		//-------------------------------------------------------------
		private void SetEdge(Point node1, Point node2, bool value)
		{
			// Finds the two cells either side of a unit edge between corners: a vertical edge at
			// corner column x lies between cells x-1 and x, a horizontal one at corner row y
			// between rows y-1 and y. Any other pair leaves leftPixel and rightPixel as they were.
			if(node1.X==node2.X && node1.Y==node2.Y+1)
			{
				leftPixel.X = node2.X-1;
				leftPixel.Y = node2.Y;
				rightPixel.X = node2.X;
				rightPixel.Y = node2.Y;
			}
			else if(node1.X==node2.X && node1.Y+1==node2.Y)
			{
				leftPixel.X = node1.X;
				leftPixel.Y = node1.Y;
				rightPixel.X = node1.X-1;
				rightPixel.Y = node1.Y;
			}
			else if(node1.X==node2.X+1 && node1.Y==node2.Y)
			{
				leftPixel.X = node2.X;
				leftPixel.Y = node2.Y;
				rightPixel.X = node2.X;
				rightPixel.Y = node2.Y-1;
			}
			else if(node1.X+1==node2.X && node1.Y==node2.Y)
			{
				leftPixel.X = node1.X;
				leftPixel.Y = node1.Y-1;
				rightPixel.X = node1.X;
				rightPixel.Y = node1.Y;
			}
			// The edge is kept only if both side cells lie on the grid and one is still in
			// marked0, so edges sit only beside held cells and never on the outer border.
			if(leftPixel.X>=0 && leftPixel.Y>=0 && rightPixel.X>=0 && rightPixel.Y>=0 &&
				leftPixel.X<width && leftPixel.Y<height && rightPixel.X<width && rightPixel.Y<height &&
				(marked0[leftPixel.X+leftPixel.Y*width] || marked0[rightPixel.X+rightPixel.Y*width]))
			{
				if(node1.X==node2.X && node1.X>0 && node1.X<width && Math.Abs(node1.Y-node2.Y)==1)
					// The last row has only right edges, one slot per pixel.
					edges[(Math.Min(node1.Y,node2.Y)==height-1 ? node1.X-1 : 2*(node1.X-1))+Math.Min(node1.Y,node2.Y)*(2*width-1)] = value;
				else if(node1.Y==node2.Y && node1.Y>0 && node1.Y<height && Math.Abs(node1.X-node2.X)==1)
				{
					// A horizontal edge below cell (x, y-1) uses slot 2*x+1 of row y-1, or
					// 2*width-2 for the last column; a vertical edge at corner x uses 2*(x-1).
					if(Math.Max(node1.X, node2.X)==width)
						edges[2*Math.Min(node1.X,node2.X)+(node1.Y-1)*(2*width-1)] = value;
					else
						edges[2*Math.Min(node1.X,node2.X)+1+(node1.Y-1)*(2*width-1)] = value;
				}
				// Once an edge is set, side cells of the previously set edge that don't border
				// this one leave marked0, so a later edge beside only those cells is skipped.
				if(leftPixel0!=leftPixel && leftPixel0.X>=0 && leftPixel0.Y>=0 && leftPixel0.X<width && leftPixel0.Y<height)
					marked0[leftPixel0.X+leftPixel0.Y*width] = false;
				if(rightPixel0!=rightPixel && rightPixel0.X>=0 && rightPixel0.Y>=0 && rightPixel0.X<width && rightPixel0.Y<height)
					marked0[rightPixel0.X+rightPixel0.Y*width] = false;
				leftPixel0 = leftPixel;
				rightPixel0 = rightPixel;
			}
		}
		//-------------------------------------------------------------
	}
}
