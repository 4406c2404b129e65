/*
 * One grid cell of a scaled line; start and stop index the first and last source pixels that fell
 * in it.
 */
using System.Windows.Forms;

namespace Sketcher
{
	public class OutlinePixel
	{
		public bool included = false;
		public int x, y;
		public int start, stop;
		//-------------------------------------------------------------
		public OutlinePixel(int x, int y)
		{
			this.x = x;
			this.y = y;
			this.included = true;
		}
		//-------------------------------------------------------------
	}
}
