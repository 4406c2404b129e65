/*
 * Thins edge pixels to one-pixel-wide lines. Compute copies the input into pixels and scans it. A
 * set pixel that RemovalCandidate allows is removed only if BetterRemovalCandidate finds no
 * removable neighbour with a lower XY value; otherwise that neighbour goes on a stack and is
 * handled first. The p array is scratch that each RemovalCandidate call overwrites.
 */
using System.Collections;

namespace Sketcher
{
	/// <summary>
	/// Summary description for Thin.
	/// </summary>
	public class Thin
	{
		public bool[] pixels = null;
		private bool[] pixels0 = null;
		private float[] XY = null;
		private int width, height;
		private ushort[] p = new ushort[8];
		private short[] xp = new short[] {-1,-1,0,1,1,1,0,-1};
		private short[] yp = new short[] {0,-1,-1,-1,0,1,1,1};
		//-------------------------------------------------------------
		public Thin(float[] XY, bool[] pixels0, int width, int height)
		{
			this.width = width;
			this.height = height;
			this.pixels0 = pixels0;
			this.XY = XY;
			pixels = new bool[width*height];
			Compute();
		}
		//-------------------------------------------------------------
		public void Dispose()
		{
			pixels = null;
			p = null;
			xp=null;
			yp=null;
		}
		//-------------------------------------------------------------
		public unsafe void Compute()
		{
			// The input array stays as given; only pixels is thinned.
			fixed(bool* pixels0Pointer=this.pixels0, pixelsPointer=this.pixels)
			{
				bool* sourcePointer = pixels0Pointer;
				bool* targetPointer = pixelsPointer;
				for(int i=0; i<width*height; i++)
				{
					*targetPointer=*sourcePointer;
					targetPointer++;
					sourcePointer++;
				}
			}

			Stack stack = new Stack();
			int position=0;
			fixed(bool* pixelsPointer_base=this.pixels)
			{
				fixed(float* XYPointer=XY)
				{
					fixed(ushort* pPointer=p)
					{
						fixed(short* xpPointer=xp, ypPointer=yp)
						{
							bool* pixelsPointer = pixelsPointer_base;
							// Each push goes to a neighbour with strictly lower XY, so chains end;
							// the loop stops once position passes the end with the stack empty.
							for(;position<width*height || stack.Count>0;)
							{
								if(stack.Count>0)
								{
									int currentPosition = (int)stack.Pop();
									bool removalCandidate = RemovalCandidate(currentPosition, pixelsPointer_base, pPointer, xpPointer, ypPointer);
									if(removalCandidate)
									{
										int candidatePosition = BetterRemovalCandidate(currentPosition, pixelsPointer_base, XYPointer, pPointer, xpPointer, ypPointer);
										if(candidatePosition==currentPosition)
											pixelsPointer_base[currentPosition] = false;
										else
										{
											// The current pixel goes back under its weaker
											// neighbour, so it is checked again after that one.
											stack.Push(currentPosition);
											stack.Push(candidatePosition);
										}
									}
								}
								else
								{
									if(*pixelsPointer)
									{
										bool removalCandidate = RemovalCandidate(position, pixelsPointer_base, pPointer, xpPointer, ypPointer);
										if(removalCandidate)
										{
											int candidatePosition = BetterRemovalCandidate(position, pixelsPointer_base, XYPointer, pPointer, xpPointer, ypPointer);
											if(candidatePosition==position)
											{
												*pixelsPointer = false;
												pixelsPointer++;
												position++;
											}
											else
											{
												// position stays put, so this pixel is tested again
												// once the stack empties.
												stack.Push(candidatePosition);
											}
										}
										else
										{
											pixelsPointer++;
											position++;
										}
									}
									else
									{
										pixelsPointer++;
										position++;
									}
								}
							}
						}
					}
				}
			}
		}
		//-------------------------------------------------------------------------------
		public unsafe bool RemovalCandidate(int position, bool* pixelsPointer, ushort* pPointer, short* xpPointer, short* ypPointer)
		{
			// Neighbours off the grid count as set.
			int y = position/width;
			int x = position%width;

			ushort* p1=pPointer;
			short* xp1=xpPointer, yp1=ypPointer;
			
			for(int i=0; i<8; i++, p1++, xp1++, yp1++)
			{
				if(x + (*xp1) < 0 || x + (*xp1) > width-1 || y + *yp1 < 0 || (y + *yp1) > height-1)
					*p1 = 1;
				else if(*(pixelsPointer+x+*xp1+(y+*yp1)*width))
					*p1 = 1;
				else
					*p1 = 0;
			}

			ushort num1 = 0;
			ushort num2 = 0;
			p1=pPointer;

			// num1 counts set neighbours, and num2 counts empty-to-set steps around the ring. An
			// empty diagonal between two set side neighbours is skipped, since those two touch.
			// Removal needs 2 to 6 set neighbours and exactly one step, so ends and joining pixels
			// stay. With only left and right set, steps at 3 and 7 give num2 2.
			for(int i=0; i<8; i++, p1++)
			{
				if(*p1==1)
					num1++;
				else if(*p1==0 && pPointer[(i+1)%8]==1 && (i%2==0 || pPointer[(i+7)%8]==0))
					num2++;
			}
			return (num1>=2 && num1<=6 && num2==1);
		}
		//-------------------------------------------------------------------------------
		public unsafe int BetterRemovalCandidate(int position, bool* pixelsPointer, float* XYPointer, ushort* pPointer, short* xpPointer, short* ypPointer)
		{
			int y = position/width;
			int x = position%width;
			
			short* xp1=xpPointer, yp1=ypPointer;
			// Returns the first neighbour in ring order that is set, weaker in XY and itself
			// removable, not necessarily the weakest; position if none.
			for(int i=0; i<8; i++, xp1++, yp1++)
			{
				if(x+*xp1>=0 && x+*xp1<=width-1 && y+*yp1>=0 && (y+*yp1)<=height-1 &&
					*(pixelsPointer+x+*xp1+(y+*yp1)*width) &&
					*(XYPointer+x+*xp1+width*(y+*yp1))<XYPointer[position] &&
					RemovalCandidate(x+*xp1+(y+*yp1)*width, pixelsPointer, pPointer, xpPointer, ypPointer))
				{
					return x+*xp1+(y+*yp1)*width;
				}
			}
			return position;
		}
		//-------------------------------------------------------------------------------
	}
}
