/*
 * Models a bubble whose width and height are fractions of a parent area and draws it by scaling a
 * Shape outline to parent pixels. Draw takes a scaled clone of the outline from GetPath and fills
 * it with white or a Colorer texture. It outlines the path unless the fill type is NoOutlines,
 * then centres the text in the scaled text rectangle. Scale caches a path, region and text
 * rectangle at the origin, and SetShape clears that cache. BubbleSerializable copies the fields
 * for serialization, and the matching Bubble constructor restores them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

using Coloring;

namespace Bubbler
{
	public class Bubble
	{	
		/// <summary>
		/// Static, so one fill type is shared by every bubble, and deserializing any bubble changes
		/// it for all.
		/// </summary>
		public static Colorer.FillType fillType;
		
		public Shape.Letter letter;
	
		/// <summary>
		/// Width and height are multiplied by the parent dimensions, so a width of 0.25 in an
		/// 800-pixel parent covers 200 pixels.
		/// </summary>
		public float x,y,width,height;
		
		public string text;
		public Font font;
		
		private Shape shape;
		
		public Region scaledRegion;
		public GraphicsPath scaledPath;
		public RectangleF scaledTextRectangle;
		
		/// <summary>
		/// Scale factors from the last cache rebuild in Scale; SetShape zeroes them.
		/// </summary>
		private float scalex, scaley;
		
		public Bubble()
		{
			x = 0.30f;
			y = 0.30f;
			width = 0.25f;
			height = 0.25f;

			text = "";
		}
		
		public Bubble(BubbleSerializable bubbleSerializable)
		{
			// Assigning the static field changes the fill type for every existing bubble.
			fillType = bubbleSerializable.fillType;
			
			x = bubbleSerializable.x;
			y = bubbleSerializable.y;
			width = bubbleSerializable.width;
			height = bubbleSerializable.height;
			
			text = bubbleSerializable.text;
			font = bubbleSerializable.font;
		
			// Builds the shape before any drawing or scaling, because those read shape.path.
			SetShape(bubbleSerializable.letter);
		}
		
		public void Dispose()
		{
			if(shape != null)
			{
				shape.Dispose();
			}
		}
		
		public void  Draw(Graphics g, float zoom, float locationx, float locationy, int parentWidth, int parentHeight)
		{
			// GetPath returns a new clone owned here; it is disposed after the outline is drawn.
			GraphicsPath path = GetPath(locationx,locationy,parentWidth,parentHeight);

			g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
			
			Brush brush = new SolidBrush(Color.White);

	        Bitmap texture = null;
	        if (fillType == Colorer.FillType.Sponge ||
	            fillType == Colorer.FillType.Crayon ||
	            fillType == Colorer.FillType.Canvas)
	        {
	            // The texture is sized to the scaled outline's bounds, rounded up so the fill
	            // covers fractional edges; the brush is moved to the bounds' corner, so the
	            // pattern tiles from the bubble rather than from the page origin.
	            texture = Colorer.BubbleTexture((int) Math.Ceiling(path.GetBounds().Width),
	                                            (int) Math.Ceiling(path.GetBounds().Height),
	                                            fillType);
	            // The white brush is released before the texture brush replaces it.
	            brush.Dispose();
	            TextureBrush textureBrush = new TextureBrush(texture);
	            textureBrush.TranslateTransform(path.GetBounds().X, path.GetBounds().Y);
	            brush = textureBrush;
	        }
			g.FillPath(brush,path);
			brush.Dispose();
	        if (texture != null)
	            texture.Dispose();

			if(fillType != Colorer.FillType.NoOutlines)
			{
				// Outline width grows with zoom, like the font size below.
				Pen pen = new Pen(Color.Black, zoom * Shape.borderWidth);
				pen.LineJoin = LineJoin.Round;
				g.DrawPath(pen,path);
				pen.Dispose();
			}
			path.Dispose();
			
			brush = new SolidBrush(Color.Black);
				
			RectangleF textRectangle = GetTextRectangle(locationx,locationy,parentWidth,parentHeight);
			
			Font tempfont = new Font(font.FontFamily, zoom * font.Size, font.Style);
			
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			
			// Centre alignment on the rectangle's midpoint centres the text there, but the text is
			// not clipped or wrapped to the rectangle.
			g.DrawString(text,tempfont,brush,
			             new PointF(textRectangle.X + textRectangle.Width/2.0f, textRectangle.Y + textRectangle.Height/2.0f),
			             format);
			
			
			brush.Dispose();
			tempfont.Dispose();
			
			format.Dispose();
		}
		
		public GraphicsPath  GetPath(float locationx, float locationy, float parentWidth, float parentHeight)
		{
			float scalex;
			float scaley;

			// With parent width 800, width 0.25 and shape bounds 100 wide, scalex is 800 * 0.25 /
			// 100 = 2.0.
			scalex = parentWidth * width / shape.path.GetBounds().Width;
			scaley = parentHeight * height / shape.path.GetBounds().Height;

			GraphicsPath p = (GraphicsPath) shape.path.Clone();
			
			Matrix m = new Matrix();
			// Matrix calls prepend by default, so points are scaled first and then translated; the
			// location offset stays in unscaled pixels.
			m.Translate(locationx,locationy);
			m.Scale(scalex, scaley);
			p.Transform(m);
			m.Dispose();
			
			return p;
		}
		
	public RectangleF  GetTextRectangle(float locationx, float locationy, float parentWidth, float parentHeight)
	{
		float scalex;
		float scaley;
			
		scalex = parentWidth * width / shape.path.GetBounds().Width;
		scaley = parentHeight * height / shape.path.GetBounds().Height;

		// Uses the same factors as GetPath, so the text area stays aligned with the scaled
		// outline.
		RectangleF textRectangle = new RectangleF(shape.textRectangle.X * scalex + locationx,
		                                          shape.textRectangle.Y * scaley + locationy,
		                                          shape.textRectangle.Width * scalex,
		                                          shape.textRectangle.Height * scaley);
		
		return textRectangle;
	}
	
	public void Scale(int parentWidth, int parentHeight)
	{
		float scalex, scaley;
		
		scalex = parentWidth * width / shape.path.GetBounds().Width;
		scaley = parentHeight * height / shape.path.GetBounds().Height;
		
			// The cache is rebuilt only when it is empty or a scale factor changed by more than
			// 1e-6.
			if(scaledPath == null || scaledRegion == null || 
			    (Math.Abs(scalex - this.scalex) > 1e-06 || Math.Abs(scaley - this.scaley) > 1e-06) )
			{
				this.scalex = scalex;
				this.scaley = scaley;
				
				if(scaledPath != null)
				{
					scaledPath.Dispose();
				}
				// Cached at origin 0,0, so users of scaledPath and scaledRegion must add the
				// bubble's location themselves.
				scaledPath = GetPath(0,0,parentWidth,parentHeight);
				
				if(scaledRegion != null)
				{
					scaledRegion.Dispose();
				}
				scaledRegion = new Region(scaledPath);

				this.scaledTextRectangle = GetTextRectangle(0, 0, parentWidth, parentHeight); 
				
			}

		}
		
		public void SetShape(Shape.Letter letter)
		{
			this.letter = letter;
			if(shape != null)
				shape.Dispose();
			shape = new Shape(letter);
			if(scaledPath != null)
				scaledPath.Dispose();
			// Nulling the cache and zeroing the factors forces the next Scale to rebuild from the
			// new shape.
			scaledPath = null;
			if(scaledRegion != null)
				scaledRegion.Dispose();
			scaledRegion = null;
			scalex = 0;
			scaley = 0;
		}
		
	}
	
	[Serializable]
	public class BubbleSerializable
	{
		/// <summary>
		/// The initializer copies the static fill type when the object is created, not when it is
		/// written.
		/// </summary>
		public Colorer.FillType fillType = Bubble.fillType;
		
		public float x, y, width, height;
		
		public Shape.Letter letter;
	
		public string text;
		public Font font;
		
		public BubbleSerializable(Bubble bubble)
		{
			x = bubble.x;
			y = bubble.y;
			width = bubble.width;
			height = bubble.height;
			
			text = bubble.text;
			font = bubble.font;
			letter = bubble.letter;
		}
	}
}
