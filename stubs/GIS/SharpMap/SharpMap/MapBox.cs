// Stand-in for the customised SharpMap 1.x MapBox: paints Map.GetMap(), pans, zooms (wheel and
// box) and turns the drawing tools into geometries (GeometryDefined) or queries (MapQueryStarted).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using GeoAPI.Geometries;

namespace SharpMap.Forms
{
    /// <summary>
    /// A WinForms control that caches the Map's rendered image, re-rendering it on resize and
    /// refresh, and turns mouse input into view changes or geometries. Pan shifts the cached image
    /// while dragging and moves Map.Center on release, and the wheel zooms by a factor of 1.2
    /// around the cursor. Box tools draw a dashed rectangle and, on release, either zoom, emit a
    /// box geometry, or raise MapQueryStarted. Point tools collect coordinates in _pointArray,
    /// which a double click or mouse release turns into a line or polygon for GeometryDefined.
    /// OnPaint keeps drawing the pending line to the cursor until geometryFinished is set.
    /// </summary>
    public class MapQueryArgs : EventArgs
    {
        public MapQueryArgs(Envelope queryBounds) { QueryBounds = queryBounds; }
        public Envelope QueryBounds { get; }
    }

    public class MapBox : Control
    {
        public enum Tools { None, Pan, PanZoomBox, QueryPoint, QueryPointLayer, QueryBoxLayer, QueryBoxIntersectionLayer, QueryPolygonLayer, FreehandLineLayer, SelectFeaturesPolygon, SelectFeaturesEllipse, MeasureDistance }

        public delegate void MouseEventHandler(Coordinate worldPos, MouseEventArgs imagePos);
        public delegate void GeometryDefinedHandler(IGeometry geometry);

        public new event MouseEventHandler MouseDown;
        public new event MouseEventHandler MouseMove;
        public new event MouseEventHandler MouseUp;
        public event GeometryDefinedHandler GeometryDefined;
        public event EventHandler MapQueryStarted;
        public event EventHandler MapRefreshed;

        public List<Coordinate> _pointArray;
        public bool geometryFinished;

        private Image _image;
        private Point? _dragStart;
        private Point _mouse;

        public MapBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public Map Map { get; set; } = new Map();
        public Tools ActiveTool { get; set; }

        private bool DrawsBox => ActiveTool == Tools.PanZoomBox || ActiveTool == Tools.QueryBoxLayer || ActiveTool == Tools.QueryBoxIntersectionLayer
            || ActiveTool == Tools.SelectFeaturesPolygon || ActiveTool == Tools.SelectFeaturesEllipse;

        public override void Refresh()
        {
            RenderMap();
            base.Refresh();
            MapRefreshed?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseZoomHandler()
        {
            RenderMap();
            Invalidate();
        }

        private void RenderMap()
        {
            if (ClientSize.Width <= 0 || ClientSize.Height <= 0) return;
            Map.Size = ClientSize;
            var old = _image;
            _image = Map.GetMap();
            old?.Dispose();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            RenderMap();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_image == null) RenderMap();
            e.Graphics.Clear(BackColor);
            var shift = ActiveTool == Tools.Pan && _dragStart != null ? new Point(_mouse.X - _dragStart.Value.X, _mouse.Y - _dragStart.Value.Y) : Point.Empty;
            if (_image != null) e.Graphics.DrawImageUnscaled(_image, shift);
            using (var pen = new Pen(Color.Black) { DashStyle = DashStyle.Dash })
            {
                if (_dragStart != null && DrawsBox) e.Graphics.DrawRectangle(pen, Box(_dragStart.Value, _mouse));
                if (_pointArray != null && _pointArray.Count > 0 && (ActiveTool == Tools.MeasureDistance || ActiveTool == Tools.QueryPolygonLayer || ActiveTool == Tools.FreehandLineLayer))
                {
                    var points = _pointArray.Select(Map.WorldToImage).ToList();
                    if (!geometryFinished) points.Add(_mouse);
                    if (points.Count > 1) e.Graphics.DrawLines(pen, points.ToArray());
                }
            }
            base.OnPaint(e);
        }

        private static Rectangle Box(Point a, Point b) => Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));

        private Envelope WorldBox(Rectangle box) => new Envelope(Map.ImageToWorld(box.Location), Map.ImageToWorld(new Point(box.Right, box.Bottom)));

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            _mouse = e.Location;
            var world = Map.ImageToWorld(e.Location);
            MouseDown?.Invoke(world, e);
            if (e.Button != MouseButtons.Left) return;
            if (ActiveTool == Tools.MeasureDistance || ActiveTool == Tools.QueryPolygonLayer)
            {
                if (e.Clicks > 1) FinishPointArray();
                else
                {
                    if (_pointArray == null || geometryFinished) _pointArray = new List<Coordinate>();
                    geometryFinished = false;
                    _pointArray.Add(world);
                }
            }
            else if (ActiveTool == Tools.Pan || ActiveTool == Tools.FreehandLineLayer || DrawsBox)
            {
                _dragStart = e.Location;
                if (ActiveTool == Tools.FreehandLineLayer)
                {
                    _pointArray = new List<Coordinate> { world };
                    geometryFinished = false;
                }
            }
            Invalidate();
        }

        private void FinishPointArray()
        {
            if (_pointArray == null) return;
            var points = _pointArray.ToList();
            geometryFinished = true;
            if (ActiveTool == Tools.MeasureDistance && points.Count > 1)
                GeometryDefined?.Invoke(Map.Factory.CreateLineString(points.ToArray()));
            else if (ActiveTool == Tools.QueryPolygonLayer && points.Count > 2)
                GeometryDefined?.Invoke(Map.Factory.CreatePolygon(Map.Factory.CreateLinearRing(points.Concat(new[] { points[0] }).ToArray()), null));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            _mouse = e.Location;
            var world = Map.ImageToWorld(e.Location);
            MouseMove?.Invoke(world, e);
            if (_dragStart != null && ActiveTool == Tools.FreehandLineLayer) _pointArray?.Add(world);
            if (_dragStart != null || (_pointArray != null && !geometryFinished)) Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _mouse = e.Location;
            MouseUp?.Invoke(Map.ImageToWorld(e.Location), e);
            if (_dragStart == null) return;
            var start = _dragStart.Value;
            _dragStart = null;
            var box = Box(start, e.Location);
            if (ActiveTool == Tools.Pan && box.Width + box.Height > 0)
            {
                Map.Center = new Coordinate(Map.Center.X - (e.X - start.X) * Map.PixelWidth, Map.Center.Y + (e.Y - start.Y) * Map.PixelWidth);
                Refresh();
                return;
            }
            if (ActiveTool == Tools.PanZoomBox && box.Width > 4 && box.Height > 4)
            {
                Map.ZoomToBox(WorldBox(box));
                Refresh();
                return;
            }
            box.Inflate(box.Width < 4 ? 2 : 0, box.Height < 4 ? 2 : 0);
            if (ActiveTool == Tools.QueryBoxLayer || ActiveTool == Tools.QueryBoxIntersectionLayer)
                GeometryDefined?.Invoke(Map.Factory.ToGeometry(WorldBox(box)));
            else if (ActiveTool == Tools.SelectFeaturesPolygon || ActiveTool == Tools.SelectFeaturesEllipse)
                MapQueryStarted?.Invoke(this, new MapQueryArgs(WorldBox(box)));
            else if (ActiveTool == Tools.FreehandLineLayer && _pointArray != null && _pointArray.Count > 1)
            {
                geometryFinished = true;
                GeometryDefined?.Invoke(Map.Factory.CreateLineString(_pointArray.ToArray()));
            }
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var world = Map.ImageToWorld(e.Location);
            if (ActiveTool == Tools.QueryPoint && e.Button != MouseButtons.Right)
                MapQueryStarted?.Invoke(this, new MapQueryArgs(new Envelope(world)));
            else if (ActiveTool == Tools.QueryPointLayer && e.Button == MouseButtons.Left)
                GeometryDefined?.Invoke(Map.Factory.CreatePoint(world));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            var before = Map.ImageToWorld(e.Location);
            Map.Zoom *= e.Delta > 0 ? 1 / 1.2 : 1.2;
            var after = Map.ImageToWorld(e.Location);
            Map.Center = new Coordinate(Map.Center.X + before.X - after.X, Map.Center.Y + before.Y - after.Y);
            Refresh();
        }
    }
}
