/*
 * Copies a Hysteresis into serializable form. It keeps the size and edgeLength, and converts each
 * of its lines to a LineSerializable in the same order, so the stored list holds no Line objects.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;

namespace Sketcher
{
	[Serializable]
	public class HysteresisSerializable
	{
		public ArrayList lines = null;
		public int edgeLength=0;
		public int width=0, height=0;
		//-------------------------------------------------------------
		public HysteresisSerializable(Hysteresis hysteresis)
		{
			this.width = hysteresis.width;
			this.height = hysteresis.height;
			this.edgeLength = hysteresis.edgeLength;
			lines = new ArrayList();
			for(int i=0; i<hysteresis.lines.Count; i++)
			{
				LineSerializable line = new LineSerializable((Line)hysteresis.lines[i]);
				this.lines.Add(line);
			}
		}
		//-------------------------------------------------------------
	}
}
