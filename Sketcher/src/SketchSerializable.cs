/*
 * Captures a Sketch's threshold, size, sigma and lines in serializable form, which the Sketch
 * constructor taking it reads back. The gradient and thinning data are not kept.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Sketcher
{
	[Serializable]
	public class SketchSerializable
	{
		public float threshold;
		public HysteresisSerializable hysteresis = null;
		public int width=0, height=0;
		public float sigma=0;
		//-------------------------------------------------------------
		public SketchSerializable(Sketch sketch)
		{
			threshold = sketch.threshold;
			width = sketch.width;
			height = sketch.height;
			sigma = sketch.sigma;
			hysteresis = new HysteresisSerializable(sketch.hysteresis);
		}
		//-------------------------------------------------------------
		public void Dispose()
		{
		}
		//-------------------------------------------------------------
	}
}
