/*
 * Represents a set of pyramid pixels, possibly from several levels, as one segment with an
 * area-weighted mean colour. It stamps its id into pyramid.pixelGroup for every node and, for
 * nodes above level 0, for all their descendants reached through pixelChild and pixelSib. Update
 * repeats the stamping and sets current; Void stamps -1 and clears it.
 */
using System;
using System.Collections;

namespace Segmentation
{
	public class Group
	{
		public bool current;
		public int groupArea;
		public float groupValue0, groupValue1, groupValue2;
		private int height;
		public int id;
		public ArrayList nodes;
		private Pyramid pyramid;
		private int width;
		
		public Group(Pyramid pyramid, ArrayList nodes)
		{
			this.pyramid = pyramid;
			// The id equals the number of groups the pyramid holds when this one is made.
			id = pyramid.groups.Count;
			this.nodes = nodes;
			width = pyramid.width;
			height = pyramid.height;
			
			int ptrLevelOffset = pyramid.pixelLevelOffset[1];
			
			groupValue0 = 0;
			groupValue1 = 0;
			groupValue2 = 0;
			groupArea = 0;
			int pixel;
			int area;
			for(int i = 0; i < nodes.Count; ++i)
			{
				pixel = (int)nodes[i];
				area = pyramid.pixelArea[pixel];
				groupValue0 += pyramid.pixelValue[3*pixel] * area;
				groupValue1 += pyramid.pixelValue[3*pixel+1] * area;
				groupValue2 += pyramid.pixelValue[3*pixel+2] * area;
				groupArea += area;
			}
			
			// An empty or zero-area group keeps a mean of 0. Example: areas 1 and 3 with values
			// 100 and 200 give (100+600)/4 = 175.
			if(groupArea > 0)
			{
				groupValue0 /= groupArea;
				groupValue1 /= groupArea;
				groupValue2 /= groupArea;
			}
			
			Stack stk;
			int ptr;
			for(int i = 0; i < nodes.Count; ++i)
			{
				pyramid.pixelGroup[(int)nodes[i]] = id;
				
				// Level-0 pixels lie below pixelLevelOffset[1] and have no children, so only
				// higher nodes are expanded.
				if((int)nodes[i] >= ptrLevelOffset)
				{
					stk = new Stack();
					stk.Push(pyramid.pixelChild[(int)nodes[i]]);
					
					// Depth-first walk: each popped pixel pushes its next sibling and, when above
					// level 0, its first child, reaching the node's whole subtree.
					while(stk.Count > 0)
					{
						ptr = (int)stk.Pop();
						pyramid.pixelGroup[ptr] = id;
						
						if(pyramid.pixelSib[ptr] != -1)
						{
							stk.Push(pyramid.pixelSib[ptr]);
						}
						if(ptr >= ptrLevelOffset)
						{
							stk.Push(pyramid.pixelChild[ptr]);
						}
					}
				}
			}
			
			current = true;
		}

		/// <summary>
		/// Clears the list passed to the constructor, which any caller holding it also sees, and
		/// drops the references.
		/// </summary>
		public void Dispose()
		{
			nodes.Clear();
			nodes = null;
			pyramid = null;
		}
		
		public void Update()
		{
			int ptrLevelOffset = pyramid.pixelLevelOffset[1];

			Stack stk;
			int ptr;
			for(int i = 0; i < nodes.Count; ++i)
			{
				pyramid.pixelGroup[(int)nodes[i]] = id;
				
				if((int)nodes[i] >= ptrLevelOffset)
				{
					stk = new Stack();
					stk.Push(pyramid.pixelChild[(int)nodes[i]]);
					
					while(stk.Count > 0)
					{
						ptr = (int)stk.Pop();
						pyramid.pixelGroup[ptr] = id;
						
						if(pyramid.pixelSib[ptr] != -1)
						{
							stk.Push(pyramid.pixelSib[ptr]);
						}
						if(ptr >= ptrLevelOffset)
						{
							stk.Push(pyramid.pixelChild[ptr]);
						}
					}
				}
			}
			
			current = true;
		}	
		
		/// <summary>
		/// Undoes the stamping with -1 over the same nodes and subtrees.
		/// </summary>
		public void Void()
		{
			int ptrLevelOffset = pyramid.pixelLevelOffset[1];

			Stack stk;
			int ptr;
			for(int i = 0; i < nodes.Count; ++i)
			{
				pyramid.pixelGroup[(int)nodes[i]] = -1;
				
				if((int)nodes[i] >= ptrLevelOffset)
				{
					stk = new Stack();
					stk.Push(pyramid.pixelChild[(int)nodes[i]]);
					
					while(stk.Count > 0)
					{
						ptr = (int)stk.Pop();
						pyramid.pixelGroup[ptr] = -1;
						
						if(pyramid.pixelSib[ptr] != -1)
						{
							stk.Push(pyramid.pixelSib[ptr]);
						}
						if(ptr >= ptrLevelOffset)
						{
							stk.Push(pyramid.pixelChild[ptr]);
						}
					}
				}
			}
			
			current = false;
		}
	}
}
