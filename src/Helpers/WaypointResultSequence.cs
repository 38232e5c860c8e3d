/*
 * Flattens a dynamic JSON object's results[].interconnections[] entries into this list of
 * WaypointResult items. Each field is read on its own with a fallback default, and any other
 * failure stops parsing silently.
 */
using ZenreVik.Helpers;
using GeoAPI.Geometries;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace ZenreVik.Helpers
{
  class WaypointResultSequence : List<WaypointResult>
  {
    /// <summary>
    /// Appends to the existing list without clearing it. A null Result leaves the list unchanged.
    /// </summary>
    internal void FromJson(dynamic Result)
    {
      if (Result != null)
      {
        // The outer catch swallows errors such as a results or interconnections value that cannot
        // be enumerated. Items added before the failure stay in the list.
        try
        {
          if (Result.results != null)
          {
            foreach (dynamic dynamicJson in Result.results)
            {
              if (dynamicJson.interconnections != null)
              {
                foreach (dynamic item in dynamicJson.interconnections)
                {
                  WaypointResult waypointResult = new WaypointResult();
                  // Each field has its own try, so a missing member or failed conversion only
                  // defaults that one field. For example, an item with no time gets time 0 but
                  // keeps its distance.
                  try
                  {
                    waypointResult.distance = item.distance;
                  }
                  catch
                  {
                    waypointResult.distance = 0;
                  }
                  try
                  {
                    waypointResult.time = item.time;
                  }
                  catch
                  {
                    waypointResult.time = 0;
                  }

                  try
                  {
                    waypointResult.rest = item.rest;
                  }
                  catch
                  {
                    waypointResult.rest = 0;
                  }

                  try
                  {
                    waypointResult.waiting = item.waiting;
                  }
                  catch
                  {
                    waypointResult.waiting = 0;
                  }

                  try
                  {
                    waypointResult.fromWaypoint = item.fromWaypoint;
                  }
                  catch
                  {
                    waypointResult.fromWaypoint = "";
                  }

                  try
                  {
                    waypointResult.toWaypoint = item.toWaypoint;
                  }
                  catch
                  {
                    waypointResult.toWaypoint = "";
                  }

                  try
                  {
                    // The row IDs come from the waypoint values themselves: a value "17" gives 17,
                    // and one that fails conversion gives -1.
                    waypointResult.rowID = Convert.ToInt32(item.fromWaypoint);
                  }
                  catch
                  {
                    waypointResult.rowID = -1;
                  }

                  try
                  {
                    waypointResult.toRowID = Convert.ToInt32(item.toWaypoint);
                  }
                  catch
                  {
                    waypointResult.toRowID = -1;
                  }

                  // Every interconnection yields exactly one item, even when all of its fields
                  // fell back to defaults.
                  Add(waypointResult);
                }
              }
            }
          }
        }
        catch
        {
        }
      }
    }
  }

}
