using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using Segmentation;

namespace Svg
{
	/// <summary>
	/// The colour regions of a pyramid, one Fill per current group, in pyramid coordinates.
	/// </summary>
	public class Fills
	{
		public ArrayList list = new ArrayList();
		public int width, height;

		public Fills(Pyramid pyramid)
		{
			width = pyramid.width;
			height = pyramid.height;

			// Gives every border piece its vectorised form.
			new Vectorizer(pyramid.borders);

			foreach (Group group in pyramid.groups)
			{
				if (group.current)
					list.Add(new Fill(group, (Border)pyramid.borders.borders[group.id]));
			}
		}
	}

	/// <summary>
	/// One colour region: path holds its outer contours, holes one path per inner contour. The
	/// paths are flattened, because XmlWriter writes their points as straight segments.
	/// </summary>
	public class Fill
	{
		public Group group;
		public GraphicsPath path = new GraphicsPath();
		public GraphicsPath[] holes;
		public PointF center;

		public Fill(Group group, Border border)
		{
			this.group = group;
			ArrayList holeList = new ArrayList();

			foreach (Assembly assembly in border.assemblies)
			{
				GraphicsPath contour = assembly.external ? path : new GraphicsPath();
				contour.StartFigure();
				foreach (Piece piece in assembly.pieces)
				{
					// A borrowed piece is walked from last to first, as Border.Compute does. A
					// piece along the image frame (nothing on its left) joins exact corners, which
					// its vectorised curve would cut, so it is kept as it is.
					bool backwards = piece.rightGroupId != group.id;
					ArrayList elements = new ArrayList();
					if (piece.leftGroupId == -1)
						elements.Add(new VecElement(VecElementType.Edge, System.Array.ConvertAll(piece.pixels, p => (PointF)p)));
					else
						elements.AddRange(piece.vecPiece.elements);
					if (backwards) elements.Reverse();

					foreach (VecElement element in elements)
					{
						PointF[] points = (PointF[])element.pixels.Clone();
						if (backwards) System.Array.Reverse(points);

						if (element.type == VecElementType.Bezier)
							contour.AddBezier(points[0], points[1], points[2], points[3]);
						else
							contour.AddLines(points);
					}
				}
				contour.CloseFigure();
				if (!assembly.external)
				{
					contour.Flatten();
					holeList.Add(contour);
				}
			}
			path.Flatten();
			holes = (GraphicsPath[])holeList.ToArray(typeof(GraphicsPath));

			RectangleF bounds = path.GetBounds();
			center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
		}
	}
}
