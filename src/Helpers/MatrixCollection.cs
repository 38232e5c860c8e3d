/*
 * Turns a dynamically typed response into MatrixResult entries, one per item under each response
 * element named MatrixEntry. FromJson appends to whatever the list already holds and never clears
 * it.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ZenreVik.Helpers
{
    class MatrixCollection: List<MatrixResult>
    {
        internal void FromJson(dynamic Result)
        {
            if (Result != null)
            {
                // Any failure while walking the response is swallowed, so entries added before it
                // stay and the rest are skipped.
                try
                {
                    if (Result.Response != null)
                    {
                        foreach (dynamic Response in Result.Response)
                        {
                            if (Response.Name == "MatrixEntry")
                            {
                                foreach (dynamic Item in Response.Value)
                                {
                                    MatrixResult matrixResult = new MatrixResult();
                                    // A missing or unconvertible index becomes -1 instead of
                                    // abandoning the item.
                                    try{ matrixResult.StartIndex = Item.StartIndex; } catch { matrixResult.StartIndex = -1; }
                                    try { matrixResult.DestinationIndex = Item.DestinationIndex; } catch { matrixResult.DestinationIndex = -1; }
                                    // Without a route or summary, Distance and BaseTime keep their
                                    // initial values; a bad value inside an existing summary
                                    // becomes 0.
                                    if (Item.Route != null)
                                    {
                                        if (Item.Route.Summary != null)
                                        {
                                            try { matrixResult.Distance = Item.Route.Summary.Distance; } catch { matrixResult.Distance = 0; }
                                            try { matrixResult.BaseTime = Item.Route.Summary.BaseTime; } catch { matrixResult.BaseTime = 0; }

                                        }
                                    }
                                    Add(matrixResult);
                                }
                            }
                        }
                    }
                }
                catch { }
            }          
        }
    }
}
