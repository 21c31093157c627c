/*
 * Wraps an SvgDocument from the Svg library, loaded from a file path, an XmlDocument, raw bytes or
 * a stream. It renders the document into a new GDI+ bitmap of a requested size and recolours
 * elements by passing each top-level child to _ReplaceMatchingColors.
 */
using HwndExtensions;
using Svg;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Branelor.VideoRecorder.Controls
{
    public partial class SvgGraphic
    {
        private SvgDocument svgDoc;

        public SvgGraphic(string path)
        {
            svgDoc = SvgDocument.Open(path);
        }

        public SvgGraphic(System.Xml.XmlDocument xml)
        {
            svgDoc = SvgDocument.Open(xml);
        }

        public SvgGraphic(byte[] resource)
        {
            // With a null XmlResolver, external DTDs or entities referenced by the bytes are not
            // fetched during Load.
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument() { XmlResolver = null };

            using (var memStream = new MemoryStream(resource))
            {
                doc.Load(memStream);
            }

            svgDoc = SvgDocument.Open(doc);
        }

        public SvgGraphic(Stream s)
        {
            svgDoc = SvgDocument.Open<SvgDocument>(s);
        }

        public System.Drawing.Bitmap GetBitmap(int width, int height)
        {
            // Zero sizes become 1 because the Bitmap constructor throws on a zero dimension, so
            // GetBitmap(0, 40) yields a 1×40 bitmap.
            width = width == 0 ? 1 : width;
            height = height == 0 ? 1 : height;
            var result = new System.Drawing.Bitmap(width, height);
            // The caller receives a new bitmap and is responsible for disposing it.
            svgDoc.Draw(result);
            return result;
        }

        public void ReplaceColor(System.Drawing.Color source, System.Drawing.Color target)
        {
            // Only the document's direct children are visited here, and each call receives the
            // same source and target colours.
            foreach (var elem in svgDoc.Children)
            {
                _ReplaceMatchingColors(elem, source, target);
            }
        }
    }
}
