/*
 * Builds a still SVG image as an XmlDocument. The constructor creates an svg root holding three g
 * groups, for colors, outlines and bubbles. AddData fills those groups from the fill, outline and
 * bubble data and scales each group from pyramid size to output size. ToFile then saves the
 * document.
 */
using System.Collections;
using System.Xml;
using Coloring;
using Segmentation;
using Bubbler;

namespace Svg
{
	public class StillSvg
	{
		private XmlDocument xml;
		private XmlWriter xmlWriter;
		private XmlNode svgNode, colorsNode, outlinesNode, bubblesNode;
		private Outlines outlines;
		private Fills fills;
		private ArrayList bubbles = new ArrayList();
		private int width, height;
		private float brightness;

		public StillSvg(int width, int height, float brightness)
		{
			this.width = width;
			this.height = height;
			this.brightness = brightness;

			xml = new XmlDocument();
			xmlWriter = new XmlWriter(xml);
			svgNode = xmlWriter.AddHeader(false);

			// The groups are appended in colors, outlines, bubbles order, so SVG paints the fills
			// beneath the outlines and the bubbles on top.
			for (int i = 0; i <= 2; i++)
			{
				XmlNode child = xml.CreateElement("g");
				xml.GetElementsByTagName("svg")[0].AppendChild(child);
			}
			svgNode = xml.GetElementsByTagName("svg")[0];
			colorsNode = xml.GetElementsByTagName("g")[0];
			outlinesNode = xml.GetElementsByTagName("g")[1];
			bubblesNode = xml.GetElementsByTagName("g")[2];

			xmlWriter.AddSize(width, height, svgNode);
		}

		public void AddData(Outlines outlines, Fills fills, ArrayList bubbles, int pyrWidth, int pyrHeight)
		{
			this.outlines = outlines;
			this.fills = fills;
			this.bubbles = bubbles;

			// Calculate ratios
			float xRatio = (float)this.width / (float)pyrWidth;
			// Example: width 640 and pyrWidth 160 give xRatio 4. Float division by a zero pyramid
			// size yields infinity rather than throwing.
			float yRatio = (float)this.height / (float)pyrHeight;

			// Add outlines
			xmlWriter.AddOutlines(outlines, outlinesNode);
			// Add colors
			xmlWriter.AddColors(fills, brightness, 1f, colorsNode);
			// Add bubbles
			xmlWriter.AddBubbles(bubbles, pyrWidth, pyrHeight, bubblesNode);

			// Scale everything
			xmlWriter.SetScale(xRatio, yRatio, outlinesNode);
			xmlWriter.SetScale(xRatio, yRatio, colorsNode);
			xmlWriter.SetScale(xRatio, yRatio, bubblesNode);
		}

		public void ToFile(string fileName)
		{
			// A null or empty name skips saving silently.
			if (fileName != null && fileName != "")
			{
				xmlWriter.GetXml().Save(fileName);
			}
		}
	}
}
