using System;
using System.Drawing;
using System.Windows.Forms;
using Cyotek.Windows.Forms;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Styles;
using ZenreVik.Controls.MapLayerItem;
using ZenreVik.Helpers;

namespace ZenreVik.Forms
{
    /// <summary>
    /// Point style: colour and symbol. On OK it writes into the layer header (FillColor, Symbol,
    /// SymbolFont, setSymbol) or into the style it was opened for.
    /// </summary>
    internal class StyleForm : SymbolForm
    {
        private VectorStyle style;
        private Button btnColor;

        internal StyleForm(HeaderControl headerControl)
        {
            header = headerControl;
            color = header.FillColor;
            if (header.SymbolFont != null)
            {
                symbol = header.Symbol;
                symbolFont = header.SymbolFont;
            }
            AddColorButton();
        }

        internal StyleForm(VectorStyle vectorStyle)
        {
            style = vectorStyle;
            color = ((SolidBrush)style.PointColor).Color;
            CharacterPointSymbolizer cps = style.PointSymbolizer as CharacterPointSymbolizer;
            if (cps != null)
            {
                symbol = cps.CharacterIndex;
                symbolFont = cps.Font.Name;
            }
            AddColorButton();
        }

        private void AddColorButton()
        {
            btnColor = new Button();
            btnColor.Location = new Point(180, 11);
            btnColor.Size = new Size(100, 23);
            btnColor.Text = "Colour";
            btnColor.BackColor = Color.FromArgb(255, color);
            btnColor.Click += btnColor_Click;
            Controls.Add(btnColor);
            Text = "Style";
            ShowSymbols();
        }

        private void btnColor_Click(object sender, EventArgs e)
        {
            using (ColorPickerDialog cpd = new ColorPickerDialog(true))
            {
                cpd.Color = color;
                if (cpd.ShowDialog() == DialogResult.OK)
                {
                    color = cpd.Color;
                    btnColor.BackColor = Color.FromArgb(255, color);
                    ShowSymbols();
                }
            }
        }

        protected override void Apply()
        {
            if (header != null)
            {
                header.FillColor = color;
            }
            base.Apply();
            if (style != null)
            {
                style.PointColor = new SolidBrush(color);
                style.Fill = new SolidBrush(Color.FromArgb(140, color));
                CharacterPointSymbolizer cps = style.PointSymbolizer as CharacterPointSymbolizer;
                if (cps != null)
                {
                    cps.Foreground = style.PointColor;
                    cps.HaloBrush = new SolidBrush(Functions.BlackWhite(Functions.InvertColor(color)));
                    cps.CharacterIndex = symbol;
                    cps.Font = new Font(symbolFont, cps.Font.Size);
                }
            }
        }
    }
}
