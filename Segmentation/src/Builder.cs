/*
 * Builds an irregular image pyramid, level by level, inside the flat arrays of a shared Pyramid.
 * Each level holds pixels with area-weighted colours, adjacency edges with area-weighted values,
 * and parent/child links between levels. Initiate fills level 0 with one pixel per image cell and
 * one edge per 4-neighbour pair, gives sketch-outline edges value 255, and MapEdges indexes those
 * edges per pixel. Build then runs, for each higher level, Link on the level below, then
 * BuildPixels, Relink and BuildEdges, which ends by mapping the new edges so the next round can
 * walk them. Levels are separated by pixelLevelOffset and edgeLevelOffset.
 */
using System;
using System.Drawing;

namespace Segmentation
{
	public class Builder
	{
		/// <summary>
		/// Capacity of the edge arrays; BuildEdges fails once the running edge count reaches it.
		/// </summary>
		public int edgeLength;
		private int height;
		/// <summary>
		/// Level being built during Build; after a successful Build it holds the returned top
		/// level.
		/// </summary>
		public int level;
		public int pixelLength;
		public Pyramid pyramid, referencePyramid;
		private int width;
		
		/// <summary>
		/// Copies the image size and capacities from the pyramid, so these must be set on it before
		/// construction.
		/// </summary>
		public Builder(Pyramid pyramid)
		{
			this.pyramid = pyramid;
			this.width = pyramid.width;
			this.height = pyramid.height;
			this.pixelLength = pyramid.pixelLength;
			this.edgeLength = pyramid.edgeLength;
		}
		
		/// <summary>
		/// Returns the index of the top level built, or -1 if linking, relinking or edge building
		/// fails.
		/// </summary>
		public int Build()
		{		
			this.referencePyramid = null;
			this.Initiate();
			this.MapEdges(0);

			Linker linker = new Linker(this);
			Relinker relinker = new Relinker(this);
			
			// Keeps adding levels while the level below has more than four pixels; the first test
			// compares against the width*height pixels of level 0.
			for(this.level = 1; pyramid.pixelLevelOffset[this.level]-pyramid.pixelLevelOffset[this.level-1] > 4; ++this.level)
			{
				if(!linker.Link(this.level-1))
				{
					return -1;
				}
			
				// BuildPixels reads pixelParent of the level below and pixelLevelOffset[level+1],
				// neither of which this class writes, so it must run after Link.
				BuildPixels(this.level);
				
				if(!relinker.Relink(this.level-1))
				{
					return -1;
				}

				if(!BuildEdges(this.level))
				{
					return -1;
				}
			}
			// On exit, level-1 is the first level with four or fewer pixels, so decrementing
			// yields the top level; an image of four or fewer pixels returns 0.
			--this.level;
			linker.Dispose();
			relinker.Dispose();
			return this.level;
		}

		
		/************************************
		 * BuildEdges: build edges for level
		 ***********************************/
		private bool BuildEdges(int level)
		{
			// Creates the edges of level by merging level-below edges whose endpoints fall under
			// the same pair of parents, then derives each new edge's area, value and child list,
			// and indexes the level with MapEdges. Returns false as soon as the edge count reaches
			// edgeLength.
			int ptrPixel;
			
			int levelPixelOffset = pyramid.pixelLevelOffset[level];
			int prevLevelPixelOffset = pyramid.pixelLevelOffset[level-1];
			
			int prevEdgeLevelOffset = pyramid.edgeLevelOffset[level-1];
			int levelEdgeOffset = pyramid.edgeLevelOffset[level];

			int levelEdgePairPosition = 2*levelEdgeOffset;
			int prevLevelEdgePairPosition = 2*prevEdgeLevelOffset;

			int queueStart;
			int queueEnd = prevEdgeLevelOffset;
			int edgeCount = levelEdgeOffset;

			// Parents are visited in index order and their edges appended contiguously, so new
			// edges stay sorted by first endpoint as MapEdges requires; the edges of parent i
			// start at queueStartEdge.
			for(int i = levelPixelOffset; i < pyramid.pixelLevelOffset[level+1]; ++i)
			{
				int queueStartEdge = levelEdgePairPosition;
				queueStart = levelEdgePairPosition;
				
				for(ptrPixel = pyramid.pixelChild[i]; ptrPixel != -1; ptrPixel = pyramid.pixelSib[ptrPixel])
				{						
					// Outgoing edges of child ptrPixel: edgeMap gives the first level-below edge
					// starting at ptrPixel, and the walk stops at an edge starting elsewhere or at
					// the end of the level below.
					for(prevLevelEdgePairPosition = 2*pyramid.edgeMap[ptrPixel]; prevLevelEdgePairPosition < 2*pyramid.edgeLevelOffset[level] && pyramid.edgePair[prevLevelEdgePairPosition] == ptrPixel; prevLevelEdgePairPosition += 2)
					{
						int parent = pyramid.pixelParent[pyramid.edgePair[prevLevelEdgePairPosition+1]];
						// Only parents at or above i are taken, so each parent pair is stored once
						// as (i, parent) with the smaller index first; a child edge inside one
						// parent gives parent == i and becomes a self-edge (i, i), which MapEdges
						// skips.
						if(i <= parent)
						{
							queueStart = queueStartEdge;
							
							
							// Linear search among the edges already made for i for one ending at
							// parent; if found, the child edge is merged into it.
							for(; queueStart < levelEdgePairPosition && pyramid.edgePair[queueStart+1] != parent; queueStart += 2);
							
							if(queueStart < levelEdgePairPosition)
							{
								pyramid.edgeParent[prevLevelEdgePairPosition/2] = queueStart/2;
							}
							else
							{
								// No edge (i, parent) exists yet: append one and make it the child
								// edge's parent.
								pyramid.edgePair[levelEdgePairPosition] = i;
								pyramid.edgePair[levelEdgePairPosition+1] = parent;
								
								pyramid.edgeParent[prevLevelEdgePairPosition/2] = edgeCount;
								levelEdgePairPosition += 2;
								edgeCount++;
								
								if(edgeCount == this.edgeLength)
								{
									return false;
								}
							}
						}
					}
					
					// Incoming edges of ptrPixel, taken from the reverse index MapEdges built for
					// the level below; here the other endpoint is the first one of the pair.
					for(queueEnd = pyramid.edgeReverseMap[ptrPixel]; queueEnd < pyramid.edgeReverseMap[ptrPixel+1]; ++queueEnd)
					{
						int parent = pyramid.pixelParent[pyramid.edgePair[2*pyramid.edgeReverse[queueEnd]]];
						
						if(i <= parent)
						{
							queueStart = queueStartEdge;
						
							for(; queueStart < levelEdgePairPosition && pyramid.edgePair[queueStart+1] != parent; queueStart += 2);
						
							if(queueStart < levelEdgePairPosition)
							{
								pyramid.edgeParent[pyramid.edgeReverse[queueEnd]] = queueStart/2;
							}
							else
							{
								pyramid.edgePair[levelEdgePairPosition] = i;
								pyramid.edgePair[levelEdgePairPosition+1] = parent;
								
								pyramid.edgeParent[pyramid.edgeReverse[queueEnd]] = edgeCount;
								levelEdgePairPosition += 2;
								edgeCount++;
								
								if(edgeCount == edgeLength)
								{
									return false;
								}
							}
						}
					}
				}
			}
			
			// Marks where this level's edges end, which is also where the next level's edges
			// start.
			pyramid.edgeLevelOffset[level+1] = edgeCount;
			
			int levelEdgeCount = pyramid.edgeLevelOffset[level+1];
			int levelEdgeCountDif = levelEdgeCount - levelEdgeOffset;
			
			/*
			  * Compute edge areas
			 */
			
			//Zero edge areas
			for(int i = 0; i < levelEdgeCountDif; ++i)
			{
				pyramid.edgeArea[levelEdgeOffset+i] = 0;
			}
			
			//Accumulate edge areas
			if(level == 1)
			{
				// At level 1 every child edge counts as area 1, matching the area Initiate gave
				// level-0 edges.
				for(int i = prevEdgeLevelOffset; i < levelEdgeOffset; ++i)
				{
					pyramid.edgeArea[pyramid.edgeParent[i]]++;
				}
			}
			else
			{
				for(int i = prevEdgeLevelOffset; i < levelEdgeOffset; ++i)
				{
					pyramid.edgeArea[pyramid.edgeParent[i]] = pyramid.edgeArea[pyramid.edgeParent[i]] + pyramid.edgeArea[i];
				}
			}
			
			/*
			  * Compute edge values
			 */
			
			//Zero edge values
			for(int i = 0; i < levelEdgeCountDif; ++i)
			{
				pyramid.edgeValue[levelEdgeOffset+i] = 0;
			}
			
			//Accumulate edge values
			if(level == 1)
			{
				double area;
				for(int i = prevEdgeLevelOffset; i < levelEdgeOffset; ++i)
				{
					// Values are scaled by 255 before truncation and divided by 255 below.
					// Example: two area-1 children with values 255 and 0 give 255*127.5 = 32512,
					// then 32512/255 = 127. With child values up to 255 the scaled sum stays at
					// most 65025 and fits a ushort.
					area = 255.0 / pyramid.edgeArea[pyramid.edgeParent[i]];
					
					pyramid.edgeValue[pyramid.edgeParent[i]] = (ushort)(pyramid.edgeValue[pyramid.edgeParent[i]] + (ushort)(pyramid.edgeValue[i]  * area));
				}
			}
			else
			{
				double area;
				for(int i = prevEdgeLevelOffset; i < levelEdgeOffset; ++i)
				{
					area = pyramid.edgeArea[i] * 255.0 / pyramid.edgeArea[pyramid.edgeParent[i]];
					
					pyramid.edgeValue[pyramid.edgeParent[i]] = (ushort)(pyramid.edgeValue[pyramid.edgeParent[i]] + (ushort)(pyramid.edgeValue[i] * area));
				}
			}
		
			//Compute edge values
			for(int i = 0; i < levelEdgeCountDif; ++i)
			{
				pyramid.edgeValue[levelEdgeOffset+i] = (ushort)(pyramid.edgeValue[levelEdgeOffset+i] / 255);
			}
			

			//Compute edge children
			for(int i = 0; i < levelEdgeCountDif; ++i)
			{
				pyramid.edgeChild[levelEdgeOffset+i] = -1;
			}
			
			// Each child is prepended to its parent's list, so children end up in descending index
			// order, linked through edgeSib and ending at -1.
			for(int i = prevEdgeLevelOffset; i < levelEdgeOffset; ++i)
			{
				pyramid.edgeSib[i] = pyramid.edgeChild[pyramid.edgeParent[i]];
				pyramid.edgeChild[pyramid.edgeParent[i]] = i;
			}

			// Indexes the new edges so the next BuildEdges call can walk them from their child
			// pixels.
			this.MapEdges(level);
				
			return true;
		}
		
		
		/************************************
		 * BuildPixels: build pixels for level
		 ***********************************/
		private void BuildPixels(int level)
		{
			// Gives every pixel of level an area equal to its children's summed areas, an
			// area-weighted mean colour over the three consecutive pixelValue channels, and a
			// child list through pixelChild and pixelSib ending at -1.
			int ptrLevelOffset = pyramid.pixelLevelOffset[level];
			int ptrNextLevelOffset = pyramid.pixelLevelOffset[level+1];
			int ptrPrevLevelOffset = pyramid.pixelLevelOffset[level-1];
			
			int pixelCount = ptrNextLevelOffset - ptrLevelOffset;
			
			//Zero pixel areas
			for(int i = 0; i < pixelCount; ++i)
			{
				pyramid.pixelArea[ptrLevelOffset+i] = 0;
			}
			
			//Accumulate pixel areas
			for(int i = ptrPrevLevelOffset; i < ptrLevelOffset; ++i)
			{
				pyramid.pixelArea[pyramid.pixelParent[i]] = pyramid.pixelArea[pyramid.pixelParent[i]] + pyramid.pixelArea[i];
			}
			
			//Zero pixel values
			for(int i = 0; i < 3*pixelCount; ++i)
			{
				pyramid.pixelValue[3*ptrLevelOffset+i] = 0;
			}
			
			//Accumulate pixel values
			double area;
			for(int i = ptrPrevLevelOffset; i < ptrLevelOffset; ++i)
			{
				// Same 255 scaling as for edges. Example: children of areas 1 and 3 with values
				// 100 and 200 give 100*63.75 + 200*191.25 = 44625, and 44625/255 = 175.
				area = 255.0 * pyramid.pixelArea[i] / pyramid.pixelArea[pyramid.pixelParent[i]];
				
				pyramid.pixelValue[3*pyramid.pixelParent[i]] = (ushort)(pyramid.pixelValue[3*pyramid.pixelParent[i]] + (ushort)(pyramid.pixelValue[3*i] * area));
				pyramid.pixelValue[3*pyramid.pixelParent[i]+1] = (ushort)(pyramid.pixelValue[3*pyramid.pixelParent[i]+1] + (ushort)(pyramid.pixelValue[3*i+1] * area));
				pyramid.pixelValue[3*pyramid.pixelParent[i]+2] = (ushort)(pyramid.pixelValue[3*pyramid.pixelParent[i]+2] + (ushort)(pyramid.pixelValue[3*i+2] * area));
			}

			//Compute pixel values
			for(int i = 0; i < 3*pixelCount; ++i)
			{
				pyramid.pixelValue[3*ptrLevelOffset+i] = (ushort)(pyramid.pixelValue[3*ptrLevelOffset+i] / 255);
			}
			

			//Compute pixel children
			for(int i = 0; i < pixelCount; ++i)
			{
				pyramid.pixelChild[ptrLevelOffset+i] = -1;
			}
			
			// Children are prepended, so each list runs in descending index order.
			for(int i = ptrPrevLevelOffset; i < ptrLevelOffset; ++i)
			{
				pyramid.pixelSib[i] = pyramid.pixelChild[pyramid.pixelParent[i]];
				pyramid.pixelChild[pyramid.pixelParent[i]] = i;
			}
		}
		
		
		/// <summary>
		/// Mean absolute difference of the three channels starting at two pixelValue indices, which
		/// are 3*pixel. Example: (10,20,30) and (13,14,30) give (3+6+0)/3 = 3.
		/// </summary>
		private double ColorDistance(int indPixelValue1, int indPixelValue2)
		{
			int dif1 = pyramid.pixelValue[indPixelValue1]   - pyramid.pixelValue[indPixelValue2];
			int dif2 = pyramid.pixelValue[indPixelValue1+1] - pyramid.pixelValue[indPixelValue2+1];
			int dif3 = pyramid.pixelValue[indPixelValue1+2] - pyramid.pixelValue[indPixelValue2+2];
			
			if(dif1 < 0)
			{
				dif1 = dif1 * -1;
			}
			if(dif2 < 0)
			{
				dif2 = dif2 * -1;
			}
			if(dif3 < 0)
			{
				dif3 = dif3 * -1;
			}
			
			double dif = (dif1 + dif2 + dif3) / 3.0;

			
			return dif;
		}
		
		/// <summary>
		/// Build and the other methods dereference pyramid, so the builder is not usable after
		/// this.
		/// </summary>
		public void Dispose()
		{
			this.pyramid = null;
			this.referencePyramid = null;
		}

		/// <summary>
		/// Draws nonzero level-0 edges on a 10-pixel grid and saves a TIFF; edge indices follow
		/// Initiate's order, so a horizontal neighbour pair becomes a vertical line between the
		/// cells and a vertical pair a horizontal line.
		/// </summary>
		private void DrawEdges()
		{
			Bitmap im = new Bitmap(width*10, height*10);
			Graphics g = Graphics.FromImage(im);
			g.Clear(Color.White);
			Pen p = new Pen(Color.Black);
			
			int ptr = 0;
			
			for(int v = 0; v < height; ++v)
			{
				for(int h = 0; h < width; ++h)
				{
					if(h < width-1)
					{
						if(pyramid.edgeValue[ptr] > 0)
						{
							g.DrawLine(p, ((h+1)*10), v*10, (h+1)*10, (v+1)*10);
						}
						++ptr;
					}
					
					if(v < height-1)
					{
						if(pyramid.edgeValue[ptr] > 0)
						{
							g.DrawLine(p, (h*10), (v+1)*10, (h+1)*10, (v+1)*10);
						}
						++ptr;
					}
				}
			}
			
			im.Save("C:\\Documents and Settings\\me\\Desktop\\edges1.tiff", System.Drawing.Imaging.ImageFormat.Tiff);
		}
		
		/// <summary>
		/// Sets up level 0: one pixel of area 1 per cell and, per cell in row-major order, an edge
		/// to the right neighbour then one to the lower neighbour, each of area 1 and value 0. A
		/// 3x2 image gives 6 pixels and 2*2+3*1 = 7 edges, starting (0,1),(0,3),(1,2); pairs have
		/// the smaller index first and are sorted by first endpoint.
		/// </summary>
		private void Initiate()
		{
			pyramid.pixelLevelOffset[0] = 0;
			pyramid.pixelLevelOffset[1] = this.width * this.height;
			pyramid.edgeLevelOffset[0] = 0;
			
			int ptr = 0;
			
			for(int i = 0; i < height; ++i)
			{
				for(int j = 0; j < width; ++j)
				{
					pyramid.pixelArea[ptr] = 1;
					ptr++;
				}
			}
			
			int id = 0;
			ptr = 0;
			for(int i = 0; i < height; ++i)
			{
				for(int j = 0; j < width; ++j)
				{
					if(j < width-1)
					{
						pyramid.edgePair[2*ptr] = id;
						pyramid.edgePair[2*ptr+1] = id+1;
						pyramid.edgeValue[ptr] = 0;
						pyramid.edgeArea[ptr] = 1;
						ptr++;
					}
					if(i < height-1)
					{
						pyramid.edgePair[2*ptr] = id;
						pyramid.edgePair[2*ptr+1] = id+width;
						pyramid.edgeValue[ptr] = 0;
						pyramid.edgeArea[ptr] = 1;
						ptr++;
					}
					id++;
				}
			}
			
			// Edge i of the scaled outline is written to edge i, so the outline must number edges
			// in the same right-then-down order.
			Sketcher.Outline sketcherOutline = pyramid.sketch.Scale(width, height);
			sketcherOutline.ComputeEdges();
			
			for(int i = 0; i < sketcherOutline.edges.Length; ++i)
			{
				if(sketcherOutline.edges[i])
				{
					pyramid.edgeValue[i] = 255;
				}
			}

			pyramid.edgeLevelOffset[1] = ptr;
			// Seeds the running prefix sums that MapEdges extends level by level.
			pyramid.edgeReverseMap[0] = 0;
		}

		/************************************
		 * MapEdges: create edge maps for level
		 ***********************************/
		private void MapEdges(int level)
		{
			// Builds two per-pixel indexes for the edges of level: edgeReverseMap and edgeReverse
			// list each pixel's edges where it is the second endpoint, and edgeMap ends as the
			// first edge where it is the first endpoint. Self-edges are left out of the reverse
			// index.
			int ptrLevelOffset = pyramid.pixelLevelOffset[level];
			int ptrNextLevelOffset = pyramid.pixelLevelOffset[level+1];
			
			int prevEdgePtr = pyramid.edgeLevelOffset[level];
			int edgePtr = pyramid.edgeLevelOffset[level+1];
			int pixelCount = ptrNextLevelOffset - ptrLevelOffset;
			int edgeCount = edgePtr - prevEdgePtr;
			
			for(int i = 0; i < pixelCount; ++i)
			{
				pyramid.edgeMap[i+ptrLevelOffset] = 0;
			}


			// This pass uses edgeMap as a per-pixel count of incoming edges.
			for(int i = 0; i < edgeCount; ++i)
			{
				if(pyramid.edgePair[2*prevEdgePtr+2*i+1] != pyramid.edgePair[2*prevEdgePtr+2*i])
				{
					pyramid.edgeMap[pyramid.edgePair[2*prevEdgePtr+2*i+1]]++;
				}
			}

			// Prefix sums continue from edgeReverseMap[ptrLevelOffset], left by Initiate or the
			// previous level's call, so all levels share one running array. Example: counts 0,1,2
			// for pixels 0..2 give offsets 0,0,1,3.
			for(int i = 1; i <= pixelCount; ++i)
			{
				pyramid.edgeReverseMap[ptrLevelOffset+i] = pyramid.edgeReverseMap[ptrLevelOffset+i-1] + pyramid.edgeMap[ptrLevelOffset+i-1];
			}
			
			for(int i = 0; i < edgeCount; ++i)
			{
				pyramid.edgeReverse[prevEdgePtr+i] = -1;
			}
			
			//Create reverse map - index to edges
			for(int i = 0; i < edgeCount; ++i)
			{
				if(pyramid.edgePair[2*prevEdgePtr+2*i] != pyramid.edgePair[2*prevEdgePtr+2*i+1])
				{
					
					int ptr1 = pyramid.edgePair[2*prevEdgePtr+2*i];
					int ptr2 = pyramid.edgePair[2*prevEdgePtr+2*i+1];
					int pos = pyramid.edgeReverseMap[ptr2];
					// Finds the next free slot in ptr2's range; in that example, edges
					// (0,1),(0,2),(1,2) land in slots 0, 1 and 2.
					while(pyramid.edgeReverse[pos] != -1)
					{
						++pos;
					}

					pyramid.edgeReverse[pos] = i+prevEdgePtr;
				}
			}

			edgePtr = 2*prevEdgePtr;
			
			// Because edges are sorted by first endpoint, one forward scan finds each pixel's
			// first edge; a pixel without outgoing edges gets the next pixel's start, where
			// BuildEdges's walk finds a different first endpoint and stops.
			for(int i = ptrLevelOffset; i < ptrNextLevelOffset; ++i)
			{
				pyramid.edgeMap[i] = edgePtr / 2;
				while(pyramid.edgePair[edgePtr] == i && i < ptrNextLevelOffset-1)
				{
					edgePtr += 2;
				}
			}
		}
		
		/// <summary>
		/// Sets the edge between two unit-distance grid positions using a row stride of 2*width-1,
		/// the level-0 edge count of every row but the last; other pairs, or ones whose shared
		/// coordinate is 0, are ignored.
		/// </summary>
		private void SetEdge(int x1, int x2, int y1, int y2, ushort edgeValue)
		{
			if(x1 == x2 && x1 > 0 && Math.Abs(y1-y2) == 1)
			{
				pyramid.edgeValue[2*(x1-1) + Math.Min(y1,y2)*(2*width-1)] = edgeValue;
			}
			else if(y1 == y2 && y1 > 0 && Math.Abs(x1-x2) == 1)
			{
				pyramid.edgeValue[2*Math.Min(x1,x2)+1 + (y1-1)*(2*width-1)] = edgeValue;
			}
		}
	}
}
