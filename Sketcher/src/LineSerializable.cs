/*
 * Stores one line's pixels and strength in serializable form.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace Sketcher
{
	[Serializable]
	public class LineSerializable
	{
		public ArrayList pixels = null;
		public float strength=0;
		//-------------------------------------------------------------
		public LineSerializable(Line line)
		{
			// Clone makes a separate list, so later adds or removals on the Line's list don't
			// reach this copy.
			pixels = (ArrayList)line.pixels.Clone();
			strength = line.strength;
		}
		//-------------------------------------------------------------
	}
}
