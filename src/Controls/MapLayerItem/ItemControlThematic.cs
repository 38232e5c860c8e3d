/*
 * A legend row for one entry of a SharpMap theme or layer: a glyph swatch shows the entry's
 * colour, and a label or flat button shows its value. Each constructor takes one kind of source (a
 * unique-values, range, pie or bar theme, a ThematicShapeLayer, an ExcelLayer or a HeatMapLayer)
 * and stores it in its own field. The click handlers test ObjectType and those fields to decide
 * where an edit is written back. btnColor_Click opens a colour dialog, updates the swatch and the
 * source, and redraws MapBox. btnValue_Click lets range and heat map entries move their numeric
 * key, re-prompting while the new key collides with another one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenreVik.Forms;
using Cyotek.Windows.Forms;
using SharpMap.Styles;
using SharpMap.Rendering.Thematics;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Layers;
using SharpMap.Data.Providers;

namespace ZenreVik.Controls.MapLayerItem
{
    internal partial class ItemControlThematic : UserControl
    {
        /// <summary>
        /// Style that the colour dialogs edit and write back to the theme or layer. The pie, bar
        /// and heat map constructors leave it null.
        /// </summary>
        private VectorStyle Style;
        /// <summary>
        /// Heat map entry colour. It seeds the heat map colour dialog and is the colour given to a
        /// key renamed in btnValue_Click.
        /// </summary>
        private Color Color;
        /// <summary>
        /// Key passed to uniqueValuesTheme, pieTheme or barTheme SetStyle, and the text shown for
        /// non-heat-map entries.
        /// </summary>
        private string Value;
        /// <summary>
        /// Range break key. For heat maps it is the inflection key, or, when the label contains
        /// "%", a position in InflectionColors.
        /// </summary>
        private double dValue;
        /// <summary>
        /// Each constructor sets at most one of these four theme fields, and btnColor_Click tests
        /// them in this order.
        /// </summary>
        private UniqueValuesTheme<string> uniqueValuesTheme;
        private RangeTheme rangeTheme;
        private PieTheme pieTheme;
        private BarTheme barTheme;
        /// <summary>
        /// Map view that is refreshed after each accepted edit.
        /// </summary>
        private SharpMap.Forms.MapBox MapBox;
        /// <summary>
        /// Selects the click behaviour: "region" uses the area style dialog, "heatmap" uses the
        /// heat map paths, and any other value uses point colouring.
        /// </summary>
        private string ObjectType = "";
        /// <summary>
        /// Whole-layer sources, used when no theme field is set.
        /// </summary>
        private ThematicShapeLayer Layer;
        private ExcelLayer ELayer;
        private HeatMapLayer HLayer;

        /// <summary>
        /// Unique-values entry. Value is the key under which btnColor_Click registers the edited
        /// Style.
        /// </summary>
        internal ItemControlThematic(VectorStyle _style, string _value, UniqueValuesTheme<string> _thema, SharpMap.Forms.MapBox _mapBox, string type)
        {
            InitializeComponent();
            Style = _style;
            Value = _value;
            uniqueValuesTheme = _thema;
            MapBox = _mapBox;
            ObjectType = type;
            // PointColor must be a SolidBrush, or this cast throws.
            btnColor.ForeColor = ((SolidBrush)Style.PointColor).Color;
            btnColor.Halo = false;
            btnValue.Visible = false;
            lblValue.Text = Value;
            // Region entries switch to another Wingdings 2 character at size 23, coloured with the
            // fill, and show a halo only when the outline has width. Fill must be a SolidBrush,
            // and the halo colour set here is a SolidBrush, which the region dialog casts back.
            if (type == "region")
            {
                btnColor.Text = "\uF0A2";
                btnColor.Font = new Font("Wingdings 2", 23 );
                btnColor.ForeColor = ((SolidBrush)Style.Fill).Color;
                btnColor.Halo = Style.Outline.Width > 0;
                btnColor.HaloWidth = Style.Outline.Width;
                btnColor.HaloColor = new SolidBrush(Style.Outline.Color);
                // Returning here keeps region entries from being overwritten by the symbolizer
                // character below.
                return;
            }
            // A point symbolizer must be a CharacterPointSymbolizer. Its font family and character
            // replace the swatch's, but the designer's font size is kept.
            if (Style.PointSymbolizer != null)
            {
                CharacterPointSymbolizer cpSymbolizer = (CharacterPointSymbolizer)Style.PointSymbolizer;
                btnColor.Font = new Font(cpSymbolizer.Font.FontFamily, btnColor.Font.Size);
                btnColor.Text = ((char)cpSymbolizer.CharacterIndex).ToString();
            }
        }

        /// <summary>
        /// Pie entry. No VectorStyle is involved, so the colour is given directly and Value is the
        /// key for pieTheme.SetStyle.
        /// </summary>
        internal ItemControlThematic(Color _color, string _value, PieTheme _thema, SharpMap.Forms.MapBox _mapBox, string type)
        {
            InitializeComponent();
            Value = _value;
            MapBox = _mapBox;
            ObjectType = type;
            pieTheme = _thema;
            btnColor.ForeColor = _color;
            btnColor.Halo = false;
            btnValue.Visible = false;
            lblValue.Text = Value;
        }

        /// <summary>
        /// Bar entry, built the same way as the pie entry, with Value as the key for
        /// barTheme.SetStyle.
        /// </summary>
        internal ItemControlThematic(Color _color, string _value, BarTheme _thema, SharpMap.Forms.MapBox _mapBox, string type)
        {
            InitializeComponent();
            Value = _value;
            MapBox = _mapBox;
            ObjectType = type;
            barTheme = _thema;
            btnColor.ForeColor = _color;
            btnColor.Halo = false;
            btnValue.Visible = false;
            lblValue.Text = Value;
        }

        /// <summary>
        /// Range-theme entry. dValue is the break value used as the key in rangeTheme, and the value is
        /// shown as a flat button so the break can be edited.
        /// </summary>
        internal ItemControlThematic(VectorStyle _style, string _value,RangeTheme _thema, SharpMap.Forms.MapBox _mapBox, string type,double _dValue)
        {
            InitializeComponent();
            Style = _style;
            Value = _value;
            rangeTheme = _thema;
            MapBox = _mapBox;
            ObjectType = type;
            dValue = _dValue;
            // PointColor must be a SolidBrush here as well.
            btnColor.ForeColor = ((SolidBrush)Style.PointColor).Color;
            btnColor.Halo = false;
            btnValue.Visible = false;
            lblValue.Text = Value;
            lblValue.Visible = false;
            btnValue.Visible = true;
            btnValue.FlatAppearance.BorderSize = 0;
            btnValue.Text = Value;
            // Uses the same region styling as the unique-values entry. This constructor applies no
            // symbolizer character.
            if (type == "region")
            {
                btnColor.Text = "\uF0A2";
                btnColor.Font = new Font("Wingdings 2", 23 );
                btnColor.ForeColor = ((SolidBrush)Style.Fill).Color;
                btnColor.Halo = Style.Outline.Width > 0;
                btnColor.HaloWidth = Style.Outline.Width;
                btnColor.HaloColor = new SolidBrush(Style.Outline.Color);
            }
            lblValue.Text = Value;
        }

        /// <summary>
        /// Entry for a whole ThematicShapeLayer rather than for one theme key.
        /// </summary>
        internal ItemControlThematic(ThematicShapeLayer _layer, string _value, SharpMap.Forms.MapBox _mapBox, string type)
        {
            InitializeComponent();
            Layer = _layer;
            Style = Layer.Style;
            // When the layer has a theme, the style it returns for a null row replaces
            // Layer.Style, but only if that style is a VectorStyle.
            if (Layer.Theme != null)
            {
                IStyle tmpStyle = Layer.Theme.GetStyle(null);
                if (tmpStyle is VectorStyle)
                {
                    Style = (VectorStyle)tmpStyle;
                }
            }
            Value = _value;
            MapBox = _mapBox;
            ObjectType = type;
            btnColor.ForeColor = ((SolidBrush)Style.PointColor).Color;
            btnColor.Halo = false;
            btnValue.Visible = false;
            lblValue.Text = Value;
            if (type == "region")
            {
                btnColor.Text = "\uF0A2";
                btnColor.Font = new Font("Wingdings 2", 23);
                btnColor.ForeColor = ((SolidBrush)Style.Fill).Color;
                btnColor.Halo = Style.Outline.Width > 0;
                btnColor.HaloWidth = Style.Outline.Width;
                btnColor.HaloColor = new SolidBrush(Style.Outline.Color);
            }
            lblValue.Text = Value;
        }
        /// <summary>
        /// ExcelLayer entry. It uses the layer style as it is and does not ask the layer's theme
        /// for a style.
        /// </summary>
        internal ItemControlThematic(ExcelLayer _layer, string _value, SharpMap.Forms.MapBox _mapBox, string type)
        {
            InitializeComponent();
            ELayer = _layer;
            Style = ELayer.Style;
            Value = _value;
            MapBox = _mapBox;
            ObjectType = type;
            btnColor.ForeColor = ((SolidBrush)Style.PointColor).Color;
            btnColor.Halo = false;
            btnValue.Visible = false;
            lblValue.Text = Value;
            if (type == "region")
            {
                btnColor.Text = "\uF0A2";
                btnColor.Font = new Font("Wingdings 2", 23);
                btnColor.ForeColor = ((SolidBrush)Style.Fill).Color;
                btnColor.Halo = Style.Outline.Width > 0;
                btnColor.HaloWidth = Style.Outline.Width;
                btnColor.HaloColor = new SolidBrush(Style.Outline.Color);
            }
            lblValue.Text = Value;
        }

        /// <summary>
        /// _value is the inflection key, or its position when _label contains "%". btnColor_Click
        /// reads it both ways.
        /// </summary>
        internal ItemControlThematic(HeatMapLayer _layer, double _value, string _label, Color _color, SharpMap.Forms.MapBox _mapBox,bool modifyColor)
        {
            InitializeComponent();
            HLayer = _layer;
            Color = _color;
            dValue = _value;
            MapBox = _mapBox;
            ObjectType = "heatmap";
            lblValue.Text = _label;
            // Labels containing "%" stay read-only. Other labels go on the flat button, so their
            // key can be edited through btnValue_Click.
            lblValue.Visible = _label.Contains("%");
            btnValue.Visible = !_label.Contains("%");
            btnValue.FlatAppearance.BorderSize = 0;
            btnValue.Text = _label;
            // Every heat map entry uses this character and font, with no halo.
            btnColor.Text = "\uF0A2";
            btnColor.Font = new Font("Wingdings 2", 23);
            btnColor.ForeColor = Color;
            btnColor.Halo = false;
            btnColor.HaloWidth = 0;
            btnColor.HaloColor = new SolidBrush(Color);
            // When modifyColor is false, the swatch is disabled and its click handler cannot run.
            btnColor.Enabled = modifyColor;
        }

        /// <summary>
        /// Opens a colour dialog for the entry. On OK it updates the swatch, then the source this
        /// entry was built with, and redraws the map. Cancelling changes nothing.
        /// </summary>
        private void btnColor_Click(object sender, EventArgs e)
        {
            if (ObjectType == "region")
            {
                // The dialog starts from the swatch colours. HaloColor must be a SolidBrush, which
                // the region constructors set.
                using (AreaStyleForm frm = new AreaStyleForm(((HaloLabel)sender).ForeColor, ((SolidBrush)((HaloLabel)sender).HaloColor).Color))
                {
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        ((HaloLabel)sender).ForeColor = frm._FillColor;
                        ((HaloLabel)sender).HaloColor = new SolidBrush(frm._BorderColor);
                        // Unique-values and range entries replace Fill and change Outline.Color on
                        // Style, then register Style under their key.
                        if (uniqueValuesTheme != null)
                        {
                            Style.Fill = new SolidBrush(frm._FillColor);
                            Style.Outline.Color = frm._BorderColor;
                            uniqueValuesTheme.SetStyle(Value, Style);
                        }
                        else if (rangeTheme !=null)
                        {
                            Style.Fill = new SolidBrush(frm._FillColor);
                            Style.Outline.Color = frm._BorderColor;
                            rangeTheme.SetStyle(dValue, Style);
                        }
                        else
                        {
                            Style.Fill = new SolidBrush(frm._FillColor);
                            Style.Outline.Color = frm._BorderColor;
                            // With no theme of its own, the entry edits the layer style and also
                            // the theme default, so unmatched features take the new colours. An
                            // ExcelLayer entry has no Layer; its Style was changed in place above.
                            if (this.Layer != null)
                                this.Layer.Style = Style;
                            if (this.Layer != null && this.Layer.Theme != null)
                            {
                                if (this.Layer.Theme is RangeTheme)
                                {
                                    ((RangeTheme)this.Layer.Theme).SetDefaultStyle(Style);
                                }
                                else if (this.Layer.Theme is UniqueValuesTheme<string>)
                                {
                                    ((UniqueValuesTheme<string>)this.Layer.Theme).SetDefaultStyle(Style);
                                }
                            }
                        }
                        MapBox.Refresh();
                    }
                }
            }
            else if (ObjectType == "heatmap")
            {
                // The heat map dialog starts from the stored entry colour, not from the swatch.
                using (ColorPickerDialog frm = new ColorPickerDialog(false))
                {
                    frm.Color = Color;
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        // For a "%" entry, dValue is a position. For example, dValue 1 with keys
                        // {0, 0.5, 1} recolours key 0.5 and Colors[1]. This relies on Colors
                        // following the enumeration order of InflectionColors.
                        if (lblValue.Text.Contains("%"))
                        {
                            HLayer.InflectionColors[HLayer.InflectionColors.ElementAt((int)dValue).Key] = frm.Color;
                            HLayer.Colors[(int)dValue] = frm.Color;
                        }
                        else
                        {
                            // Otherwise dValue is a key. The loop finds its position to update the
                            // matching Colors slot; for example, key 1 in {0, 0.5, 1} is index 2.
                            HLayer.InflectionColors[dValue] = frm.Color;
                            for (int i = 0; i < HLayer.InflectionColors.Count; i++)
                            {
                                if (HLayer.InflectionColors.ElementAt(i).Key == dValue)
                                {
                                    HLayer.Colors[i] = frm.Color;
                                    break;
                                }
                            }
                        }
                        // After the redraw, the legend is rebuilt through the control two parents
                        // up. That control must be a ContentControlHeatMap, or the cast throws.
                        MapBox.Refresh();
                        ((ContentControlHeatMap)this.Parent.Parent).updateLegend(null);
                    }
                }
            }
            else
            {
                // Point colouring for every ObjectType other than "region" and "heatmap".
                using (ColorPickerDialog frm = new ColorPickerDialog(true))
                {
                    frm.Color = ((HaloLabel)sender).ForeColor;
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        ((HaloLabel)sender).ForeColor = frm.Color;
                        // PointColor and Fill take the same colour, and a character symbolizer's
                        // Foreground follows PointColor, so the drawn character matches the
                        // swatch.
                        if (uniqueValuesTheme != null)
                        {
                            Style.PointColor = new SolidBrush(frm.Color);
                            Style.Fill = new SolidBrush(frm.Color);
                            if (Style.PointSymbolizer != null)
                            {
                                ((CharacterPointSymbolizer)Style.PointSymbolizer).Foreground = Style.PointColor;
                            }
                            uniqueValuesTheme.SetStyle(Value, Style);
                        }
                        else if (rangeTheme != null)
                        {
                            Style.PointColor = new SolidBrush(frm.Color);
                            Style.Fill = new SolidBrush(frm.Color);
                            if (Style.PointSymbolizer != null)
                            {
                                ((CharacterPointSymbolizer)Style.PointSymbolizer).Foreground = Style.PointColor;
                            }
                            rangeTheme.SetStyle(dValue, Style);
                        }
                        else if (pieTheme != null)
                        {
                            // Pie and bar themes take a plain colour keyed by Value, with no
                            // VectorStyle.
                            pieTheme.SetStyle(Value, frm.Color);
                        }
                        else if (barTheme != null)
                        {
                            barTheme.SetStyle(Value, frm.Color);
                        }
                        else
                        {
                            Style.PointColor = new SolidBrush(frm.Color);
                            Style.Fill = new SolidBrush(frm.Color);
                            if (Style.PointSymbolizer != null)
                            {
                                ((CharacterPointSymbolizer)Style.PointSymbolizer).Foreground = Style.PointColor;
                            }
                            // A ThematicShapeLayer entry gets the edited Style as its layer style.
                            // For an ExcelLayer entry, the style was edited in place, and its
                            // theme default is set to Style as well.
                            if (this.Layer !=null)
                                this.Layer.Style = Style;
                            if (this.ELayer != null && this.ELayer.Theme!=null)
                            {
                                if (this.ELayer.Theme is RangeTheme)
                                {
                                    ((RangeTheme)this.ELayer.Theme).SetDefaultStyle(Style);
                                }
                                else if (this.ELayer.Theme is UniqueValuesTheme<string>)
                                {
                                    ((UniqueValuesTheme<string>)this.ELayer.Theme).SetDefaultStyle(Style);
                                }
                            }
                        }
                        MapBox.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Edits the numeric key of a heat map or range entry through an input box prefilled with
        /// dValue. An empty answer, which the box also returns on cancel, ends the edit.
        /// </summary>
        private void btnValue_Click(object sender, EventArgs e)
        {
            if (ObjectType == "heatmap")
            {
                string newValue = Microsoft.VisualBasic.Interaction.InputBox("Enter the new value", "Modify thematic value", dValue.ToString());
                if (newValue.Trim().Length > 0)
                {
                    // double.MinValue marks an entry that did not parse.
                    double newKey = double.MinValue;
                    try
                    {
                        newKey = Convert.ToDouble(newValue.Trim());
                    }
                    catch { }
                    // The loop re-prompts only while the parsed key is a different existing key. A
                    // non-numeric entry leaves newKey at double.MinValue, and re-entering dValue
                    // matches dValue; both end the loop. For example, with dValue 0.5 and keys {0,
                    // 0.5, 1}, entering 1 shows the message, while 0.5 or "abc" does not.
                    while ((HLayer.InflectionColors.ContainsKey(newKey) || newValue.Trim().Length == 0 || !Microsoft.VisualBasic.Information.IsNumeric(newValue.Trim())) && newKey!=dValue && newKey>double.MinValue)
                    {
                        MessageBox.Show("The entered value already exists or is invalid, please modify the value.", "Invalid value", MessageBoxButtons.OK);
                        newValue = Microsoft.VisualBasic.Interaction.InputBox("Enter the new value", "Modify thematic value", newValue).Trim();
                        newKey = double.MinValue;
                        try
                        {
                            newKey = Convert.ToDouble(newValue.Trim());
                        }
                        catch { }
                    }
                    try
                    {
                        newKey = Convert.ToDouble(newValue.Trim());
                    }
                    catch { }
                    // A key still at double.MinValue fails the first test below, so an unparsed
                    // entry changes nothing.
                    double KeyToSet = newKey;
                    try { 
                        // The key is renamed only when the entry is a number, the new key is free
                        // and the old one is still present. Re-entering the current value therefore
                        // leaves the layer untouched.
                        if (KeyToSet > double.MinValue && !HLayer.InflectionColors.ContainsKey(KeyToSet) && HLayer.InflectionColors.ContainsKey(dValue))
                        {
                            // The old key is removed and the new one is added with the entry's
                            // stored colour. Every colour is then copied into Colors in dictionary
                            // enumeration order, so the two stay parallel.
                            HLayer.InflectionColors.Remove(dValue);
                            HLayer.InflectionColors.Add(KeyToSet, Color);
                            for (int i = 0; i < HLayer.InflectionColors.Count; i++)
                            {
                                HLayer.Colors[i] = HLayer.InflectionColors.ElementAt(i).Value;
                            }
                            // recalcInflections is set to false before the redraw. The legend is
                            // then rebuilt through the ContentControlHeatMap two parents up.
                            HLayer.recalcInflections = false;
                            MapBox.Refresh();
                            ((ContentControlHeatMap)this.Parent.Parent).updateLegend(null);
                        }
                    }
                    catch { }
                }
            }
            else if (rangeTheme != null)
            {
                
                // Range entries use the same prompt, and here the theme's KeyExist decides whether
                // a key is taken.
                string newValue=Microsoft.VisualBasic.Interaction.InputBox("Enter the new value", "Modify thematic value", dValue.ToString());
                if (newValue.Trim().Length > 0)
                {
                    double newKey = double.MinValue;
                    try
                    {
                        newKey = Convert.ToDouble(newValue.Trim());
                    }
                    catch { }
                    while ((rangeTheme.KeyExist(newKey) || newValue.Trim().Length == 0 || !Microsoft.VisualBasic.Information.IsNumeric(newValue.Trim())) && newKey != dValue && newKey > double.MinValue)
                    {
                        MessageBox.Show("The entered value already exists or is invalid, please modify the value.", "Invalid value", MessageBoxButtons.OK);
                        newValue = Microsoft.VisualBasic.Interaction.InputBox("Enter the new value", "Modify thematic value", newValue).Trim();
                        newKey = double.MinValue;
                        // Unlike the heat map loop, an empty re-entry here ends the whole edit.
                        if (newValue.Trim().Length < 1)
                        {
                            return;
                        }
                        try
                        {
                            newKey = Convert.ToDouble(newValue.Trim());
                        }
                        catch { }
                    }
                    try
                    {
                        newKey = Convert.ToDouble(newValue.Trim());
                    }
                    catch { }
                    double KeyToSet = newKey;
                    // The button text and dValue change only when the entry is a number and the
                    // theme accepts the move from dValue to KeyToSet.
                    if(KeyToSet > double.MinValue && rangeTheme.SetValue(KeyToSet,dValue))
                    {
                        // Every occurrence of the old key's text on the button is replaced. For
                        // example, with dValue 10 and a new key of 15, "10 - 20" becomes "15 -
                        // 20".
                        btnValue.Text = btnValue.Text.Replace(dValue.ToString(), KeyToSet.ToString());
                        // Later colour edits call rangeTheme.SetStyle(dValue, …), so dValue must
                        // follow the new key.
                        dValue = KeyToSet;
                        MapBox.Refresh();
                    }
                }
            }
        }

    }
}
