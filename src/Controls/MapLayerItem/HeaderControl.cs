/*
 * Builds the header row for one map layer's entry: a visibility checkbox, a colour or symbol
 * swatch, the layer name, an expand toggle and a delete button that starts hidden. The constructor
 * looks at the layer's type, style and theme to decide what the swatch shows and which clicks are
 * wired up. Clicking the swatch opens a style dialog or a colour picker. The dialogs are given
 * this control, and the shared fields FillColor, BorderColor, Symbol, SymbolFont and setSymbol
 * carry their choices back, which btnColor_Click then writes into the layer style before
 * refreshing the map. Clicking the name renames the layer and its "_labels" companion, and the
 * checkbox switches both on or off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenreVik.Helpers;
using Expander;
using SharpMap.Forms;
using SharpMap.Layers;
using SharpMap.Styles;
using Cyotek.Windows.Forms;

namespace ZenreVik.Controls.MapLayerItem
{
    /// <summary>
    /// User control containing the layer name, toggle, color and remove buttons. Also calls styling dialogs and toolbars.
    /// </summary>
    internal partial class HeaderControl : UserControl
    {
        /// <summary>
        /// Fixed at construction: btnToggle toggles Expander, its StateChanged event swaps the
        /// toggle image, and its Content is searched for the legend items when a thematic symbol
        /// changes.
        /// </summary>
        private Expander.Expander Expander;
        private Layer Layer;
        private MapBox MapBox;
        /// <summary>
        /// Working colours shared with the style dialogs; FillColor starts as the swatch colour
        /// captured at the end of the constructor, and BorderColor is only read from the style for
        /// plain VectorLayer instances.
        /// </summary>
        internal Color FillColor;
        internal Color BorderColor;
        /// <summary>
        /// Character code and font name of the point glyph; the constructor fills them from a
        /// CharacterPointSymbolizer, and btnColor_Click casts Symbol back to a char to draw it on
        /// the swatch and the legend items.
        /// </summary>
        internal int Symbol;
        internal string SymbolFont;
        /// <summary>
        /// Reset at the start of every swatch click; after a style dialog closes, the style is
        /// applied only when this flag has become true.
        /// </summary>
        internal bool setSymbol = false;
        /// <summary>
        /// Header control class for layer header
        /// </summary>
        /// <param name="_expander">The expander</param>
        /// <param name="_layer">The corresponding layer</param>
        /// <param name="_mapBox">Reference to the mapbox object</param>
        internal HeaderControl(Expander.Expander _expander, Layer _layer, MapBox _mapBox)
        {
            // Must run first because every control used below, including lblName.Parent, is
            // created inside InitializeComponent.
            InitializeComponent();
            Expander = _expander;
            Layer = _layer;
            MapBox = _mapBox;

            // A height of 0 leaves the height unconstrained, so a long name wraps within the table
            // panel's width instead of widening the header.
            lblName.MaximumSize = new Size(lblName.Parent.Width, 0);
            // Keeps the toggle icon in step with the expander however it is opened or closed, not
            // only through btnToggle.
            Expander.StateChanged += delegate
            {
                btnToggle.Image = Expander.Expanded ? Properties.Resources.Collapse : Properties.Resources.Expand;
            };

            // The outline halo is off by default and is switched back on only for a vector outline
            // or a character point symbol.
            btnColor.Halo = false;
            if (Layer is VectorLayer)
            {
                // These casts assume a VectorStyle with a SolidBrush fill; any other brush type
                // would throw here.
                var vStyle = (VectorStyle)Layer.Style;
                btnColor.ForeColor = ((System.Drawing.SolidBrush)vStyle.Fill).Color;
                btnColor.HaloColor = new SolidBrush(vStyle.Outline.Color);
                btnColor.Text = "\uF0A2";
                btnColor.Font = new Font("Wingdings 2", 23);
                btnColor.Halo = vStyle.EnableOutline;
                BorderColor = vStyle.Outline.Color;
                lblName.Click += lblName_Click;
            }
            else if (Layer is ThematicShapeLayer)
            {
                // Thematic shape layers show a fixed icon, and their click handler is removed, so
                // the swatch no longer opens a dialog; renaming stays available.
                btnColor.ForeColor = System.Drawing.Color.Transparent;
                btnColor.Image = Properties.Resources.thematic_transparent;
                btnColor.Click -= btnColor_Click;
                toolTip1.SetToolTip(btnColor, "Thematic layer");
                btnColor.Cursor = DefaultCursor;
                btnColor.Text = "i";
                lblName.Click += lblName_Click;
            }
            else if (Layer is ExcelLayer)
            {
                // While the data task is still set, the layer is treated as loading: the swatch is
                // replaced by a spinner, and the delete button is shown so the task can be
                // cancelled.
                if (((ExcelLayer)Layer).VisualizeDataTask != null)
                {
                    btnColor.Visible = false;
                    var PctLoading = new PictureBox();
                    PctLoading.Size = btnColor.Size;
                    PctLoading.Location = btnColor.Location;
                    PctLoading.Image = Properties.Resources.loading;
                    // Adding the spinner to column 1 puts it in the swatch's cell, where the
                    // hidden swatch would otherwise appear.
                    tlpHeader.Controls.Add(PctLoading, 1, 0);
                    btnToggle.Visible = false;
                    btnDelete.Visible = true;
                }
                else if (((ExcelLayer)Layer).Theme != null)
                {
                    // A gradient theme keeps the live swatch in the base point colour.
                    // Unique-value, range, pie and bar themes show an icon instead.
                    if (((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.GradientTheme)
                    {
                        var vStyle = (VectorStyle)Layer.Style;
                        btnColor.ForeColor = ((System.Drawing.SolidBrush)vStyle.PointColor).Color;
                    }
                    else if (((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.UniqueValuesTheme<string> || ((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.RangeTheme || ((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.PieTheme || ((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.BarTheme)
                    {
                        btnColor.ForeColor = System.Drawing.Color.Transparent;
                        btnColor.Image = Properties.Resources.thematic_transparent;
                        if (((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.PieTheme)
                        {
                            btnColor.Image = Properties.Resources.PieChart;
                        }
                        else if (((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.BarTheme)
                        {
                            btnColor.Image = Properties.Resources.BarChart;
                        }
                        // Only pie and bar themes lose the click handler; unique-value and range
                        // themes keep it so btnColor_Click can open the SymbolForm for them.
                        if (!(((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.UniqueValuesTheme<string>) && !(((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.RangeTheme))
                        {
                            btnColor.Click -= btnColor_Click;
                        }
                        toolTip1.SetToolTip(btnColor, "Thematic layer");
                        btnColor.Cursor = DefaultCursor;
                        btnColor.Text = "i";
                    }
                }
                else 
                {
                    var vStyle = (VectorStyle)Layer.Style;
                    btnColor.ForeColor = ((System.Drawing.SolidBrush)vStyle.PointColor).Color;
                    // Any exception while reading the symbolizer is swallowed, leaving the swatch
                    // in the plain point colour with the default glyph.
                    try
                    {
                        // For a character symbol, the glyph is drawn as text in the symbol's font
                        // at the swatch's own size, and Symbol and SymbolFont are stored for later
                        // reapplication.
                        if (((VectorStyle)Layer.Style).PointSymbolizer != null && ((VectorStyle)Layer.Style).PointSymbolizer is SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)
                        {
                            var pointSymbol = (SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)vStyle.PointSymbolizer;
                            btnColor.HaloColor = pointSymbol.HaloBrush;
                            btnColor.Text = ((char)pointSymbol.CharacterIndex).ToString();
                            btnColor.Font = new Font(pointSymbol.Font.Name, btnColor.Font.Size);
                            btnColor.Halo = true;
                            Symbol = pointSymbol.CharacterIndex;
                            SymbolFont = pointSymbol.Font.Name;
                        }
                    }
                    catch
                    {

                    }
                }
                lblName.Click += lblName_Click;
            }
            else if (Layer is HeatMapLayer)
            {
                // Heat map layers follow the same loading pattern as Excel layers but never show
                // the delete button.
                if (((HeatMapLayer)Layer).VisualizeDataTask != null)
                {
                    btnColor.Visible = false;
                    var PctLoading = new PictureBox();
                    PctLoading.Size = btnColor.Size;
                    PctLoading.Location = btnColor.Location;
                    PctLoading.Image = Properties.Resources.loading;
                    tlpHeader.Controls.Add(PctLoading, 1, 0);
                    btnToggle.Visible = false;
                }
                else
                {
                    btnColor.ForeColor = System.Drawing.Color.Transparent;
                    btnColor.Image = Properties.Resources.heatmap;
                    btnColor.Click -= btnColor_Click;
                    btnColor.Cursor = Cursors.Default;
                    toolTip1.SetToolTip(btnColor, "Heatmap layer");
                }
                // Renaming is offered only when singleLayer is true; otherwise the name label
                // stays inert.
                if (((HeatMapLayer)Layer).singleLayer)
                {
                    lblName.Click += lblName_Click;
                }

            }
            else if (Layer is WmsLayer || Layer is TileAsyncLayer)
            {
                // WMS and tile layers always show a globe icon and have no style dialog.
                btnColor.ForeColor = System.Drawing.Color.Transparent;
                btnColor.Image = Properties.Resources.globe_blue;
                btnColor.Click -= btnColor_Click;
                btnColor.Cursor = Cursors.Default;
                toolTip1.SetToolTip(btnColor, "WMS layer");
            }
            // Captures whatever the branches above left in ForeColor, for example Transparent for
            // icon swatches, as the starting colour for the picker.
            FillColor = btnColor.ForeColor;
            // Long names are cut for display only; a 30-character name shows its first 25
            // characters plus "..", 27 characters in all, while Layer.LayerName keeps the full
            // text.
            if (Layer.LayerName.Length > 25)
            {
                lblName.Text = Layer.LayerName.Substring(0, 25) + "..";
            }
            else
            {
                lblName.Text = Layer.LayerName;
            }
            // Setting Checked raises CheckedChanged only when the value changes, so an enabled
            // layer triggers cbVisible_CheckedChanged once during construction, which writes the
            // same state back and refreshes the map.
            cbVisible.Checked = Layer.Enabled;
        }

        /// <summary>
        /// Button to toggle expander
        /// </summary>
        private void btnToggle_Click(object sender, EventArgs e)
        {
            // The image update happens through the StateChanged handler attached in the
            // constructor.
            Expander.Toggle();
        }

        /// <summary>
        /// Rename a layer
        /// </summary>
        private void lblName_Click(object sender, EventArgs e)
        {
            // The old name is kept so the "_labels" companion layer can still be found after the
            // rename.
            var oldName = Layer.LayerName;
            var newName = Microsoft.VisualBasic.Interaction.InputBox("Enter the new name for the layer", "Rename Layer", Layer.LayerName, -1, -1);
            // A reply that is empty or only whitespace, including Cancel, skips the rename
            // entirely.
            if (newName.Trim().Length > 0)
            {
                // Keep asking until the name is at most 30 characters and not used by another
                // layer; an empty reply (Cancel) leaves the name unchanged. Keeping the current
                // name is always accepted.
                while ((MapBox.Map.Layers[newName.Trim()] != null || newName.Trim().Length == 0 || newName.Trim().Length > 30) && newName.Trim() != Layer.LayerName)
                {
                    if (newName.Trim().Length > 30)
                    {
                        MessageBox.Show("The entered layername can only be 30 characaters long, please modify the name.", "Invalid name", MessageBoxButtons.OK);
                    }
                    else
                    {
                        MessageBox.Show("The entered layername already exists or is invalid, please modify the name.", "Invalid name", MessageBoxButtons.OK);
                    }
                    // From here on the reply is trimmed, and an empty reply ends the method with
                    // the layer unchanged.
                    newName = Microsoft.VisualBasic.Interaction.InputBox("Enter the new name for the layer", "Rename Layer", newName, -1, -1).Trim();
                    if (newName.Length < 1)
                    {
                        return;
                    }
                }
                // The label shows the full new name here without the 25-character cut the
                // constructor applies.
                Layer.LayerName = newName.Trim();
                lblName.Text = Layer.LayerName;
                try
                {

                    // Label layers are found by the naming convention layer name plus "_labels";
                    // any failure during that rename is ignored, so the main rename stands.
                    if (MapBox.Map.Layers[oldName + "_labels"] != null)
                        MapBox.Map.Layers[oldName + "_labels"].LayerName = newName.Trim() + "_labels";
                }
                catch
                {
                }
                // Redraws the map so the new layer name takes effect.
                MapBox.Refresh();
            }
        }

        /// <summary>
        /// Call the style dialog or the color picker
        /// </summary>
        private void btnColor_Click(object sender, EventArgs e)
        {
            // Stays true unless a style dialog is shown; in that case the colour picker is
            // skipped.
            bool colorDialog = true;
            setSymbol = false;
            // The cast runs for every layer type that keeps this handler, so the layer style must
            // be a VectorStyle.
            var vStyle = (VectorStyle)Layer.Style;
            if (Layer is ExcelLayer)
            {
                //grootte & SYMBOL
                if (((ExcelLayer)Layer).Theme == null)
                {
                    // An Excel layer without a theme opens StyleForm only when its points use a
                    // character symbol; otherwise it falls back to the colour picker.
                    if (vStyle.PointSymbolizer != null && vStyle.PointSymbolizer is SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)
                    {
                        using (var styleDlg = new ZenreVik.Forms.StyleForm(this))
                        {
                            styleDlg.ShowDialog();
                            colorDialog = false;
                        }
                    }
                }
                // KLEUR & SYMBOL
                else if ((((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.UniqueValuesTheme<string> || ((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.RangeTheme) && vStyle.PointSymbolizer != null)
                {
                    // Unique-value and range themes with a point symbolizer open SymbolForm to
                    // choose a glyph; other themes go to the colour picker.
                    using (var styleDlg = new ZenreVik.Forms.SymbolForm(this))
                    {
                        styleDlg.ShowDialog();
                        colorDialog = false;
                    }
                }
            }
            else if (Layer is VectorLayer)
            {
                // Vector and thematic shape layers without a theme use AreaStyleForm; with a theme
                // they fall back to the picker.
                if (((VectorLayer)Layer).Theme == null)
                {
                    using (var styleDlg = new ZenreVik.Forms.AreaStyleForm(this))
                    {
                        styleDlg.ShowDialog();
                        colorDialog = false;
                    }
                }
            }
            else if (Layer is ThematicShapeLayer)
            {
                if (((ThematicShapeLayer)Layer).Theme == null)
                {
                    using (var styleDlg = new ZenreVik.Forms.AreaStyleForm(this))
                    {
                        styleDlg.ShowDialog();
                        colorDialog = false;
                    }
                }
            }
            if (colorDialog)
            {
                using (ColorPickerDialog cpd = new ColorPickerDialog(true))
                {
                    // The sender is the swatch, so the picker opens on the colour it currently
                    // shows. Cancelling leaves FillColor unchanged, but the apply step below still
                    // runs with that colour.
                    cpd.Color = ((Label)sender).ForeColor;
                    if (cpd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        FillColor = cpd.Color;
                    }
                }
            }
            // The style is rewritten after the colour picker or when a dialog set setSymbol; a
            // dialog that leaves it false changes nothing here.
            if (colorDialog || setSymbol)
            {
                ((Label)sender).ForeColor = FillColor;
                if (Layer is VectorLayer)
                {
                    // Fill and point colour both take FillColor, and lines and outlines take
                    // BorderColor. For a gradient theme, both end styles get the same fill, so the
                    // gradient collapses to one colour.
                    vStyle.Fill = new System.Drawing.SolidBrush(FillColor);
                    vStyle.PointColor = new System.Drawing.SolidBrush(FillColor);
                    vStyle.Line.Color = BorderColor;
                    vStyle.Outline.Color = BorderColor;
                    btnColor.HaloColor = new SolidBrush(vStyle.Line.Color);
                    if (((VectorLayer)Layer).Theme != null && ((VectorLayer)Layer).Theme is SharpMap.Rendering.Thematics.GradientTheme)
                    {
                        var theme = (SharpMap.Rendering.Thematics.GradientTheme)((VectorLayer)Layer).Theme;
                        ((VectorStyle)theme.MaxStyle).Fill = new System.Drawing.SolidBrush(FillColor);
                        ((VectorStyle)theme.MinStyle).Fill = new System.Drawing.SolidBrush(FillColor);
                    }
                }
                else if (Layer is ThematicShapeLayer)
                {
                    vStyle.Fill = new System.Drawing.SolidBrush(FillColor);
                    vStyle.PointColor = new System.Drawing.SolidBrush(FillColor);
                    vStyle.Line.Color = BorderColor;
                    vStyle.Outline.Color = BorderColor;
                    btnColor.HaloColor = new SolidBrush(vStyle.Line.Color);
                    if (((ThematicShapeLayer)Layer).Theme != null && ((ThematicShapeLayer)Layer).Theme is SharpMap.Rendering.Thematics.GradientTheme)
                    {
                        var theme = (SharpMap.Rendering.Thematics.GradientTheme)((ThematicShapeLayer)Layer).Theme;
                        ((VectorStyle)theme.MaxStyle).Fill = new System.Drawing.SolidBrush(FillColor);
                        ((VectorStyle)theme.MinStyle).Fill = new System.Drawing.SolidBrush(FillColor);
                    }
                }
                else if (Layer is ExcelLayer)
                {
                    // Points get the full colour, and the fill gets the same colour at alpha 140
                    // of 255, about 55 percent opaque.
                    vStyle.PointColor = new System.Drawing.SolidBrush(FillColor);
                    vStyle.Fill = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(140, FillColor));
                    if (((ExcelLayer)Layer).Theme != null)
                    {
                        if (((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.GradientTheme)
                        {
                            var theme = (SharpMap.Rendering.Thematics.GradientTheme)((ExcelLayer)Layer).Theme;
                            ((VectorStyle)theme.MaxStyle).PointColor = new System.Drawing.SolidBrush(FillColor);
                            ((VectorStyle)theme.MinStyle).PointColor = new System.Drawing.SolidBrush(FillColor);
                        }
                        else if (((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.UniqueValuesTheme<string>)
                        {
                            var theme = (SharpMap.Rendering.Thematics.UniqueValuesTheme<string>)((ExcelLayer)Layer).Theme;
                            // Each theme style's glyph and font are replaced by Symbol and
                            // SymbolFont at that style's size, and the style is stored again with
                            // SetStyle; colours per value stay untouched.
                            foreach (var val in theme.UniqueValues)
                            {
                                var thisVectorStyle = (VectorStyle)theme.GetStyle(val);
                                if (thisVectorStyle.PointSymbolizer != null)
                                {
                                    var pointSymbol = (SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)thisVectorStyle.PointSymbolizer;
                                    pointSymbol.CharacterIndex = Symbol;
                                    pointSymbol.Font = new Font(SymbolFont, pointSymbol.Font.Size);
                                }
                                theme.SetStyle(val, thisVectorStyle);
                            }
                            // The legend items in the expander's content panel are updated to
                            // match, so the panel's controls are assumed to be ItemControlThematic
                            // instances.
                            foreach (ItemControlThematic iThemControl in ((ContentControl)Expander.Content).pnlLegend.Controls)
                            {
                                iThemControl.btnColor.Text = ((char)Symbol).ToString();
                                iThemControl.btnColor.Font = new Font(SymbolFont, iThemControl.btnColor.Font.Size);
                            }
                        }
                        else if (((ExcelLayer)Layer).Theme is SharpMap.Rendering.Thematics.RangeTheme)
                        {
                            var theme = (SharpMap.Rendering.Thematics.RangeTheme)((ExcelLayer)Layer).Theme;
                            foreach (double val in theme.UniqueValues)
                            {
                                var thisVectorStyle = (VectorStyle)theme.GetStyle(val);
                                if (thisVectorStyle.PointSymbolizer != null)
                                {
                                    var pointSymbol = (SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)thisVectorStyle.PointSymbolizer;
                                    pointSymbol.CharacterIndex = Symbol;
                                    pointSymbol.Font = new Font(SymbolFont, pointSymbol.Font.Size);
                                }
                                theme.SetStyle(val, thisVectorStyle);
                            }
                            foreach (ItemControlThematic iThemControl in ((ContentControl)Expander.Content).pnlLegend.Controls)
                            {
                                iThemControl.btnColor.Text = ((char)Symbol).ToString();
                                iThemControl.btnColor.Font = new Font(SymbolFont, iThemControl.btnColor.Font.Size);
                            }
                        }
                    }
                    else if (vStyle.PointSymbolizer != null && vStyle.PointSymbolizer is SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)
                    {
                        // An unthemed character symbol takes the new colour and glyph, with a halo
                        // brush derived from FillColor by the Functions helpers; the swatch
                        // mirrors the same glyph and halo.
                        var pointSymbol = (SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)vStyle.PointSymbolizer;
                        pointSymbol.Foreground = new System.Drawing.SolidBrush(FillColor);
                        pointSymbol.HaloBrush = new System.Drawing.SolidBrush(Functions.BlackWhite(Functions.InvertColor(FillColor)));
                        btnColor.HaloColor = pointSymbol.HaloBrush;
                        btnColor.Text = ((char)Symbol).ToString();
                        btnColor.Font = new Font(SymbolFont, btnColor.Font.Size);
                        pointSymbol.CharacterIndex = Symbol;
                        pointSymbol.Font = new Font(SymbolFont, pointSymbol.Font.Size);
                    }
                    // For layers whose GeoType is "wkt", compared case-insensitively, line colour
                    // follows the fill as well.
                    if (((ExcelLayer)Layer).GeoType.Equals("wkt", StringComparison.CurrentCultureIgnoreCase))
                    {
                        vStyle.Line.Color = FillColor;
                    }
                }
                // The edited style is reassigned to the layer before the map is redrawn.
                Layer.Style = vStyle;
                MapBox.Refresh();
            }
        }

        /// <summary>
        /// Toggle the layer visibility
        /// </summary>
        private void cbVisible_CheckedChanged(object sender, EventArgs e)
        {
            // The label layer is found by the same "_labels" naming rule used for renaming; a
            // missing layer gives null and is skipped.
            Layer.Enabled = cbVisible.Checked;
            LabelLayer labelLayer = (LabelLayer)MapBox.Map.Layers[Layer.LayerName + "_labels"];
            if (labelLayer != null)
            {
                if (Layer is ExcelLayer)
                {
                    ExcelLayer layer = (ExcelLayer)Layer;
                    // Excel label layers follow visibility only when a label column is chosen and
                    // is not "None"; other label layers follow it when their LabelColumn is set.
                    if (layer.labelColumn != null && layer.labelColumn.Trim().Length > 0 && layer.labelColumn != "None")
                    {
                        labelLayer.Enabled = Layer.Enabled;
                    }
                }
                else
                {
                    if (labelLayer.LabelColumn != null)
                    {
                        labelLayer.Enabled = Layer.Enabled;
                    }
                }

            }
            // For the layer with this exact name, a vector layer named "Selection" is removed from
            // the map, whichever way the checkbox was changed.
            if (Layer.LayerName == "Kadaster DKK")
            {
                var locationLayer = MapBox.Map.GetLayerByName("Selection");
                if (locationLayer != null && locationLayer is VectorLayer)
                {
                    MapBox.Map.Layers.RemoveLayer(locationLayer);
                }

            }
            // Redraws the map once after all visibility changes.
            MapBox.Refresh();
        }

        private void ExpanderResize(object sender, EventArgs e)
        {
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Delete only cancels a running data task through its token; the button is visible
            // only while the Excel layer is loading.
            if (Layer is ExcelLayer && ((ExcelLayer)Layer).VisualizeDataTask != null && ((ExcelLayer)Layer).VisualizeDataToken != null)
            {
                ((ExcelLayer)Layer).VisualizeDataToken.Cancel();
            }
        }
    }
}
