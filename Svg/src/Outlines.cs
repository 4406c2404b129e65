using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sketcher;

namespace Svg
{
	/// <summary>
	/// The sketch's lines projected onto the pyramid grid, one Outline per line that has included
	/// cells.
	/// </summary>
	public class Outlines
	{
		public ArrayList list = new ArrayList();

		public Outlines(Sketcher.Outline outline)
		{
			foreach (OutlineLine line in outline.lines)
			{
				foreach (OutlinePixel pixel in line.pixels)
				{
					if (pixel.included)
					{
						list.Add(new Outline(line));
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// A path through the centres of a line's included cells; excluded cells break it into
	/// separate figures.
	/// </summary>
	public class Outline
	{
		public GraphicsPath path = new GraphicsPath();

		public Outline(OutlineLine line)
		{
			ArrayList run = new ArrayList();
			foreach (OutlinePixel pixel in line.pixels)
			{
				if (pixel.included)
					run.Add(new PointF(pixel.x + 0.5f, pixel.y + 0.5f));
				else
					AddRun(run);
			}
			AddRun(run);
		}

		private void AddRun(ArrayList run)
		{
			if (run.Count > 0)
			{
				path.StartFigure();
				path.AddLines((PointF[])run.ToArray(typeof(PointF)));
				run.Clear();
			}
		}
	}
}
