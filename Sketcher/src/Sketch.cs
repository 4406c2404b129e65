/*
 * Turns a photo into edge lines and rescaled outlines. The photo constructor makes grey values and
 * runs Gaussian, Gradient, NMS and Thin in turn, each fed by the one before. Make then builds
 * Hysteresis lines from the thinned pixels and the XY array. Scale maps those lines onto a new
 * grid as an Outline. A sketch loaded from SketchSerializable has lines, size, sigma and
 * threshold, but none of the processing stages.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;


namespace Sketcher
{
	public class Sketch
	{
		private float maxSigma = 3.0f;
		private float minSigma = 0.4f;
		public float threshold;
		public Hysteresis hysteresis = null;
		public Gradient gradient = null;
		public Thin thin = null;
		public int width=0, height=0;
		private ushort[] pixels=null;
		public float sigma = 0;
		private Gaussian gaussian = null;
		private NMS nms = null;
		//-------------------------------------------------------------
		public Sketch(SketchSerializable sketchSerializable)
		{
			this.threshold = sketchSerializable.threshold;
			this.hysteresis = new Hysteresis(sketchSerializable.hysteresis);
			this.gradient = null;
			this.thin = null;
			this.width = sketchSerializable.width;
			this.height = sketchSerializable.height;
			this.sigma = sketchSerializable.sigma;
		}
		//-------------------------------------------------------------
		public Sketch(Bitmap photo)
		{
			width = photo.Width;
			height = photo.Height;
			pixels = GetPixels(photo, width, height);
			// Grows with image size, clamped to 0.4..3.0: 1000 by 800 gives 1.8; 200 by 100 gives
			// 0.3, raised to 0.4.
			sigma = (float)Math.Max(minSigma, Math.Min(maxSigma,0.001*(width+height)));

			gaussian = new Gaussian(pixels, width, height, sigma);
			gradient = new Gradient(gaussian.smoothValue, width, height);
			nms = new NMS(gradient.X, gradient.Y, gradient.XY, width, height);
			thin = new Thin(gradient.XY, nms.edges, width, height);
		}
		//-------------------------------------------------------------
		public void Dispose()
		{
			pixels = null;
			if(hysteresis!=null)
			{
				hysteresis.Dispose();
				hysteresis=null;
			}
			if(gradient!=null)
			{
				gradient.Dispose();
				gradient=null;
			}
			if(thin!=null)
			{
				thin.Dispose();
				thin = null;
			}
			if(gaussian!=null)
			{
				gaussian.Dispose();
				gaussian = null;
			}
			if(nms!=null)
			{
				nms.Dispose();
				nms = null;
			}
		}
		//-------------------------------------------------------------
		public float GetInitialThreshold(float threshold0)
		{
			float initialThreshold = threshold0;
			float sigmaConstant = 1.0f/(sigma*2.50663f);

			// Without the processing stages, as after loading, threshold0 comes back unchanged.
			if(thin!=null && thin.pixels!=null && gradient!=null && gradient.XY!=null)
			{
				hysteresis = new Hysteresis(thin.pixels, gradient.XY, width, height, 0, 0, false);

				int count = 0;
				float strength = 0;
				for(int i=0; i<hysteresis.lines.Count; i++)
				{
					Line line = (Line)hysteresis.lines[i];
					// threshold0 also acts as the minimum pixel count a line needs to be measured.
					if(line.pixels.Count>=initialThreshold)
					{
						strength+=line.strength;
						count+=line.pixels.Count;
					}
				}
				if(count>0)
				{
					// Mean strength per pixel, divided by sigmaConstant so that Make's
					// multiplication brings it back. With strength 600 over 200 pixels and sigma
					// 2, the result is about 15.04, and Make(15.04) uses high 3 and low 1.5.
					initialThreshold = strength/count;
					initialThreshold/=sigmaConstant;
				}
				// Leaves the field null; Make builds the lines Scale and SketchSerializable read.
				hysteresis.Dispose();
				hysteresis=null;
			}
			return initialThreshold;
		}
		//-------------------------------------------------------------
		public unsafe ushort[] GetPixels(Bitmap photo, int width, int height)
		{
			ushort[] pixels = new ushort[width*height];
			short shift = 3;

			Bitmap bitmap = new Bitmap(width,height);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.DrawImage(photo, 
				new Rectangle(0,0,width,height),
				new Rectangle(0,0,photo.Width,photo.Height),
				GraphicsUnit.Pixel);
			// Format24bppRgb gives three bytes per pixel in blue, green, red order, with Stride
			// bytes per row.
			BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height),
				ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

			byte* ptr = (byte*)(void*)bitmapData.Scan0;
			int stride = bitmapData.Stride;
			int id=0;
			for(int y=0; y<height; y++)
			{
				for(int x=0; x<width; x++)
				{
					// Weighted grey, truncated: red 200, green 100, blue 50 give 124.5, stored as
					// 124.
					pixels[id] = (ushort)(ptr[2+x*shift+y*stride]*0.3+ptr[1+x*shift+y*stride]*0.59+ptr[0+x*shift+y*stride]*0.11);
					id++;
				}
			}

			bitmap.UnlockBits(bitmapData);
			bitmap.Dispose();
			graphics.Dispose();

			return pixels;
		}
		//-------------------------------------------------------------
		public void Make(float threshold)
		{
			//threshold is the mean value strength of found lines
			this.threshold = threshold;
			float sigmaConstant = 1.0f/(sigma*2.50663f);
			hysteresis = new Hysteresis(thin.pixels, gradient.XY, width, height, sigmaConstant*threshold/2, sigmaConstant*threshold, true);
		}
		//-------------------------------------------------------------
		public Outline Scale(int width, int height)
		{
			Outline outline = new Outline(hysteresis, this.width, this.height, width, height);
			return outline;
		}
		//-------------------------------------------------------------
	}
}
