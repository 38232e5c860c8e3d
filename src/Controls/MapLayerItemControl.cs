using System;
using System.Threading;
using System.Windows.Forms;
using Expander;
using SharpMap.Forms;
using SharpMap.Layers;

namespace ZenreVik.Controls
{
    /// <summary>
    /// Class that will contain an MapLayerItemControl which defines a layer's visual interface composed of a Header and a Content
    /// </summary>
    internal partial class MapLayerItemControl : UserControl
    {
        /// <summary>
        /// Property that indicates if the control can be dragd
        /// </summary>
        public bool AllowDrag { get; set; }

        internal SharpMap.Layers.Layer Layer; //The layer for which we display the informations
        private SharpMap.Forms.MapBox MapBox;

        private Expander.Expander expander1; //Expander whis will display the layer Header and Content
        private Controls.MapLayerItem.HeaderControl header;  //Control used to display Header

        //Variables Needed to Drag and Drop control
        private bool _isDragging = false;
        /// <summary>
        /// _DDradius is compared to the squared distance, not the distance: a move of 5 and 4
        /// pixels gives 25 + 16 = 41 and starts a drag, while 6 and 2 gives 40 and does not.
        /// </summary>
        private int _DDradius = 40;
        private int _mX;
        private int _mY;
        /// <summary>
        /// Initialize the class
        /// </summary>
        /// <param name="_parent">Parent of this control</param>
        /// <param name="_layer">Layer to display</param>
        /// <param name="_mapBox">MapBox used in ZenreVik</param>
        /// <param name="mUiContext">Main thread context</param>
        internal MapLayerItemControl(Control _parent, SharpMap.Layers.Layer _layer, MapBox _mapBox, SynchronizationContext mUiContext)
        {
            // Parent must be set before anything else: the Expander is built on it, its width
            // sizes the header, and its SizeChanged is hooked at the end.
            this.Parent = _parent;
            this.Layer = _layer;
            this.MapBox = _mapBox;

            this.InitializeComponent();

            #region Expander 1
            this.expander1 = new Expander.Expander(this.Parent);
            this.SuspendLayout();

            // 
            // expander1
            // 
            this.expander1.Location = new System.Drawing.Point(3, 3);
            this.expander1.Name = "expander1";
            this.expander1.TabIndex = 0;
            this.Controls.Add(this.expander1);
            #endregion

            //Creatte the HeaderControl
            this.header = new Controls.MapLayerItem.HeaderControl(this.expander1, this.Layer, this.MapBox);
            // The header width follows the parent minus 4 pixels and its height is capped at 100;
            // a 200 pixel wide parent gives a 196 by 100 limit.
            this.header.MaximumSize = new System.Drawing.Size(this.Parent.Width - 4, 100);
            //Set the HeaderControl As expander1 Header
            this.expander1.Header = header;

            //Hook all the mouse move possible events
            this.header.tlpHeader.MouseDown += Header_MouseDown;
            this.header.tlpHeader.MouseMove += Header_MouseMove;
            this.header.tlpHeader.MouseUp += Header_MouseUp;
            this.header.tlpHeader.MouseClick += Header_MouseClick;

            this.AllowDrag = true;

            //Create the correct content's control and afffect it into expander1
            if (this.Layer is HeatMapLayer)
            {
                // While a heat map's VisualizeDataTask is set, the item shows an empty content;
                // otherwise the heat map content also gets the UI thread context.
                if ((this.Layer as HeatMapLayer).VisualizeDataTask != null)
                {
                    this.expander1.Content = new Controls.MapLayerItem.ContentControlEmpty();
                }
                else
                {
                    this.expander1.Content = new Controls.MapLayerItem.ContentControlHeatMap(this.expander1, this.Layer, this.MapBox, mUiContext);
                }
            }

            else if (Layer is ExcelLayer)
            {
                if ((this.Layer as ExcelLayer).VisualizeDataTask != null)
                {
                    this.expander1.Content = new Controls.MapLayerItem.ContentControlEmpty();
                }
                else if ((this.Layer as ExcelLayer).Theme != null)
                {
                    // Only gradient, pie and bar themes get the thematic content; any other theme,
                    // or no theme, falls back to the generic content.
                    if ((this.Layer as ExcelLayer).Theme is SharpMap.Rendering.Thematics.GradientTheme || (this.Layer as ExcelLayer).Theme is SharpMap.Rendering.Thematics.PieTheme || (this.Layer as ExcelLayer).Theme is SharpMap.Rendering.Thematics.BarTheme)
                    {
                        this.expander1.Content = new Controls.MapLayerItem.ContentControlThematic(this.expander1, this.Layer, this.MapBox);
                    }
                    else
                    {
                        this.expander1.Content = new Controls.MapLayerItem.ContentControl(this.expander1, this.Layer, this.MapBox);
                    }
                }
                else
                {
                    this.expander1.Content = new Controls.MapLayerItem.ContentControl(this.expander1, this.Layer, this.MapBox);
                }

            }
            else if (Layer is ThematicShapeLayer)
            {
                if ((this.Layer as ThematicShapeLayer).Theme != null)
                {
                    if ((this.Layer as ThematicShapeLayer).Theme is SharpMap.Rendering.Thematics.GradientTheme || (this.Layer as ThematicShapeLayer).Theme is SharpMap.Rendering.Thematics.PieTheme || (this.Layer as ThematicShapeLayer).Theme is SharpMap.Rendering.Thematics.BarTheme)
                    {
                        this.expander1.Content = new Controls.MapLayerItem.ContentControlThematic(this.expander1, this.Layer, this.MapBox);
                    }
                    else
                    {
                        this.expander1.Content = new Controls.MapLayerItem.ContentControl(this.expander1, this.Layer, this.MapBox);
                    }
                }
                else
                {
                    this.expander1.Content = new Controls.MapLayerItem.ContentControl(this.expander1, this.Layer, this.MapBox);
                }
            }
            else
            {
                this.expander1.Content = new Controls.MapLayerItem.ContentControl(this.expander1, this.Layer, this.MapBox);
            }

            // Dummy expand and collapse, to force initial control layout
            this.expander1.Expand();
            this.expander1.Collapse();
            this.expander1.Refresh();

            // Passing true runs the layout that was held back while the Expander and its parts
            // were added.
            this.ResumeLayout(true);

            // From here on, header and content widths follow every resize of the parent.
            this.Parent.SizeChanged += Parent_SizeChanged;
        }

        /// <summary>
        /// Called when the Layer Parent's Size change, re-apply the new width on Header and Contente
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            // Parent is null once this item has left its container, so the resize is skipped then
            // and the handler released: the container no longer holds the removed item.
            if (this.Parent != null)
            {
                header.MaximumSize = new System.Drawing.Size(this.Parent.Width - 4, 100);
                if (this.expander1.Content != null)
                {
                    // Only the content's width is capped; its height stays unbounded so it can
                    // grow with its rows.
                    this.expander1.Content.MaximumSize = new System.Drawing.Size(this.Parent.Width - 4, int.MaxValue);
                }
            }
            else
                ((Control)sender).SizeChanged -= Parent_SizeChanged;
        }

        /// <summary>
        /// Called when the Header is clicked, gives the focus to the control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Header_MouseClick(object sender, MouseEventArgs e)
        {
            this.Focus(); //raise focus the control on Header MouseClick
        }

        /// <summary>
        /// Event for MouseUp on Header control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Header_MouseUp(object sender, MouseEventArgs e)
        {
            _isDragging = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Same drag detection as OnMouseMove, for presses on the header, whose coordinates are
        /// relative to the header panel as recorded in Header_MouseDown.
        /// </summary>
        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging)
            {
                // A drag needs the left button, a positive radius and AllowDrag; the payload is
                // this item, which the layer panel reads back by its type.
                if (e.Button == MouseButtons.Left && _DDradius > 0 && this.AllowDrag)
                {
                    // calculate the square of the distance between the last point 
                    // and the current one..
                    int x = Math.Abs(_mX - e.X);
                    x *= x;
                    int y = _mY - e.Y;
                    y *= y;
                    //...to avoid a square root ( myPoint.DistanceFromPoint(lastP) );

                    // if mouse has been moved by enough pixels...
                    if (x + y > _DDradius)
                    {
                        // now initiates the drag and drop with all its parameters
                        // please note that the types here do not really matter, as long
                        // as some code is present to handle them as expected.

                        DoDragDrop(this, DragDropEffects.All);


                        // DoDragDrop blocks until the drop ends, so the flag is set afterwards and
                        // stops a second drag until the next MouseDown or MouseUp resets it.
                        _isDragging = true;
                        return; //avoid the "base.On..." call
                    }
                }
                // The base call skips this class's override, so the header path does not run the
                // drag test twice.
                base.OnMouseMove(e);
            }
        }

        private void Header_MouseDown(object sender, MouseEventArgs e)
        {
            this.Focus();

            base.OnMouseDown(e);

            // The press point is the origin for the drag distance, and clearing the flag allows a
            // new drag.
            _mX = e.X;
            _mY = e.Y;
            _isDragging = false;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
        }

        protected override void OnClick(EventArgs e)
        {
            this.Focus();

            base.OnClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.Focus();

            base.OnMouseDown(e);

            // Same origin and reset as for header presses, for presses on the item outside the
            // header.
            _mX = e.X;
            _mY = e.Y;
            _isDragging = false;


        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!_isDragging)
            {
                if (e.Button == MouseButtons.Left && _DDradius > 0 && this.AllowDrag)
                {
                    // calculate the square of the distance between the last point 
                    // and the current one..
                    int x = Math.Abs(_mX - e.X);
                    x *= x;
                    int y = _mY - e.Y;
                    y *= y;
                    //...to avoid a square root ( myPoint.DistanceFromPoint(lastP) );

                    // if mouse has been moved by enough pixels...
                    if (x + y > _DDradius)
                    {
                        // now initiates the drag and drop with all its parameters
                        // please note that the types here do not really matter, as long
                        // as some code is present to handle them as expected.

                        DoDragDrop(this, DragDropEffects.All);


                        _isDragging = true;
                        return; //avoid the "base.On..." call
                    }
                }
                base.OnMouseMove(e);

            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _isDragging = false;
            base.OnMouseUp(e);
        }
    }
}
