/*
 * Recolours an SVG element tree in place: a recursive walk swaps each plain fill or stroke colour
 * equal to a source colour for a target colour.
 */
using Svg;

namespace Branelor.VideoRecorder.Controls
{
    public partial class SvgGraphic
    {
        private static void _ReplaceMatchingColors(SvgElement elem, System.Drawing.Color source, System.Drawing.Color target)
        {
            // Fill and stroke colours equal to source (compared by ARGB value) become target.
            if (elem.Fill is SvgColourServer fill && fill.Colour.ToArgb() == source.ToArgb())
            {
                elem.Fill = new SvgColourServer(target);
            }

            if (elem.Stroke is SvgColourServer stroke && stroke.Colour.ToArgb() == source.ToArgb())
            {
                elem.Stroke = new SvgColourServer(target);
            }

            // Depth-first over all descendants. Paints that are not plain colours, such as
            // gradients, fail the SvgColourServer check and are left unchanged.
            foreach (var child in elem.Children)
            {
                _ReplaceMatchingColors(child, source, target);
            }
        }
    }
}
