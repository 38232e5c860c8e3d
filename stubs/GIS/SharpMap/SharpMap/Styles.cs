// Stand-in for SharpMap 1.x styles: IStyle, VectorStyle, LabelStyle, GroupStyle.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using SharpMap.Rendering.Symbolizer;

namespace SharpMap.Styles
{
    public interface IStyle
    {
        bool Enabled { get; set; }
    }

    public class Style : IStyle
    {
        public bool Enabled { get; set; } = true;
    }

    public class GroupStyle : Collection<IStyle>, IStyle
    {
        public bool Enabled { get; set; } = true;
    }

    public class VectorStyle : Style, IDisposable
    {
        public Brush Fill { get; set; } = new SolidBrush(Color.FromArgb(192, Color.LightGray));
        public Pen Outline { get; set; } = new Pen(Color.Black, 1);
        public bool EnableOutline { get; set; }
        public Pen Line { get; set; } = new Pen(Color.Black, 1);
        public float LineOffset { get; set; }
        public Brush PointColor { get; set; } = new SolidBrush(Color.Red);
        public float PointSize { get; set; } = 10;
        public IPointSymbolizer PointSymbolizer { get; set; }
        public ILineSymbolizer LineSymbolizer { get; set; }
        public Image Symbol { get; set; }
        public float SymbolScale { get; set; } = 1;
        public PointF SymbolOffset { get; set; }
        public float SymbolRotation { get; set; }

        public VectorStyle Clone()
        {
            var clone = (VectorStyle)MemberwiseClone();
            clone.Fill = (Brush)Fill?.Clone();
            clone.Outline = (Pen)Outline?.Clone();
            clone.Line = (Pen)Line?.Clone();
            clone.PointColor = (Brush)PointColor?.Clone();
            clone.PointSymbolizer = (IPointSymbolizer)PointSymbolizer?.Clone();
            return clone;
        }

        public void Dispose()
        {
            Fill?.Dispose();
            Outline?.Dispose();
            Line?.Dispose();
            PointColor?.Dispose();
        }
    }

    public class LabelStyle : Style
    {
        public enum HorizontalAlignmentEnum { Left, Center, Right }
        public enum VerticalAlignmentEnum { Bottom, Middle, Top }

        public Font Font { get; set; } = new Font("Arial", 12);
        public Color ForeColor { get; set; } = Color.Black;
        public Pen Halo { get; set; }
        public PointF Offset { get; set; }
        public HorizontalAlignmentEnum HorizontalAlignment { get; set; } = HorizontalAlignmentEnum.Center;
        public VerticalAlignmentEnum VerticalAlignment { get; set; } = VerticalAlignmentEnum.Middle;
        public bool CollisionDetection { get; set; }
        public SizeF CollisionBuffer { get; set; }
    }
}
