/*
 * Renders a map layer by collecting geometries, handing them to an Algorithm instance, running it
 * with the chosen ClusterType and letting it draw the result. Render checks the map center and the
 * data source, maps the view envelope into the source coordinate system, then calls RenderCluster
 * before the base Layer rendering. RenderCluster flattens the layer style into vector styles. For
 * each enabled one, it gathers geometries from this layer's own DataSource when singleLayer is
 * true, otherwise from the feature providers of the map's ExcelLayer instances. RenderGeometry
 * draws one geometry by its OGC type, and the two ExecuteIntersectionQuery overloads query the
 * DataSource under a lock and name the new result table after the layer.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Rendering;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;
using DotSpatial.Projections;
using GeoAPI.Features;
using GeoAPI.Geometries;
using Geometry = GeoAPI.Geometries.IGeometry;
using GeoAPI;

using System.Windows.Forms;
using Newtonsoft.Json;

namespace SharpMap.Layers
{
     /// <summary>
     /// Represents a layer that shows its data with different clusters
     /// </summary>
     [Serializable]
     public class ClusterLayer : Layer
     {
          /// <summary>
          /// Passed to the VectorRenderer polygon calls in RenderGeometry; stays false unless set
          /// through ClippingEnabled.
          /// </summary>
          private bool _clippingEnabled;
          private IProvider _dataSource;
          private SmoothingMode _smoothingMode;
          private ITheme _theme;
          /// <summary>
          /// Selects the geometry source in RenderCluster: true reads this layer's DataSource
          /// inside the view, false (the default) gathers points from the map's ExcelLayer layers.
          /// </summary>
          public bool singleLayer;

          /// <summary>
          /// Initializes a layer
          /// </summary>
          /// <param name="layername">Name of layer</param>
          public ClusterLayer(string layername)
               : base(new VectorStyle())
          {
               LayerName = layername;
               // Set here so the default matches the property's documentation; Render copies it
               // onto the Graphics on every call.
               SmoothingMode = SmoothingMode.AntiAlias;
          }

          /// <summary>
          /// Initializes a layer
          /// </summary>
          /// <param name="layername">Name of layer</param>
          /// <param name="dataSource">The datasource for this layer</param>
          public ClusterLayer(string layername, IProvider dataSource)
               : this(layername)
          {
               // The source may still be null here; Envelope, the SRID getter and Render throw
               // ApplicationException if it is null when they run.
               _dataSource = dataSource;
          }

          /// <summary>
          /// Specifies the thematic rules applied for the layer
          /// </summary>
          public Dictionary<string, ITheme> Themes { get; set; }

          public ITheme Theme
          {
               get { return _theme; }
               set { _theme = value; }
          }

          /// <summary>
          /// Read only by RenderGeometry, which forwards it to the polygon and multipolygon drawing
          /// calls.
          /// </summary>
          public bool ClippingEnabled
          {
               get { return _clippingEnabled; }
               set { _clippingEnabled = value; }
          }

          /// <summary>
          /// Gets or sets the modifier to use when rendering. Default is <see cref="SmoothingMode.AntiAlias"/>
          /// </summary>
          public SmoothingMode SmoothingMode
          {
               get { return _smoothingMode; }
               set { _smoothingMode = value; }
          }

          /// <summary>
          /// Gets or set the datasource for this layer
          /// </summary>
          public IProvider DataSource
          {
               get { return _dataSource; }
               set { _dataSource = value; }
          }

          /// <summary>
          /// Gets or sets the style for the layer
          /// </summary>
          public VectorStyle Style { get { return base.Style as VectorStyle; } set { base.Style = value; } }

          /// <summary>
          /// Returns the extent of the layer
          /// </summary>
          /// <returns>Bounding box corresponding to the extent of the features in the layer</returns>
          public override Envelope Envelope
          {
               // Reports the data source extent in map coordinates, opening the provider only for
               // the duration of the call if it was closed.
               get
               {
                    if (DataSource == null)
                         throw new ApplicationException("DataSource property not set on layer '" + LayerName + "'");

                    Envelope box;
                    // Locking on the provider serializes this with RenderCluster and the
                    // intersection queries, which lock the same object.
                    lock (_dataSource)
                    {
                         // Remembering the open state means a caller that opened the provider
                         // beforehand still finds it open afterwards.
                         var wasOpen = DataSource.IsOpen;
                         if (!wasOpen)
                              DataSource.Open();
                         box = DataSource.GetExtents();
                         if (!wasOpen)
                              DataSource.Close();
                    }
                    // The extent is in source coordinates, so it is transformed Source to Target
                    // to match the map.
                    if (CoordinateTransformation != null)
                         return GeometryTransform.TransformBox(box, this.CoordinateTransformation.Source, this.CoordinateTransformation.Target);
                    return box;
               }
          }

          /// <summary>
          /// Gets or sets the Spatial Reference ID (CRS)
          /// </summary>
          public override int SRID
          {
               get
               {
                    if (DataSource == null)
                         throw new ApplicationException("DataSource property not set on layer '" + LayerName + "'");

                    return DataSource.SRID;
               }
               // Forwards straight to DataSource, so with no source set this throws
               // NullReferenceException rather than the getter's ApplicationException.
               set
               {
                    DataSource.SRID = value;
               }
          }

          /// <summary>
          /// Renders the cluster layer
          /// </summary>
          /// <param name="g">graphics object reference</param>
          /// <param name="map">the map</param>
          public override void Render(Graphics g, Map map)
          {
               // This check runs before the data source check, so a missing center is reported
               // first.
               if (map.Center == null)
               {
                    throw (new ApplicationException("Cannot render map. View center not specified"));
               }

               g.SmoothingMode = SmoothingMode;

               Envelope envelope = map.Envelope;

               // The map envelope is in map (target) coordinates; transforming Target to Source
               // gives the box in the provider's coordinates, which GetGeometriesInView expects.
               if (CoordinateTransformation != null)
               {
                    envelope = GeometryTransform.TransformBox(envelope, this.CoordinateTransformation.Target, this.CoordinateTransformation.Source);
               }

               if (DataSource == null)
                    throw new ApplicationException("DataSource property not set on layer '" + LayerName + "'");

               // Clusters are drawn before base.Render, so anything the base class draws lands on
               // top of them.
               RenderCluster(g, map, envelope);

               base.Render(g, map);
          }

          /// <summary>
          /// Overload of Layer.Dispose(). By default this method disposes the DataSource field.
          /// </summary>
          protected override void ReleaseManagedResources()
          {
               // Disposes the provider itself, so any other layer holding the same provider object
               // loses it as well.
               if (DataSource != null)
                    DataSource.Dispose();

               base.ReleaseManagedResources();
          }

          protected void RenderCluster(Graphics g, Map map, Envelope envelope)
          {
               if (!(Style.Enabled))
                    return;

               // Returns null when the style is neither a GroupStyle nor a VectorStyle, in which
               // case nothing is drawn.
               IStyle[] stylesToRender = GetStylesToRender(this.Style);
               if (stylesToRender == null)
                    return;

               foreach (IStyle style in stylesToRender)
               {
                    if (style is VectorStyle && style.Enabled)
                    {
                         // clone the style as other threads may use it too.
                         using (VectorStyle vectorStyle = (style as VectorStyle).Clone())
                         {
                              if (vectorStyle != null)
                              {
                                   // A fresh Algorithm per style, so geometries gathered for one
                                   // style never carry into the next; each enabled style repeats
                                   // the whole collection step.
                                   Algorithm cluster = new Algorithm(this, map);
                                   cluster.g = g;
                                   cluster.style = vectorStyle;



                                   if (singleLayer)
                                   {
                                        List<Geometry> features;
                                        lock (_dataSource)
                                        {
                                             // Same open-if-closed pattern as Envelope, so a
                                             // provider opened by the caller stays open.
                                             var wasOpen = DataSource.IsOpen;
                                             if (!wasOpen)
                                                  DataSource.Open();
                                             // Copied into a list so the loop below can replace
                                             // entries with their transformed versions in place.
                                             features = new List<Geometry>(DataSource.GetGeometriesInView(envelope));
                                             if (!wasOpen)
                                                  DataSource.Close();
                                        }

                                        for (int i = 0; i < features.Count; i++)
                                        {
                                             if (CoordinateTransformation != null)
                                             {
                                                  // Transforms Source to Target so clustered
                                                  // geometries are in map coordinates; a null result
                                                  // is skipped by the check below.
                                                  features[i] = GeometryTransform.TransformGeometry(features[i], this.CoordinateTransformation.Source, this.CoordinateTransformation.Target, this.CoordinateTransformation.TargetFactory);
                                             }

                                             if (features[i] != null)
                                             {
                                                  cluster.AddGeometry(features[i]);
                                             }
                                        }
                                   }
                                   else
                                   {
                                        // Iterates over a copy of the layer collection rather than
                                        // the live collection.
                                        ILayer[] layers = new ILayer[map.Layers.Count];
                                        map.Layers.CopyTo(layers, 0);
                                        // Copies the untransformed map envelope and grows it by a
                                        // tenth of Zoom on every side; with Zoom 1000 the box
                                        // extends 100 units beyond each edge, so points just
                                        // outside the view still join clusters.
                                        Envelope env = new Envelope(map.Envelope);
                                        env.ExpandBy(map.Zoom * 0.1);

                                        foreach (var l in layers)
                                        {
                                             // Exact type comparison, so layers of a class derived
                                             // from ExcelLayer are not gathered.
                                             if (l.GetType() == typeof(ExcelLayer))
                                             {
                                                  ExcelLayer excelLayer = (ExcelLayer)l;
                                                  // Layers named "Search Results" or "Selection",
                                                  // compared case-insensitively in the current
                                                  // culture, are left out of clustering.
                                                  if (excelLayer != null && 
                                                       !excelLayer.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase) &&
                                                       !excelLayer.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase))
                                                  {
                                                       // Requires the layer's DataSource to be a
                                                       // FeatureProvider and each feature to be a
                                                       // FeatureDataRow; other types make these casts throw
                                                       // InvalidCastException.
                                                       FeatureProvider provider = (FeatureProvider)excelLayer.DataSource;
                                                       {
                                                            foreach (IFeature feature in provider.Features)
                                                            {
                                                                 IGeometry geom = ((FeatureDataRow)feature).Geometry;
                                                                 if (geom != null)
                                                                 {
                                                                      if (excelLayer.CoordinateTransformation != null)
                                                                      {
                                                                           // Each Excel layer uses its own transformation, so
                                                                           // points from layers in different systems all arrive
                                                                           // in map coordinates.
                                                                           geom = GeometryTransform.TransformGeometry(geom, excelLayer.CoordinateTransformation.Source, excelLayer.CoordinateTransformation.Target, excelLayer.CoordinateTransformation.TargetFactory);
                                                                      }

                                                                      // Only the geometry's representative Coordinate is
                                                                      // tested, so a line or polygon is added when that
                                                                      // one coordinate lies inside env, whatever the rest
                                                                      // of its extent.
                                                                      if (env.Contains(geom.Coordinate))
                                                                           cluster.AddGeometry(geom);
                                                                 }
                                                            }
                                                       }
                                                  }
                                             }
                                        }
                                   }

                                   // All AddGeometry calls happen before Run, which receives the
                                   // ClusterType field read at render time, and RenderGeometries
                                   // follows Run.
                                   cluster.Run(ClusterType);
                                   cluster.RenderGeometries();
                              }
                         }
                    }
               }
          }

          /// <summary>
          /// Public field read on each render; KMeans is used unless a caller assigns another
          /// value.
          /// </summary>
          public Algorithm.ClusterType ClusterType = Algorithm.ClusterType.KMeans;

          /// <summary>
          /// Flattens nested GroupStyles depth-first in index order; for Group(A, Group(B, C)) the
          /// result is [A, B, C].
          /// </summary>
          private IStyle[] GetStylesToRender(IStyle style)
          {
               IStyle[] styles = null;
               if (style is GroupStyle)
               {
                    GroupStyle gs = style as GroupStyle;
                    List<IStyle> styleList = new List<IStyle>();
                    for (int i = 0; i < gs.Count; i++)
                    {
                         styleList.AddRange(GetStylesToRender(gs[i]));
                    }
                    styles = styleList.ToArray();
               }
               else if (style is VectorStyle)
               {
                    styles = new IStyle[] { style };
               }
               return styles;
          }

          /// <summary>
          /// Draws one geometry according to its OGC type; a null geometry or a type without a case
          /// below draws nothing.
          /// </summary>
          public void RenderGeometry(Graphics g, Map map, Geometry feature, VectorStyle style)
          {
               if (feature == null)
                    return;

               OgcGeometryType featureType = feature.OgcGeometryType;
               switch (featureType)
               {
                    case OgcGeometryType.Polygon:
                         // The outline pen is passed only when EnableOutline is set; otherwise
                         // null is passed so only the fill is drawn.
                         if (style.EnableOutline)
                         {
                              VectorRenderer.DrawPolygon(g, (IPolygon)feature, style.Fill, style.Outline, this._clippingEnabled, map);
                         }
                         else
                         {
                              VectorRenderer.DrawPolygon(g, (IPolygon)feature, style.Fill, null, this._clippingEnabled, map);
                         }
                         break;
                    case OgcGeometryType.MultiPolygon:
                         if (style.EnableOutline)
                         {
                              VectorRenderer.DrawMultiPolygon(g, (IMultiPolygon)feature, style.Fill, style.Outline, this._clippingEnabled, map);
                         }
                         else
                         {
                              VectorRenderer.DrawMultiPolygon(g, (IMultiPolygon)feature, style.Fill, null, this._clippingEnabled, map);
                         }
                         break;
                    case OgcGeometryType.LineString:
                         // A LineSymbolizer takes precedence over the plain Line pen and
                         // LineOffset.
                         if (style.LineSymbolizer != null)
                         {
                              style.LineSymbolizer.Render(map, (ILineString)feature, g);
                              break;
                         }
                         else
                         {
                              VectorRenderer.DrawLineString(g, (ILineString)feature, style.Line, map, style.LineOffset);
                              break;
                         }
                    case OgcGeometryType.MultiLineString:
                         if (style.LineSymbolizer != null)
                         {
                              style.LineSymbolizer.Render(map, (IMultiLineString)feature, g);
                              break;
                         }
                         else
                         {
                              VectorRenderer.DrawMultiLineString(g, (IMultiLineString)feature, style.Line, map, style.LineOffset);
                              break;
                         }
                    case OgcGeometryType.Point:
                         // Points use the first match of PointSymbolizer, then Symbol (chosen when
                         // Symbol is set or PointColor is null), then a PointColor dot of
                         // PointSize.
                         if (style.PointSymbolizer != null)
                         {
                              if (style.EnableOutline)
                              {
                                   VectorRenderer.DrawPoint(style.PointSymbolizer, g, (IPoint)feature, map, style.Outline);
                              }
                              else
                              {
                                   VectorRenderer.DrawPoint(style.PointSymbolizer, g, (IPoint)feature, map, null);
                              }
                         }
                         else if (style.Symbol != null || style.PointColor == null)
                         {
                              if (style.EnableOutline)
                              {
                                   VectorRenderer.DrawPoint(g, (IPoint)feature, style.Symbol, style.SymbolScale, style.SymbolOffset,
                                                                 style.SymbolRotation, map, style.Outline);
                              }
                              else
                              {
                                   VectorRenderer.DrawPoint(g, (IPoint)feature, style.Symbol, style.SymbolScale, style.SymbolOffset,
                                                                 style.SymbolRotation, map, null);
                              }
                         }
                         else
                         {
                              if (style.EnableOutline)
                              {
                                   VectorRenderer.DrawPoint(g, (IPoint)feature, style.PointColor, style.PointSize, style.SymbolOffset, map, style.Outline);
                              }
                              else
                              {
                                   VectorRenderer.DrawPoint(g, (IPoint)feature, style.PointColor, style.PointSize, style.SymbolOffset, map, null);
                              }
                         }
                         break;
                    case OgcGeometryType.MultiPoint:
                         // Same precedence as single points, but the symbolizer and symbol
                         // branches pass no outline.
                         if (style.PointSymbolizer != null)
                         {
                              VectorRenderer.DrawMultiPoint(style.PointSymbolizer, g, (IMultiPoint)feature, map);
                         }
                         else if (style.Symbol != null || style.PointColor == null)
                         {
                              VectorRenderer.DrawMultiPoint(g, (IMultiPoint)feature, style.Symbol, style.SymbolScale, style.SymbolOffset,
                                                                 style.SymbolRotation, map);
                         }
                         else
                         {
                              if (style.EnableOutline)
                              {
                                   VectorRenderer.DrawMultiPoint(g, (IMultiPoint)feature, style.PointColor, style.PointSize, style.SymbolOffset, map, style.Outline);
                              }
                              else
                              {
                                   VectorRenderer.DrawMultiPoint(g, (IMultiPoint)feature, style.PointColor, style.PointSize, style.SymbolOffset, map, null);
                              }
                         }
                         break;
                    case OgcGeometryType.GeometryCollection:
                         // Each member is drawn recursively with the same style, so nested
                         // collections are handled at any depth.
                         IGeometryCollection geometryCollection = (IGeometryCollection)feature;
                         for (int i = 0; i < geometryCollection.NumGeometries; i++)
                         {
                              Geometry geom = geometryCollection[i];
                              this.RenderGeometry(g, map, geom, style);
                         }
                         break;
               }
          }

          /// <summary>
          /// Perfoms a selection on the <see cref="DataSource"/>, and returns all features found inside the bbox.
          /// </summary>
          /// <param name="box">Area of interest</param>
          /// <param name="ds">Dataset to append to</param>
          public void ExecuteIntersectionQuery(Envelope box, FeatureDataSet ds)
          {
               // The query box arrives in map coordinates and is transformed Target to Source to
               // match the provider.
               if (CoordinateTransformation != null)
                    box = GeometryTransform.TransformBox(box, CoordinateTransformation.Target, CoordinateTransformation.Source);

               lock (_dataSource)
               {
                    // Unlike Envelope, this opens and closes unconditionally, so a provider that
                    // was open beforehand is closed afterwards; finally guarantees the close even
                    // if the query throws.
                    _dataSource.Open();
                    try
                    {
                         // Only when the provider added a table is the newest one renamed, so
                         // callers can find the results by layer name.
                         var oldCount = ds.Tables.Count;
                         _dataSource.ExecuteIntersectionQuery(box, ds);

                         if (ds.Tables.Count > oldCount)
                              ds.Tables[ds.Tables.Count - 1].TableName = LayerName;
                    }
                    finally
                    {
                         _dataSource.Close();
                    }
               }
          }

          /// <summary>
          /// Perfoms a selection on the <see cref="DataSource"/>, and returns all features intersecting the geometry.
          /// </summary>
          /// <param name="geometry">Area of interest</param>
          /// <param name="ds">Dataset to append to</param>
          public void ExecuteIntersectionQuery(IGeometry geometry, FeatureDataSet ds)
          {
               // The geometry overload transforms Target to Source with SourceFactory, so the
               // query geometry is built in the provider's coordinate system.
               if (CoordinateTransformation != null)
                    geometry = GeometryTransform.TransformGeometry(geometry, CoordinateTransformation.Target, CoordinateTransformation.Source, this.CoordinateTransformation.SourceFactory);

               lock (_dataSource)
               {
                    _dataSource.Open();
                    try
                    {
                         var oldCount = ds.Tables.Count;
                         _dataSource.ExecuteIntersectionQuery(geometry, ds);

                         // Renames only the last table and only when the count grew, leaving
                         // tables already in the dataset untouched.
                         if (ds.Tables.Count > oldCount)
                              ds.Tables[ds.Tables.Count - 1].TableName = LayerName;
                    }
                    finally
                    {
                         _dataSource.Close();
                    }
               }
          }

          /// <summary>
          /// Defaults to true; the getter and setter only read and write this value.
          /// </summary>
          private bool _isQueryEnabled = true;
          public bool IsQueryEnabled
          {
               get
               {
                    return _isQueryEnabled;
               }
               set
               {
                    _isQueryEnabled = value;
               }
          }
     }
}
