/*
 * Builds an animated SVG document inside an XmlDocument: a root with an optional embedded script,
 * black outlines drawn one after another, colour regions that fade in while a pen figure moves to
 * them, speech bubbles, growing text lines and a final end marker. Each Add method appends
 * elements under a parent node supplied by the caller. The animation elements start one another
 * through SMIL begin values built from ids such as outlineAnimationN, colorPenMoveN,
 * colorAnimationN, bubbleSet and textSetN, so the ids one method writes must match those another
 * method refers to. The Change methods find those elements again by tag, class or id and rewrite
 * them in place.
 */
using Bubbler;
using Coloring;
using Svg;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Svg {
  /// <summary>
  /// Holds one XmlDocument and creates every element and attribute through it. The parent nodes
  /// passed to the methods must belong to this same document, because AppendChild throws
  /// ArgumentException for a node created by a different document.
  /// </summary>
  class XmlWriter {

    // ===============================================
    // atribuicoes de membros
    // ===============================================

    private NumberFormatInfo numberFormat;
    /// <summary>
    /// Every method creates its nodes with this document. The Change methods return false when it
    /// is null, but the Add methods use it without checking.
    /// </summary>
    private XmlDocument xml;

    // ===============================================
    // construtor
    // ===============================================

    public XmlWriter(XmlDocument xml) {
      // The document is kept by reference, so every later edit shows up in the caller's document
      // and in what GetXml returns.
      this.xml = xml;
      // A new NumberFormatInfo does not depend on the current culture. The two settings below pin
      // the decimal separator to '.' and drop grouping, so coordinates and durations print the
      // same on any machine.
      this.numberFormat = new NumberFormatInfo();
      this.numberFormat.NumberDecimalSeparator = ".";
      // With an empty group separator, F2 formatting turns 1234.5 into "1234.50" with no thousands
      // mark inside SVG numbers.
      this.numberFormat.NumberGroupSeparator = "";
    }

    // ===============================================
    // adiciona bolhas
    // ===============================================

    public int AddBubbles(ArrayList bubbles, int width, int height, XmlNode bubblesNode) {
      // The count is taken before the loop and returned unchanged. The return value is therefore
      // the number of bubbles, not the number of elements added: each bubble adds one path plus
      // one text element per non-empty line.
      int bubblesCount = bubbles.Count;
      // foreach casts each item to Bubble, so any other type in the list raises
      // InvalidCastException.
      foreach (Bubble bubble in bubbles) {
        // Paths are appended without ids. AddBubblesAnimation later finds them only by tag name
        // and position under bubblesNode.
        XmlNode node = this.xml.CreateElement("path");
        XmlAttribute attribute;
        attribute = this.xml.CreateAttribute("class");
        // Every bubble gets the same white fill and one-unit black stroke. The class bubblePath is
        // not used by any selector in this class.
        attribute.Value = "bubblePath";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("fill");
        attribute.Value = "#ffffff";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("stroke");
        attribute.Value = "#000000";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("stroke-width");
        attribute.Value = "1";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("d");

        // The d string is built from the flattened points of the bubble outline. The first point
        // opens with M and each later one adds an L segment; no closing z is written.
        string data = "";
        // Bubble x and y are fractions of the canvas, so they are scaled by width and height
        // before GetPath. For example, x 0.25 on a 400-wide canvas anchors the bubble at 100.
        PointF[] points = bubble.GetPath(bubble.x * width, bubble.y * height, width, height).PathPoints;
        int pointsCount = points.GetLength(0);
        for (int i = 0; i < pointsCount; i++) {
          PointF point = points[i];
          // Coordinates are rounded to whole units and printed with F0. A point (12.6, 7.4)
          // becomes "M13,7"; a next point (20.5, 7.4) becomes "L20,7", because Math.Round rounds
          // halves to even.
          data += (i == 0 ? "M" : "L")
            + Math.Round(point.X, 0).ToString("F0", this.numberFormat) + ","
            + Math.Round(point.Y, 0).ToString("F0", this.numberFormat);
        }
        // The string is built by repeated concatenation, so building time grows with the square of
        // the point count for long outlines.
        attribute.Value = data;

        node.Attributes.Append(attribute);
        // The path is appended before its text lines, so in document order each bubble's shape is
        // painted under its text.
        bubblesNode.AppendChild(node);

        char[] lineBreaks = { '\n', '\r' };
        // Splitting on both characters with RemoveEmptyEntries treats "\r\n" as a single break and
        // drops blank lines. For example, "a\r\n\r\nb" yields two lines.
        string[] lines = bubble.text.Split(lineBreaks, StringSplitOptions.RemoveEmptyEntries);
        float textSize = bubble.font.Size;
        // The line pitch is 1.75 times the font size, in the same units as the size value.
        float deltaTextY = textSize * 1.75F;
        // The text rectangle comes from the same scaled anchor and canvas size as the path, so the
        // text stays inside the shape GetPath produced.
        RectangleF rectangleText = bubble.GetTextRectangle(bubble.x * width, bubble.y * height, width, height);

        for (int i = 0; i < lines.Length; i++) {
          node = this.xml.CreateElement("text");
          attribute = this.xml.CreateAttribute("class");
          attribute.Value = "bubbleText";
          node.Attributes.Append(attribute);
          // InnerText escapes markup characters, so a line such as "a<b" is stored as text rather
          // than parsed as XML.
          node.InnerText = lines[i];
          attribute = this.xml.CreateAttribute("x");
          // This is the horizontal centre of the text rectangle. With text-anchor middle, every
          // line is centred on this x.
          attribute.Value = (rectangleText.X + rectangleText.Width / 2).ToString("F2", this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("y");
          attribute.Value = (rectangleText.Y + rectangleText.Height / 2 + ((i - 0.5 * lines.Length) + 0.7) * deltaTextY).ToString("F2", this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("text-anchor");
          attribute.Value = "middle";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("dominant-baseline");
          attribute.Value = "central";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "#000000";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("stroke");
          attribute.Value = "none";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("font-size");
          // The size is written in points with two decimals; for example, 10 becomes "10.00pt".
          attribute.Value = textSize.ToString("F2", this.numberFormat) + "pt";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("font-family");
          // GetName(0) returns the family name in the neutral language, which the SVG renderer
          // must match against its own installed fonts.
          attribute.Value = bubble.font.FontFamily.GetName(0);
          node.Attributes.Append(attribute);
          bubblesNode.AppendChild(node);
        }
      }
      return bubblesCount;
    }

    // ===============================================
    // acrescenta animação de bolhas
    // ===============================================

    public void AddBubblesAnimation(int outlinesCount, int fillsCount, float bubblesDuration, XmlNode bubblesNode) {
      XmlAttribute attribute;
      XmlNode node, childNode;

      // pega último nodo
      int bubblesCount = 0;
      // Bubbles appear when the previous stage ends: after colorPenFinalMotion if any fills exist,
      // otherwise after the last outline animation, otherwise at 0s. For example, 3 outlines and
      // no fills give "outlineAnimation2.end".
      string begin = "0s";
      if (fillsCount > 0) {
        begin = "colorPenFinalMotion.end";
      } else if (outlinesCount > 0) {
        begin = "outlineAnimation"
          + (outlinesCount - 1).ToString(this.numberFormat)
          + ".end";
      }

      // animação de bolhas
      XmlNodeList bubblesPathNodes = bubblesNode.SelectNodes("path");
      // SelectNodes("path") matches only direct path children of bubblesNode, which is the layout
      // AddBubbles produces.
      if (bubblesPathNodes != null) {
        bubblesCount = bubblesPathNodes.Count;
      }
      // Each path starts hidden, and a set element switches it to visible at the shared begin
      // time. Because of fill freeze it stays visible afterwards, so dur only decides when the
      // set's end event fires.
      for (int i = 0; i < bubblesCount; i++) {
        node = bubblesPathNodes[i];
        attribute = this.xml.CreateAttribute("visibility");
        attribute.Value = "hidden";
        node.Attributes.Append(attribute);
        childNode = this.xml.CreateElement("set");
        attribute = this.xml.CreateAttribute("attributeName");
        attribute.Value = "visibility";
        childNode.Attributes.Append(attribute);
        // Only the first bubble's set gets the id bubbleSet. AddEnd waits on bubbleSet.end and
        // ChangeBubblesDuration edits this element. Since all bubble sets share begin and dur,
        // this one end stands for all of them.
        if (i == 0) {
          attribute = this.xml.CreateAttribute("id");
          attribute.Value = "bubbleSet";
          childNode.Attributes.Append(attribute);
        }
        attribute = this.xml.CreateAttribute("to");
        attribute.Value = "visible";
        childNode.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("dur");
        // The duration is written with two decimals and an "s" suffix; for example, 2.5 becomes
        // "2.50s".
        attribute.Value = bubblesDuration.ToString("F2", this.numberFormat) + "s";
        childNode.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("fill");
        attribute.Value = "freeze";
        childNode.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("begin");
        attribute.Value = begin;
        childNode.Attributes.Append(attribute);
        // The set is a child of the path it changes, so it needs no xlink:href to find its target.
        node.AppendChild(childNode);
      }

      // animação de textos
      XmlNodeList textNodes = bubblesNode.SelectNodes("text");
      if (textNodes != null) {
        // bubblesCount is reused here to hold the number of text children. The loop below
        // therefore covers every bubble text line, not the number of bubbles.
        bubblesCount = textNodes.Count;
      }
      // Text lines are hidden and switched to visible at the same begin as the paths. These set
      // elements get only attributeName, to and begin.
      for (int i = 0; i < bubblesCount; i++) {
        node = textNodes[i];
        attribute = this.xml.CreateAttribute("visibility");
        attribute.Value = "hidden";
        node.Attributes.Append(attribute);
        childNode = this.xml.CreateElement("set");
        attribute = this.xml.CreateAttribute("attributeName");
        attribute.Value = "visibility";
        childNode.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("to");
        attribute.Value = "visible";
        childNode.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("begin");
        attribute.Value = begin;
        childNode.Attributes.Append(attribute);
        node.AppendChild(childNode);
      }
    }

    // ===============================================
    // acrescenta cores
    // ===============================================

    public void AddColors(Fills fills, float brightness, float opacity, System.Xml.XmlNode colorsNode) {

      // se houver cores
      if (fills != null) {

        // para cada cor no array
        for (int i = 0; i < fills.list.Count; i++) {
          // Items are cast to Fill. The index i also names the path colorPath{i}, which
          // AddColorsAnimation targets by href, so the order of fills.list fixes both drawing and
          // animation order.
          Fill fill = (Fill)fills.list[i];

          // cria nodo
          string color = "none";
          // A fill without a group keeps fill and stroke "none". Otherwise the group values are
          // rounded and clamped to 0..255, because Color.FromArgb throws outside that range; for
          // example, 262.4 becomes 255 and -3 becomes 0.
          if (fill.group != null) {
            Color rgb = Colorer.Lab2RGB(Color.FromArgb(
              Math.Min(255, Math.Max(0, (int)Math.Round(fill.group.groupValue0))),
              Math.Min(255, Math.Max(0, (int)Math.Round(fill.group.groupValue1))),
              Math.Min(255, Math.Max(0, (int)Math.Round(fill.group.groupValue2)))
              ));
            // Each RGB channel goes through Colorer.Overlay against 255 with the brightness
            // factor. The adjusted colour is then converted back with RGB2Lab, because Lab2Hex
            // expects that form.
            int r = Colorer.Overlay(rgb.R, 255, brightness, false);
            int g = Colorer.Overlay(rgb.G, 255, brightness, false);
            int b = Colorer.Overlay(rgb.B, 255, brightness, false);
            Color lab = Colorer.RGB2Lab(Color.FromArgb(r, g, b));
            color = Lab2Hex(lab.R, lab.G, lab.B);
          }

          // atributos do nodo
          XmlNode node = this.xml.CreateElement("path");
          XmlAttribute attribute;
          attribute = this.xml.CreateAttribute("class");
          attribute.Value = "colorPath";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("id");
          // The id colorPath{i} is what the colorAnimation element and the stroke-width set point
          // at through xlink:href.
          attribute.Value = "colorPath" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill-opacity");
          // Exactly 0 and exactly 1 are written as integers; any other opacity uses two decimals,
          // so 0.333 gives "0.33".
          if (opacity == 0) {
            attribute.Value = "0";
          } else if (opacity == 1) {
            attribute.Value = "1";
          } else {
            attribute.Value = opacity.ToString("F2", this.numberFormat);
          }
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          // The stroke takes the same colour as the fill. Once its width is 1, it extends the
          // region by half a unit on each side of the boundary in that colour.
          attribute.Value = color;
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("stroke");
          attribute.Value = color;
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("stroke-width");
          // With opacity 0 the stroke width is also 0, so a transparent region shows no outline.
          // The set written by AddColorsAnimation raises stroke-width to 1 when that region's fade
          // ends.
          if (opacity == 0) {
            attribute.Value = "0";
          } else {
            attribute.Value = "1";
          }
          node.Attributes.Append(attribute);

          // atributo (data)
          attribute = this.xml.CreateAttribute("d");
          string data = "";

          // para cada ponto do path
          PointF[] points = fill.path.PathPoints;
          int pointsCount = points.GetLength(0);
          // The outer boundary is written first, with M for its first point and L for the rest,
          // all rounded to whole units.
          for (int j = 0; j < pointsCount; j++) {
            PointF point = points[j];
            data += (j == 0 ? "M" : "L")
              + Math.Round(point.X, 0).ToString("F0", this.numberFormat) + ","
              + Math.Round(point.Y, 0).ToString("F0", this.numberFormat);
          }

          // para cada buraco
          data += "z";
          // After the outer boundary's z, each hole is appended as its own subpath, opened with M
          // and closed with z, all in one d attribute. For example, a square with one hole gives
          // "M..L..zM..L..z".
          for (int h = 0; h < fill.holes.GetLength(0); h++) {
            points = fill.holes[h].PathPoints;
            pointsCount = points.GetLength(0);
            for (int j = 0; j < pointsCount; j++) {
              PointF point = points[j];
              data += (j == 0 ? "M" : "L")
                + Math.Round(point.X, 0).ToString("F0", this.numberFormat) + ","
                + Math.Round(point.Y, 0).ToString("F0", this.numberFormat);
            }
            // Closing each hole separately keeps one hole from joining the next subpath's first
            // point.
            data += "z";
          }

          attribute.Value = data;
          node.Attributes.Append(attribute);

          // acrescenta ao nodo pai
          colorsNode.AppendChild(node);
        }
      }
    }

    // ===============================================
    // acrescenta animação de cores
    // ===============================================

    public void AddColorsAnimation(Fills fills, int vipColorsCount, int outlinesCount, PointF lastOutlinesPoint,
      float vipColorDuration, float remainingColorsDuration, float colorPenChangeDuration, string squeezingValues,
      XmlNode colorsAnimationNode, XmlNode penColorsAnimationNode) {

      // se houver cores
      if (fills != null) {
        // Two passes follow. The first adds a fade-in and a stroke switch for every fill. The
        // second adds move, ink-change and squeeze elements only for the first vipColorsCount
        // fills, so that count must not exceed fills.list.Count.
        XmlNode node;
        XmlAttribute attribute;
        PointF previousPoint, currentPoint;

        // para cada cor no array
        for (int i = 0; i < fills.list.Count; i++) {
          // The animate element changes fill-opacity of colorPath{i} from 0 to 1 and freezes at 1.
          node = this.xml.CreateElement("animate");
          attribute = this.xml.CreateAttribute("class");
          attribute.Value = "colorAnimation";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("id");
          attribute.Value = "colorAnimation" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          // The attribute is created with the xlink prefix in the XLink namespace, so it
          // serialises as xlink:href and matches the xmlns:xlink declaration AddHeader writes on
          // the root.
          attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
          attribute.Value = "#colorPath" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("attributeName");
          attribute.Value = "fill-opacity";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("begin");
          // VIP fills start fading when the pen arrives (colorPenMove{i}.end). All later fills
          // start together when the last VIP fade ends. With vipColorsCount 2 and five fills,
          // fills 0 and 1 wait on colorPenMove0.end and colorPenMove1.end, and fills 2 to 4 all
          // wait on colorAnimation1.end.
          attribute.Value = (i >= vipColorsCount) ? ("colorAnimation" + (vipColorsCount - 1).ToString(this.numberFormat) + ".end") : ("colorPenMove" + i.ToString(this.numberFormat) + ".end");
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("from");
          attribute.Value = "0";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("to");
          attribute.Value = "1";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "freeze";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("dur");
          // Each VIP fade lasts vipColorDuration; the remaining fills share
          // remainingColorsDuration. The default number format prints 1.5 as "1.5s".
          attribute.Value = (i < vipColorsCount) ? (vipColorDuration.ToString(this.numberFormat) + "s") : (remainingColorsDuration.ToString(this.numberFormat) + "s");
          node.Attributes.Append(attribute);
          colorsAnimationNode.AppendChild(node);

          // A zero-length set raises stroke-width to 1 when the matching fade ends. This pairs
          // with the width 0 that AddColors writes for transparent regions.
          node = this.xml.CreateElement("set");
          attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
          attribute.Value = "#colorPath" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("attributeName");
          attribute.Value = "stroke-width";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("begin");
          attribute.Value = "colorAnimation" + i.ToString(this.numberFormat) + ".end";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("to");
          attribute.Value = "1";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "freeze";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("dur");
          attribute.Value = "0s";
          node.Attributes.Append(attribute);
          colorsAnimationNode.AppendChild(node);
        }
        // The pen's first move starts where the outline drawing left it. Each later move starts
        // from the previous fill's centre.
        previousPoint = lastOutlinesPoint;
        currentPoint = previousPoint;
        for (int i = 0; i < vipColorsCount; i++) {
          Fill fill = (Fill)fills.list[i];
          string color = "none";
          // The ink colour uses the stored group values directly, without the brightness overlay
          // that AddColors applies to the region itself.
          if (fill.group != null) {
            color = Lab2Hex(fill.group.groupValue0, fill.group.groupValue1, fill.group.groupValue2);
          }

          node = this.xml.CreateElement("animateMotion");
          attribute = this.xml.CreateAttribute("class");
          attribute.Value = "colorPenMove";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("id");
          attribute.Value = "colorPenMove" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
          attribute.Value = "#pen";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("dur");
          attribute.Value = colorPenChangeDuration.ToString(this.numberFormat) + "s";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "freeze";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("path");
          // Centres are rounded to one decimal and then cast to int, which truncates: 12.96
          // becomes 13.0 and then 13, but 12.94 becomes 12.9 and then 12. The Point converts
          // implicitly to PointF.
          currentPoint = new Point((int)Math.Round(fill.center.X, 1), (int)Math.Round(fill.center.Y, 1));
          // The motion path is one straight segment, for example "M40,60L120,80". Default
          // formatting prints whole numbers without decimals, but a fractional lastOutlinesPoint
          // keeps its decimals.
          attribute.Value = "M" + previousPoint.X.ToString(this.numberFormat) +
            "," + previousPoint.Y.ToString(this.numberFormat) +
            "L" + currentPoint.X.ToString(this.numberFormat) +
            "," + currentPoint.Y.ToString(this.numberFormat);
          previousPoint = currentPoint;
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("begin");
          // Moves chain through the fades: move i waits for colorAnimation{i-1}.end. The first
          // move waits for the last outline, or starts at 0s when there are no outlines; for
          // example, 4 outlines give "outlineAnimation3.end".
          attribute.Value = (outlinesCount == 0)
            ? ((i != 0) ? ("colorAnimation" + (i - 1).ToString(this.numberFormat) + ".end") : ("0s"))
            : ((i != 0) ? ("colorAnimation" + (i - 1).ToString(this.numberFormat) + ".end") : ("outlineAnimation" + (outlinesCount - 1).ToString(this.numberFormat) + ".end"));
          node.Attributes.Append(attribute);
          penColorsAnimationNode.AppendChild(node);

          // The ink colour of penInkPath changes over the same duration and from the same start as
          // the move, so the pen changes colour while it travels.
          node = this.xml.CreateElement("animate");
          attribute = this.xml.CreateAttribute("class");
          attribute.Value = "colorPenChange";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("id");
          attribute.Value = "colorPenChange" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
          attribute.Value = "#penInkPath";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("attributeName");
          attribute.Value = "fill";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("dur");
          attribute.Value = colorPenChangeDuration.ToString(this.numberFormat) + "s";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "freeze";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("begin");
          // Using the move's begin event rather than a time value keeps the colour change tied to
          // the move even after the durations are edited.
          attribute.Value = "colorPenMove" + i.ToString(this.numberFormat) + ".begin";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("to");
          attribute.Value = color;
          node.Attributes.Append(attribute);
          penColorsAnimationNode.AppendChild(node);

          // The squeeze animation reshapes the d of penAirPath once the pen arrives. It lasts as
          // long as the VIP fade, so it runs while the region is colouring.
          node = this.xml.CreateElement("animate");
          attribute = this.xml.CreateAttribute("class");
          attribute.Value = "colorPenSqueeze";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("attributeName");
          attribute.Value = "d";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
          attribute.Value = "#penAirPath";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("from");

          // from and to are fixed path strings. When a values attribute is present, SMIL uses the
          // values list and ignores from and to.
          attribute.Value = "M25,-32L32,-25" + "z";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("to");
          attribute.Value = "M25,-32L7,-14L0,0L14,-7L32,-25" + "z";
          node.Attributes.Append(attribute);

          attribute = this.xml.CreateAttribute("values");
          // squeezingValues is inserted as given. SMIL reads it as a semicolon-separated list of
          // path strings for penAirPath.
          attribute.Value = squeezingValues;
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "freeze";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("dur");
          attribute.Value = vipColorDuration.ToString(this.numberFormat) + "s";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("begin");
          attribute.Value = "colorPenMove" + i.ToString(this.numberFormat) + ".end";
          node.Attributes.Append(attribute);
          penColorsAnimationNode.AppendChild(node);
        }
        // Non-VIP fills get no move of their own. Instead, one animateMotion sweeps the pen along
        // a fixed zigzag while they fade. It starts at colorAnimation{vip-1}.end and lasts
        // remainingColorsDuration.
        if (fills.list.Count > vipColorsCount) {
          node = this.xml.CreateElement("animateMotion");
          attribute = this.xml.CreateAttribute("id");
          attribute.Value = "colorPenFinalMotion";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
          attribute.Value = "#pen";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("dur");
          attribute.Value = remainingColorsDuration.ToString(this.numberFormat) + "s";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "freeze";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("path");
          // Zigzag coordinates are hundredths of the fills area minus a 32-unit margin: scale =
          // 0.01*(size-32). For a 232 by 132 area the scale is (2, 1), so the first point (2,
          // 23.5) prints as "M4.0,55.5", because only y gets the extra 32.
          PointF scale = new PointF(0.01F * (fills.width - 32), 0.01F * (fills.height - 32));

          attribute.Value =
            "M" + (2 * scale.X).ToString("F1", this.numberFormat) + "," + (23.5 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (12.75 * scale.X).ToString("F1", this.numberFormat) + "," + (3.00 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (7.375 * scale.X).ToString("F1", this.numberFormat) + "," + (47.25 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (36.75 * scale.X).ToString("F1", this.numberFormat) + "," + (3.00 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (28.25 * scale.X).ToString("F1", this.numberFormat) + "," + (31.75 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (58.00 * scale.X).ToString("F1", this.numberFormat) + "," + (3.00 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (10.25 * scale.X).ToString("F1", this.numberFormat) + "," + (95.5 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (78.75 * scale.X).ToString("F1", this.numberFormat) + "," + (6.75 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (39.5 * scale.X).ToString("F1", this.numberFormat) + "," + (95.5 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (71.25 * scale.X).ToString("F1", this.numberFormat) + "," + (55.25 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (57.75 * scale.X).ToString("F1", this.numberFormat) + "," + (95.5 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (95.75 * scale.X).ToString("F1", this.numberFormat) + "," + (39.75 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (82.50 * scale.X).ToString("F1", this.numberFormat) + "," + (87 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (95.75 * scale.X).ToString("F1", this.numberFormat) + "," + (74.25 * scale.Y + 32).ToString("F1", this.numberFormat) +
            "L" + (85.00 * scale.X).ToString("F1", this.numberFormat) + "," + (98 * scale.Y + 32).ToString("F1", this.numberFormat)
            ;
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("begin");
          // This starts together with the non-VIP fades. AddBubblesAnimation and AddEnd wait on
          // its end through the id colorPenFinalMotion.
          attribute.Value = "colorAnimation" + (vipColorsCount - 1).ToString(this.numberFormat) + ".end";
          node.Attributes.Append(attribute);
          penColorsAnimationNode.AppendChild(node);
        }
      }
    }

    // ===============================================
    // Acrescenta fim
    // ===============================================

    public void AddEnd(int outlinesCount, int fillsCount, int bubblesCount, int textsCount, XmlNode endNode) {

      // apaga conteúdo antigo
      endNode.RemoveAll();

      // nodo
      XmlNode node;
      XmlAttribute attribute;
      // RemoveAll above clears both the children and the attributes of endNode, so a repeated
      // AddEnd replaces the marker instead of adding a second one. The hidden path with id end
      // becomes visible only when the last stage finishes.
      node = this.xml.CreateElement("path");
      attribute = this.xml.CreateAttribute("id");
      attribute.Value = "end";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("visibility");
      attribute.Value = "hidden";
      node.Attributes.Append(attribute);
      endNode.AppendChild(node);
      node = this.xml.CreateElement("set");
      attribute = this.xml.CreateAttribute("id");
      attribute.Value = "endset";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
      attribute.Value = "#end";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("attributeName");
      attribute.Value = "visibility";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("to");
      attribute.Value = "visible";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("fill");
      attribute.Value = "freeze";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("begin");
      // The last existing stage decides, in priority order texts, bubbles, fills, outlines. Three
      // text lines give "textSet2.end"; bubbles with no texts give "bubbleSet.end"; with nothing
      // at all the marker shows at 0s.
      string timeEnd = "0s";
      if (textsCount > 0) {
        timeEnd = "textSet" + (textsCount - 1).ToString(this.numberFormat) + ".end";
      } else if (bubblesCount > 0) {
        timeEnd = "bubbleSet.end";
      } else if (fillsCount > 0) {
        timeEnd = "colorPenFinalMotion.end";
      } else if (outlinesCount > 0) {
        timeEnd = "outlineAnimation" + (outlinesCount - 1).ToString(this.numberFormat) + ".end";
      }
      attribute.Value = timeEnd;
      node.Attributes.Append(attribute);
      endNode.AppendChild(node);
    }

    // ===============================================
    // Acrescenta cabeçalho
    // ===============================================

    public XmlNode AddHeader(bool addSmil) {
      // Creates the svg root with its namespace declarations written as plain attributes and
      // version 1.1. It is appended directly to the document, which allows only one document
      // element, so a second call on the same document throws InvalidOperationException.
      XmlNode svgNode = this.xml.CreateElement("svg");
      XmlAttribute attribute = this.xml.CreateAttribute("xmlns");
      attribute.Value = "http://www.w3.org/2000/svg";
      svgNode.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("xmlns:xlink");
      attribute.Value = "http://www.w3.org/1999/xlink";
      svgNode.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("version");
      attribute.Value = "1.1";
      svgNode.Attributes.Append(attribute);
      this.xml.AppendChild(svgNode);

      // inclui a biblioteca SMIL
      XmlNode scriptNode = this.xml.CreateElement("script");
      // A script element of type text/ecmascript is always added; it stays empty unless addSmil is
      // set.
      attribute = this.xml.CreateAttribute("type");
      attribute.Value = "text/ecmascript";
      scriptNode.Attributes.Append(attribute);
      if (addSmil) {
        // The script text is read from the resource Svg.smil.user.js embedded in this assembly. If
        // that resource is absent, GetManifestResourceStream returns null and the StreamReader
        // constructor throws ArgumentNullException.
        Assembly assembly = Assembly.GetExecutingAssembly();
        string resourceName = "Svg.smil.user.js";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream)) {
          string smil = reader.ReadToEnd();
          // InnerText escapes characters such as '<' and '&' in the script, so the XML stays well
          // formed.
          scriptNode.InnerText = smil;
        }
      }
      // The script becomes the first child of svg. The caller receives the svg node and attaches
      // the remaining groups under it.
      svgNode.AppendChild(scriptNode);
      return svgNode;
    }

    // ===============================================
    // acrescenta esboços
    // ===============================================

    public void AddOutlines(Outlines outlines, XmlNode outlinesNode) {

      // se houver esboços
      if (outlines != null) {

        // para cada esboço no array
        for (int i = 0; i < outlines.list.Count; i++) {
          // The index i gives the id outlinePath{i}, which the outline animation and the pen's
          // mpath both refer to, so list order is drawing order.
          Outline outline = (Outline)outlines.list[i];

          // nodo
          XmlNode node = this.xml.CreateElement("path");
          XmlAttribute attribute;
          attribute = this.xml.CreateAttribute("class");
          attribute.Value = "outlinePath";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("id");
          attribute.Value = "outlinePath" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          // Outlines are open strokes: no fill, a black one-unit stroke, and a d without a closing
          // z.
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "none";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("stroke");
          attribute.Value = "#000000";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("stroke-width");
          attribute.Value = "1";
          node.Attributes.Append(attribute);

          // atributo (data)
          attribute = this.xml.CreateAttribute("d");
          string data = "";

          // para cada ponto do path
          PointF[] points = outline.path.PathPoints;
          int pointsCount = points.GetLength(0);
          for (int j = 0; j < pointsCount; j++) {
            PointF point = points[j];
            // The same M-then-L rounding as the other paths; LengthAlongPath repeats this rounding
            // so the dash length matches.
            data += (j == 0 ? "M" : "L")
              + Math.Round(point.X, 0).ToString("F0", this.numberFormat) + ","
              + Math.Round(point.Y, 0).ToString("F0", this.numberFormat);
          }
          attribute.Value = data;
          node.Attributes.Append(attribute);

          // acrescenta nodo
          outlinesNode.AppendChild(node);
        }
      }
    }
    // ===============================================
    // acrescenta animação de esboços
    // ===============================================

    public void AddOutlinesAnimation(Outlines outlines, float outlinesTotalDuration,
      XmlNode animationNode, XmlNode outlinesAnimationNode, XmlNode penAnimationNode) {

      // se houver esboços
      if (outlines != null) {
        XmlNode node;
        XmlAttribute attribute;

        // modifica tamanho do stroke de cada esboço
        XmlNodeList outlinesNode = animationNode.SelectNodes("path[@class='outlinePath']");
        // Paths with class outlinePath are found among the direct children of animationNode and
        // paired by index with outlines.list. The loop stops at the shorter of the two.
        for (int i = 0; (i < outlines.list.Count) && (i < outlinesNode.Count); i++) {
          Outline outline = (Outline)outlines.list[i];
          node = outlinesNode[i];

          // tamanho do path calculado por Pitágoras para cada par de pontos
          double pathLength = this.LengthAlongPath(outline.path.PathPoints);

          // Dash and gap both equal the path length plus one, and the offset starts at that same
          // value, so the whole stroke begins hidden. Animating the offset to 0 draws it in. For
          // example, a length of 99.6 rounds to 101, giving "101,101" and an offset of 101.
          attribute = this.xml.CreateAttribute("stroke-dasharray");
          attribute.Value = Math.Round(pathLength + 1).ToString("F0", this.numberFormat) + "," + Math.Round(pathLength + 1).ToString("F0", this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("stroke-dashoffset");
          attribute.Value = Math.Round(pathLength + 1).ToString("F0", this.numberFormat);
          node.Attributes.Append(attribute);
          // d is rebuilt from the same rounded points AddOutlines wrote, so the length measured
          // above matches the drawn geometry.
          attribute = this.xml.CreateAttribute("d");
          string data = "";

          // para cada ponto do path
          PointF[] points = outline.path.PathPoints;
          int pointsCount = points.GetLength(0);
          for (int j = 0; j < pointsCount; j++) {
            PointF point = points[j];
            data += (j == 0 ? "M" : "L")
              + Math.Round(point.X, 0).ToString("F0", this.numberFormat) + ","
              + Math.Round(point.Y, 0).ToString("F0", this.numberFormat);
          }
          attribute.Value = data;
          node.Attributes.Append(attribute);
        }

        // conta total de pontos
        int totalPoints = 0;
        // The total point count across all outlines is the denominator for splitting
        // outlinesTotalDuration.
        for (int i = 0; i < outlines.list.Count; i++) {
          Outline outline = (Outline)outlines.list[i];
          totalPoints += outline.path.PointCount;
        }

        // animação de cada esboço
        for (int i = 0; i < outlines.list.Count; i++) {
          Outline outline = (Outline)outlines.list[i];
          node = this.xml.CreateElement("animate");
          attribute = this.xml.CreateAttribute("id");
          attribute.Value = "outlineAnimation" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("class");
          attribute.Value = "outlineAnimation";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
          attribute.Value = "#outlinePath" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("attributeName");
          attribute.Value = "stroke-dashoffset";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("begin");
          // Outlines are drawn one after another: each begins when the previous one ends, and the
          // first at 0s.
          attribute.Value = i > 0 ? ("outlineAnimation" + (i - 1).ToString(this.numberFormat) + ".end") : "0s";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("from");

          // tamanho do path calculado por Pitágoras para cada par de pontos
          double pathLength = this.LengthAlongPath(outline.path.PathPoints);
          // from equals the starting dash offset, so the animation begins from the fully hidden
          // state.
          attribute.Value = Math.Round(pathLength + 1).ToString("F0", this.numberFormat);

          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("to");
          attribute.Value = "0";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "freeze";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("dur");
          // Each outline gets a share of the total in proportion to its point count, rounded to
          // milliseconds. For example, 50 of 200 points with a 10 s total gives "2.500s".
          attribute.Value = Math.Round(outline.path.PointCount * outlinesTotalDuration / totalPoints, 3).ToString("F3", this.numberFormat) + "s";
          node.Attributes.Append(attribute);
          outlinesAnimationNode.AppendChild(node);
        }

        // animação do traço de cada esboço
        for (int i = 0; i < outlines.list.Count; i++) {
          Outline outline = (Outline)outlines.list[i];
          // The pen motion mirrors each outline animation, with the same begin and the same dur.
          // Its mpath points at outlinePath{i}, so the pen follows the stroke as it appears.
          node = this.xml.CreateElement("animateMotion");
          attribute = this.xml.CreateAttribute("id");
          attribute.Value = "penOutlineAnimation" + i.ToString(this.numberFormat);
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("class");
          attribute.Value = "penOutlineAnimation";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("dur");
          attribute.Value = Math.Round(outline.path.PointCount * outlinesTotalDuration / totalPoints, 3).ToString("F3", this.numberFormat) + "s";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
          attribute.Value = "#pen";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("begin");
          // Pen moves wait on the ends of the outline animations rather than on their own, so the
          // pen chain and the stroke chain stay in step.
          attribute.Value = i > 0 ? ("outlineAnimation" + (i - 1).ToString(this.numberFormat) + ".end") : "0s";
          node.Attributes.Append(attribute);
          attribute = this.xml.CreateAttribute("fill");
          attribute.Value = "freeze";
          node.Attributes.Append(attribute);
          XmlNode mpathNode = this.xml.CreateElement("mpath");
          attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
          attribute.Value = "#outlinePath" + i.ToString(this.numberFormat);
          mpathNode.Attributes.Append(attribute);
          node.AppendChild(mpathNode);
          penAnimationNode.AppendChild(node);
        }
      }
    }

    // ===============================================
    // acrescenta caneta
    // ===============================================

    public void AddPen(XmlNode penNode, string path) {
      // The node gets the id pen, which every animateMotion in this class targets. Its three
      // children share one d and are painted in document order.
      XmlAttribute attribute = this.xml.CreateAttribute("id");
      attribute.Value = "pen";
      penNode.Attributes.Append(attribute);

      // bolha onde fica o traco de cor
      XmlNode node;
      // The ink layer starts white; the colorPenChange animations recolour its fill to each VIP
      // fill's colour.
      node = this.xml.CreateElement("path");
      attribute = this.xml.CreateAttribute("id");
      attribute.Value = "penInkPath";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("fill");
      attribute.Value = "#ffffff";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("stroke");
      attribute.Value = "none";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("d");

      // The caller's path string is used unchanged for all three layers.
      attribute.Value = path;
      node.Attributes.Append(attribute);
      penNode.AppendChild(node);

      // node que vai comprimir para deixar o feedback de que esta pressionando,
      // e tambem volta para descomprimir (relax) apos pressionar
      node = this.xml.CreateElement("path");
      // The air layer is white and drawn over the ink; the colorPenSqueeze animations replace its
      // d.
      attribute = this.xml.CreateAttribute("id");
      attribute.Value = "penAirPath";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("fill");
      attribute.Value = "#ffffff";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("stroke");
      attribute.Value = "none";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("d");
      attribute.Value = path;
      node.Attributes.Append(attribute);
      penNode.AppendChild(node);

      // stroke
      node = this.xml.CreateElement("path");
      // The stroke layer is black with no fill. It is painted last, so it stays on top of both
      // filled layers.
      attribute = this.xml.CreateAttribute("id");
      attribute.Value = "penStrokePath";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("fill");
      attribute.Value = "none";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("stroke");
      attribute.Value = "#000000";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("stroke-width");
      attribute.Value = "1";
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("d");
      attribute.Value = path;
      node.Attributes.Append(attribute);
      penNode.AppendChild(node);
    }

    // ===============================================
    // acrescenta tamanho XML e SVG
    // ===============================================

    public void AddSize(int width, int height, XmlNode node) {
      XmlAttribute attribute;
      // Width and height are written as integers. XmlAttributeCollection.Append replaces an
      // attribute of the same name, so repeated calls update the size instead of duplicating it.
      attribute = this.xml.CreateAttribute("width");
      attribute.Value = width.ToString(this.numberFormat);
      node.Attributes.Append(attribute);
      attribute = this.xml.CreateAttribute("height");
      attribute.Value = height.ToString(this.numberFormat);
      node.Attributes.Append(attribute);
    }

    // ===============================================
    // acrescenta texto
    // ===============================================

    public void AddText(ArrayList text, string fontFamily, Color textFillColor, Color textStrokeColor,
      int width, int height, float textAnimationDuration, float textSetDuration, string begin, XmlNode textNode, XmlNode textAnimationNode) {

      // para cada linha
      for (int j = 0; j < text.Count; j++) {

        // nó de texto
        XmlNode node;
        // Adds one text element per line, with id text{j}. All lines are centred at the same spot
        // on the canvas and take turns appearing rather than showing together.
        node = this.xml.CreateElement("text");
        node.InnerText = (string)text[j];
        XmlAttribute attribute;
        attribute = this.xml.CreateAttribute("id");
        attribute.Value = "text" + j.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("class");
        attribute.Value = "text";
        node.Attributes.Append(attribute);
        // Each line starts hidden with font-size 0; its textSet element makes it visible and its
        // textAnimation grows the size.
        attribute = this.xml.CreateAttribute("visibility");
        attribute.Value = "hidden";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("x");
        // Integer division places the line at the canvas centre; a width of 401 gives x "200".
        attribute.Value = (width / 2).ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("y");
        attribute.Value = (height / 2).ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("text-anchor");
        attribute.Value = "middle";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("dominant-baseline");
        attribute.Value = "central";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("fill");
        // Colours pass through RGB2Lab and then Lab2Hex to become "#RRGGBB" strings, the same
        // conversion ChangeTextColor uses.
        Color lab = Colorer.RGB2Lab(textFillColor);
        attribute.Value = Lab2Hex(lab.R, lab.G, lab.B);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("font-family");
        attribute.Value = fontFamily;
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("font-size");
        attribute.Value = "0";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("stroke");
        lab = Colorer.RGB2Lab(textStrokeColor);
        attribute.Value = Lab2Hex(lab.R, lab.G, lab.B);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("stroke-width");
        attribute.Value = "1";
        node.Attributes.Append(attribute);
        textNode.AppendChild(node);

        // calcula tamanho da fonte para ajustá-la na página
        Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
        // The line is measured at size 1000 with GDI+ on a screen graphics context. new FontFamily
        // throws ArgumentException when no installed family has that name.
        FontFamily family = new FontFamily(fontFamily);
        Font font = new Font(family, 1000);
        SizeF textSize = graphics.MeasureString((string)text[j], font);
        // The font, the family and the graphics object are disposed right after measuring, so each
        // line creates and releases its own GDI+ handles.
        font.Dispose();
        family.Dispose();
        graphics.Dispose();
        // Scales 1000 by the canvas width over the measured width, giving the size at which the
        // line would span the canvas. For example, width 400 and a measured 8000 give 50; the
        // starting size is a third of that.
        double fontSize1 = 1000 * width / textSize.Width;
        double fontSize2 = fontSize1 / 3;
        node = this.xml.CreateElement("animate");
        attribute = this.xml.CreateAttribute("id");
        attribute.Value = "textAnimation" + j.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
        attribute.Value = "#text" + j.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("attributeName");
        attribute.Value = "font-size";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("from");
        // from is capped at 10 and to at 50, and both are rounded to integers. With 50 and 16.67
        // from the step above, the text grows from 10 to 50.
        attribute.Value = ((int)Math.Round(Math.Min(10, fontSize2))).ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("to");
        attribute.Value = ((int)Math.Round(Math.Min(50, fontSize1))).ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("begin");
        // The first line starts at the caller's begin value; each later line waits for the
        // previous line's visibility set to end.
        attribute.Value = (j == 0) ? begin : ("textSet" + (j - 1).ToString(this.numberFormat) + ".end");
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("dur");
        attribute.Value = textAnimationDuration.ToString(this.numberFormat) + "s";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("fill");
        attribute.Value = "freeze";
        node.Attributes.Append(attribute);
        node.Attributes.Append(attribute);
        textAnimationNode.AppendChild(node);
        // The visibility set starts with the size animation and has no fill attribute. Under
        // SMIL's default fill of remove, the line hides again after textSetDuration, which is when
        // the next line begins.
        node = this.xml.CreateElement("set");
        attribute = this.xml.CreateAttribute("id");
        attribute.Value = "textSet" + j.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
        attribute.Value = "#text" + j.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("attributeName");
        attribute.Value = "visibility";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("to");
        attribute.Value = "visible";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("begin");
        // Tying the set to textAnimation{j}.begin keeps visibility and growth starting together
        // whatever begin value the first line received.
        attribute.Value = "textAnimation" + j.ToString(this.numberFormat) + ".begin";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("dur");
        attribute.Value = textSetDuration.ToString(this.numberFormat) + "s";
        node.Attributes.Append(attribute);
        textAnimationNode.AppendChild(node);

      }
    }

    // ===============================================
    // muda duração de apresentação das bolhas
    // ===============================================

    public bool ChangeBubblesDuration(float bubblesDuration, XmlNode bubblesNode) {
      // Returns false only when there is no document. Finding no bubbleSet still returns true and
      // changes nothing.
      if (this.xml == null) {
        return false;
      }

      // nodo
      XmlNode node = bubblesNode.SelectSingleNode("path//set[@id='bubbleSet']");
      // The descendant search finds the set under the first bubble path. Only its dur changes; the
      // sets of the other bubbles keep their old dur.
      if (node != null) {
        node.Attributes["dur"].Value = bubblesDuration.ToString("F2", this.numberFormat) + "s";
      }
      return true;
    }

    // ===============================================
    // muda duração de apresentação das cores
    // ===============================================

    public bool ChangeColorsDuration(Fills fills, int vipColorsCount, int outlinesCount, PointF lastOutlinesPoint,
      float vipColorDuration, float remainingColorsDuration, float colorPenChangeDuration, string squeezingValues,
      XmlNode colorsAnimationNode, XmlNode penColorsAnimationNode) {
      // Returns false when there is no document. fills must not be null, because fills.list is
      // read without a check.
      if (this.xml == null) {
        return false;
      }
      XmlNode node;
      XmlAttribute attribute;

      // tempo
      node = penColorsAnimationNode.SelectSingleNode("animateMotion[@id='colorPenFinalMotion']");
      // colorPenFinalMotion is edited in place rather than rebuilt, so its zigzag path keeps the
      // values it had. Its begin is updated to follow the new VIP count.
      if (node != null) {
        node.Attributes["dur"].Value = remainingColorsDuration.ToString(this.numberFormat) + "s";
        node.Attributes["begin"].Value = "colorAnimation" + (vipColorsCount - 1).ToString(this.numberFormat) + ".end";
      }

      // exclui nodes de cores
      colorsAnimationNode.RemoveAll();
      // With every child and attribute of colorsAnimationNode cleared and the three pen element
      // classes removed, only the final motion and any other pen children remain. The loops below
      // can then recreate the elements without duplicate ids.
      XmlNodeList colorAnimationNodes = penColorsAnimationNode.SelectNodes("animateMotion[@class='colorPenMove']");
      foreach (XmlNode colorChildNode in colorAnimationNodes) {
        penColorsAnimationNode.RemoveChild(colorChildNode);
      }
      colorAnimationNodes = penColorsAnimationNode.SelectNodes("animate[@class='colorPenChange']");
      foreach (XmlNode colorChildNode in colorAnimationNodes) {
        penColorsAnimationNode.RemoveChild(colorChildNode);
      }
      colorAnimationNodes = penColorsAnimationNode.SelectNodes("animate[@class='colorPenSqueeze']");
      foreach (XmlNode colorChildNode in colorAnimationNodes) {
        penColorsAnimationNode.RemoveChild(colorChildNode);
      }

      // acrescenta novamente nodes de cores
      for (int i = 0; i < fills.list.Count; i++) {
        // Rebuilds the same fade-in and stroke-switch elements as AddColorsAnimation, with the
        // same begin chaining driven by vipColorsCount.
        node = this.xml.CreateElement("animate");
        attribute = this.xml.CreateAttribute("class");
        attribute.Value = "colorAnimation";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("id");
        attribute.Value = "colorAnimation" + i.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
        attribute.Value = "#colorPath" + i.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("attributeName");
        attribute.Value = "fill-opacity";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("begin");
        attribute.Value = (i >= vipColorsCount) ? ("colorAnimation" + (vipColorsCount - 1).ToString(this.numberFormat) + ".end") : ("colorPenMove" + i.ToString(this.numberFormat) + ".end");
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("from");
        attribute.Value = "0";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("to");
        attribute.Value = "1";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("fill");
        attribute.Value = "freeze";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("dur");
        attribute.Value = (i < vipColorsCount) ? (vipColorDuration.ToString(this.numberFormat) + "s") : (remainingColorsDuration.ToString(this.numberFormat) + "s");
        node.Attributes.Append(attribute);
        colorsAnimationNode.AppendChild(node);

        node = this.xml.CreateElement("set");
        attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
        attribute.Value = "#colorPath" + i.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("attributeName");
        attribute.Value = "stroke-width";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("begin");
        attribute.Value = "colorAnimation" + i.ToString(this.numberFormat) + ".end";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("to");
        attribute.Value = "1";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("fill");
        attribute.Value = "freeze";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("dur");
        attribute.Value = "0s";
        node.Attributes.Append(attribute);
        colorsAnimationNode.AppendChild(node);
      }
      // The pen elements are rebuilt as in AddColorsAnimation and appended after the final motion,
      // which keeps its existing place in penColorsAnimationNode.
      PointF previousPoint = lastOutlinesPoint;
      PointF currentPoint = previousPoint;
      for (int i = 0; i < vipColorsCount; i++) {
        Fill fill = (Fill)fills.list[i];
        string color = "none";
        if (fill.group != null) {
          color = Lab2Hex(fill.group.groupValue0, fill.group.groupValue1, fill.group.groupValue2);
        }

        node = this.xml.CreateElement("animateMotion");
        attribute = this.xml.CreateAttribute("class");
        attribute.Value = "colorPenMove";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("id");
        attribute.Value = "colorPenMove" + i.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
        attribute.Value = "#pen";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("dur");
        attribute.Value = colorPenChangeDuration.ToString(this.numberFormat) + "s";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("fill");
        attribute.Value = "freeze";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("path");
        // Same rounding as in AddColorsAnimation: one decimal first, then truncation to int.
        currentPoint = new Point((int)Math.Round(fill.center.X, 1), (int)Math.Round(fill.center.Y, 1));
        attribute.Value = "M" + previousPoint.X.ToString(this.numberFormat) +
          "," + previousPoint.Y.ToString(this.numberFormat) +
          "L" + currentPoint.X.ToString(this.numberFormat) +
          "," + currentPoint.Y.ToString(this.numberFormat);
        previousPoint = currentPoint;
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("begin");
        // The same chain as in AddColorsAnimation: after the previous fade, or after the last
        // outline or at 0s for the first move.
        attribute.Value = (outlinesCount == 0)
          ? ((i != 0) ? ("colorAnimation" + (i - 1).ToString(this.numberFormat) + ".end") : ("0s"))
          : ((i != 0) ? ("colorAnimation" + (i - 1).ToString(this.numberFormat) + ".end") : ("outlineAnimation" + (outlinesCount - 1).ToString(this.numberFormat) + ".end"));
        node.Attributes.Append(attribute);
        penColorsAnimationNode.AppendChild(node);

        node = this.xml.CreateElement("animate");
        attribute = this.xml.CreateAttribute("class");
        attribute.Value = "colorPenChange";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("id");
        attribute.Value = "colorPenChange" + i.ToString(this.numberFormat);
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
        attribute.Value = "#penInkPath";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("attributeName");
        attribute.Value = "fill";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("dur");
        attribute.Value = colorPenChangeDuration.ToString(this.numberFormat) + "s";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("fill");
        attribute.Value = "freeze";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("begin");
        attribute.Value = "colorPenMove" + i.ToString(this.numberFormat) + ".begin";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("to");
        attribute.Value = color;
        node.Attributes.Append(attribute);
        penColorsAnimationNode.AppendChild(node);

        node = this.xml.CreateElement("animate");
        attribute = this.xml.CreateAttribute("class");
        attribute.Value = "colorPenSqueeze";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("attributeName");
        attribute.Value = "d";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("xlink", "href", "http://www.w3.org/1999/xlink");
        attribute.Value = "#penAirPath";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("from");
        attribute.Value = "M25,-32L32,-25" + "z";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("to");
        attribute.Value = "M25,-32L7,-14L0,0L14,-7L32,-25" + "z";
        node.Attributes.Append(attribute);

        attribute = this.xml.CreateAttribute("values");
        attribute.Value = squeezingValues;
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("fill");
        attribute.Value = "freeze";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("dur");
        attribute.Value = vipColorDuration.ToString(this.numberFormat) + "s";
        node.Attributes.Append(attribute);
        attribute = this.xml.CreateAttribute("begin");
        attribute.Value = "colorPenMove" + i.ToString(this.numberFormat) + ".end";
        node.Attributes.Append(attribute);
        penColorsAnimationNode.AppendChild(node);
      }

      return true;
    }

    // ===============================================
    // muda duração de apresentação dos esboços
    // ===============================================

    public bool ChangeOutlinesDuration(Outlines outlines, float outlinesDuration, XmlNode outlinesAnimationNode, XmlNode penAnimationNode) {
      // Returns false when there is no document. outlines must not be null, because its list is
      // read without a check.
      if (this.xml == null) {
        return false;
      }

      // conta total de pontos
      int totalPoints = 0;
      for (int i = 0; i < outlines.list.Count; i++) {
        Outline outline = (Outline)outlines.list[i];
        totalPoints += outline.path.PointCount;
      }

      // muda duração de cada esboço
      XmlNodeList outlinesNodes = outlinesAnimationNode.SelectNodes("animate");
      // All animate children of outlinesAnimationNode and the pen motions with class
      // penOutlineAnimation are paired by index with the outlines. The loop stops at the shortest
      // of the three lists.
      XmlNodeList penNodes = penAnimationNode.SelectNodes("animateMotion[@class='penOutlineAnimation']");
      for (int i = 0; (i < outlines.list.Count) && (i < outlinesNodes.Count) && (i < penNodes.Count); i++) {
        Outline outline = (Outline)outlines.list[i];
        XmlNode node = outlinesNodes[i];
        XmlNode penNode = penNodes[i];
        // The outline and the pen get the same proportional share, which keeps them in step. Begin
        // values are not touched, because they chain on end events and follow the new durations.
        node.Attributes["dur"].Value = Math.Round(outline.path.PointCount * outlinesDuration / totalPoints, 3).ToString("F3", this.numberFormat) + "s";
        penNode.Attributes["dur"].Value = Math.Round(outline.path.PointCount * outlinesDuration / totalPoints, 3).ToString("F3", this.numberFormat) + "s";
      }
      return true;
    }

    // ===============================================
    // modifica texto
    // ===============================================

    public bool ChangeText(ArrayList text, string fontFamily, Color textFillColor, Color textStrokeColor,
      int width, int height, float textAnimationDuration, float textSetDuration, string begin,
      XmlNode textNode, XmlNode textAnimationNode) {
      // Needs the document and both parent nodes. RemoveAll clears their children and attributes,
      // then AddText rebuilds every line from id text0. If the line count changes, AddEnd's
      // textSet{n-1}.end refers to a different or missing element until AddEnd runs again.
      if ((this.xml != null) && (textNode != null) && (textAnimationNode != null)) {
        textNode.RemoveAll();
        textAnimationNode.RemoveAll();
        this.AddText(text, fontFamily, textFillColor, textStrokeColor, width, height, textAnimationDuration, textSetDuration, begin, textNode, textAnimationNode);
        return true;
      } else {
        return false;
      }
    }

    // ===============================================
    // muda cor do texto
    // ===============================================

    public bool ChangeTextColor(Color fillColor, Color strokeColor, XmlNode textNode) {
      // Both colours are converted before the null-document check. Only direct text children with
      // class text are updated, and each must already have fill and stroke attributes, which
      // AddText always writes.
      Color lab = Colorer.RGB2Lab(fillColor);
      string fill = Lab2Hex(lab.R, lab.G, lab.B);
      lab = Colorer.RGB2Lab(strokeColor);
      string stroke = Lab2Hex(lab.R, lab.G, lab.B);
      if (this.xml == null) {
        return false;
      }
      XmlNodeList textNodes = textNode.SelectNodes("text[@class='text']");
      foreach (XmlNode text in textNodes) {
        text.Attributes["fill"].Value = fill;
        text.Attributes["stroke"].Value = stroke;
      }
      return true;
    }

    // ===============================================
    // muda duração do texto 
    // ===============================================

    public bool ChangeTextDuration(float textAnimationDuration, float textSetDuration, XmlNode textAnimationNode) {
      if (this.xml == null) {
        return false;
      }
      XmlNodeList textNodes;
      // Every animate child gets the growth duration and every set child gets the visibility
      // duration. Begin values are not touched, so the chain of textSet ends follows the new
      // timing.
      textNodes = textAnimationNode.SelectNodes("animate");
      foreach (XmlNode text in textNodes) {
        text.Attributes["dur"].Value = textAnimationDuration.ToString(this.numberFormat) + "s";
      }
      textNodes = textAnimationNode.SelectNodes("set");
      foreach (XmlNode text in textNodes) {
        text.Attributes["dur"].Value = textSetDuration.ToString(this.numberFormat) + "s";
      }
      return true;
    }

    // ===============================================
    // retorna XmlDocument
    // ===============================================

    public XmlDocument GetXml() {
      // Returns the same document instance this writer edits, not a copy.
      XmlDocument xml = this.xml;
      return xml;
    }

    // ===============================================
    // converte Lab para Hex
    // ===============================================

    private static string Lab2Hex(float value1, float value2, float value3) {
      // Converts three channels, each stored offset by 128, along the CIE Lab to XYZ to sRGB
      // chain. e is the threshold between the cubic branch and the linear branch of the inverse.
      double e = 0.2068965517241379;
      // xYZ1 is the shared lightness term; the second and third channels add or subtract their
      // scaled offsets from it.
      double xYZ1 = (value1 + 16 - 128) / 116.0;
      double xYZ2 = xYZ1 + (value2 - 128) / 500.0;
      double xYZ3 = xYZ1 - (value3 - 128) / 200.0;
      // Each term is cubed above the threshold and mapped linearly below it, then multiplied by
      // that axis's white-point factor.
      double xYZ1_ = xYZ2 > e ? 0.9505 * (xYZ2 * xYZ2 * xYZ2) : (xYZ2 - 16.0 / 116) * 3 * (e * e) * 0.9505;
      double xYZ2_ = xYZ1 > e ? 1.000 * (xYZ1 * xYZ1 * xYZ1) : (xYZ1 - 16.0 / 116) * 3 * (e * e) * 1.000;
      double xYZ3_ = xYZ3 > e ? 1.089 * (xYZ3 * xYZ3 * xYZ3) : (xYZ3 - 16.0 / 116) * 3 * (e * e) * 1.089;
      // A fixed 3x3 matrix maps XYZ to linear RGB. Values can fall outside 0..1 for colours that
      // sRGB cannot show.
      double[] rGB = { xYZ1_ * 3.2410 - xYZ2_ * 1.5374 - xYZ3_ * 0.4986,
        -xYZ1_ * 0.9692 + xYZ2_ * 1.8760 + xYZ3_ * 0.0416,
        xYZ1_ * 0.0556 - xYZ2_ * 0.2040 + xYZ3_ * 1.0570};
      for (int i = 0; i < 3; i++) {
        // sRGB companding: a linear segment below the small threshold and a power curve above it.
        rGB[i] = rGB[i] <= 0.0031308 ? 12.92 * rGB[i] : 1.055 * Math.Pow(rGB[i], 1 / 2.4) - 0.055;
      }
      // Each channel is scaled to 0..255, clamped so that out-of-range colours saturate instead of
      // wrapping, then rounded. For example, 1.2 becomes 255, -0.1 becomes 0, and 0.5 gives 127.5,
      // which rounds to 128.
      ushort r = (ushort)Math.Round(Math.Max(0, Math.Min(255, rGB[0] * 255)));
      ushort g = (ushort)Math.Round(Math.Max(0, Math.Min(255, rGB[1] * 255)));
      ushort b = (ushort)Math.Round(Math.Max(0, Math.Min(255, rGB[2] * 255)));
      rGB = null;
      // X2 gives two uppercase hex digits per channel; for example, (255, 128, 0) becomes
      // "#FF8000".
      return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
    }

    // ===============================================
    // calcula comprimento de path
    // ===============================================

    private double LengthAlongPath(PointF[] points) {
      // Sums the straight-line distances between consecutive points after rounding each point to
      // integers, the same rounding used in d. Fewer than two points give 0. For example, (0,0),
      // (3.2,4.1), (3,8) gives 5 + 4 = 9.
      double length = 0;
      for (int i = 1; i < points.GetLength(0); i++) {
        int x1 = (int)Math.Round(points[i].X);
        int y1 = (int)Math.Round(points[i].Y);
        int x0 = (int)Math.Round(points[i - 1].X);
        int y0 = (int)Math.Round(points[i - 1].Y);
        length += Math.Sqrt((x1 - x0) * (x1 - x0)
          + (y1 - y0) * (y1 - y0));
      }
      return length;
    }

    // ===============================================
    // seta escala
    // ===============================================

    public void SetScale(float scalex, float scaley, XmlNode node) {

      // atributo
      if (node.Attributes["transform"] != null) {
        // Replaces the whole transform value, so any translate or rotate already there is lost.
        // Values use two decimals, so 0.5 and 2 give "scale(0.50, 2.00)".
        node.Attributes["transform"].Value = "scale(" + scalex.ToString("F2", this.numberFormat) + ", " + scaley.ToString("F2", this.numberFormat) + ")";
      } else {
        // When no transform exists yet, a new attribute is created through the same document and
        // appended.
        XmlAttribute attribute = this.xml.CreateAttribute("transform");
        attribute.Value = "scale(" + scalex.ToString("F2", this.numberFormat) + ", " + scaley.ToString("F2", this.numberFormat) + ")";
        node.Attributes.Append(attribute);
      }
    }
  }
}
