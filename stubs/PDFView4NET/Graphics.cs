// Stand-in for the O2S PDFView4NET colour class, which no registry serves.
using System.Drawing;

namespace O2S.Components.PDFView4NET.Graphics
{
    /// <summary>
    /// An RGB colour as PDF writes it, each part from 0 to 1.
    /// </summary>
    public class PDFRgbColor
    {
        public Color Color { get; }

        public PDFRgbColor(Color oColor)
        {
            Color = oColor;
        }

        internal string ToOperands()
        {
            return Annotations.PDFAnnotation.Number(Color.R / 255d) + " " + Annotations.PDFAnnotation.Number(Color.G / 255d) + " " + Annotations.PDFAnnotation.Number(Color.B / 255d);
        }
    }
}
