/*
 * Holds the ordered cells of one scaled line; Outline fills it through AddPixel and reads pixels
 * by position, taking the first and last entries as the line's ends.
 */
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;

namespace Sketcher
{
	public class OutlineLine
	{
		public ArrayList pixels = new ArrayList();
		//-------------------------------------------------------------
		public void AddPixel(OutlinePixel pixel)
		{
			pixels.Add(pixel);
		}
		//-------------------------------------------------------------
		public void Dispose()
		{
			pixels.Clear();
		}
		//-------------------------------------------------------------
		public void Smooth()
		{
		}
		//-------------------------------------------------------------
	}
}
