/*
 * Converts between Rijksdriehoek grid coordinates in meters and latitude/longitude in degrees,
 * using one fixed polynomial series for each direction. Each method scales its input's offset from
 * a shared false origin, sums coefficient × x^r × y^s terms with a small integer power helper, and
 * adds the sum to the other system's origin.
 */
using System;

namespace ZenreVik.Helpers 
{   
	// Transformatie coordinaten naar/van Rijksdriehoek
	class CoordinateTransform
	{
		// x0 en y0 zijn de valse oorsprong van de stelsels
		const int x0 = 155000;
		const int y0 = 463000;

		// xyScale is de schaal van de coordinaten
		// in meters de RD coordinaten,
		// in graden de lat/lon coordinaten
		const double xyScale = 100000.0;

		/// <summary>
		/// Lat0/Long0 is what RDToLatLong returns for (x0, y0): there dX and dY are 0, and every
		/// term has a positive power of one of them, so both sums are 0.
		/// </summary>
		const double Lat0 = 52.1551744;
		const double Long0 = 5.38720621;

        /// <summary>
        /// Multiplies d by itself p times; for p of 0 or less the loop does not run and 1 is
        /// returned, so x^0 terms equal 1 even when the base is 0.
        /// </summary>
        private static double pow(double d, int p)
        {
            double result = 1;
            for (int i = 0; i < p; i++)
            {
                result = result * d;
            }
            return result;
        }

        // Omrekenen van RD naar Lat/Lng
        internal static void RDToLatLong(int iX, int iY, out double dblLatitude, out double dblLongitude)
		{
			dblLatitude = 0.0;
			dblLongitude = 0.0;
				
			// An exception is written to the console and swallowed, and the outputs keep the 0.0
			// set above; they must be assigned first because out parameters need a value on every
			// return path.
			try
			{
				// Berekeningsconstanten
				int[] R = new int[] {0, 2, 0, 2, 0, 2, 1, 4, 2, 4, 1};
				int[] S = new int[] {1, 0, 2, 1, 3, 2, 0, 0, 3, 1, 1};

				double[] aCoef = new double[] {3235.65389, -32.58297, -0.2475, -0.84978, -0.0655, -0.01709,  
				  -0.00738, 0.0053, -0.00039, 0.00033, -0.00012};

				int[] p = new int[] {1, 1, 1, 3, 1, 3, 0, 3, 1, 0, 2, 5};
				int[] q = new int[] {0, 1, 2, 0, 3, 1, 1, 2, 4, 2, 0, 0};

				double[] bCoef = new double[] {5260.52916, 105.94684, 2.45656, -0.81885, 0.05594, -0.05607,  
				  0.01199, -0.00256, 0.00128, 0.00022, -0.00022, 0.00026};

				// The offset is divided by 100000, so the series works in units of 100 km; e.g. iX
				// 255000 gives dX 1.0.
				double dX = (iX - x0) / xyScale;
				double dY = (iY - y0) / xyScale;

				// Latitude suomming
				double dLatSum = 0.0;
				for (int ic = 0; ic < R.Length; ic++)
				{
                    // Coefficient ic is paired with exponents R[ic] and S[ic], and the loop is
                    // bounded by R only, so the three arrays must keep equal lengths. The sum is
                    // in arc-seconds, hence the division by 3600 below.
                    dLatSum += aCoef[ic] * pow(dX, R[ic]) * pow(dY, S[ic]);
                }

				// Longitude suomming
				double dLongSum = 0.0;
				for (int ic = 0; ic < p.Length; ic++)
				{
                    dLongSum += bCoef[ic] * pow(dX, p[ic]) * pow(dY, q[ic]);
                }
					
				// Bereken Latitude/Longitude
				dblLatitude = Lat0 + (dLatSum / 3600.0);
				dblLongitude = Long0 + (dLongSum / 3600.0);
			}
			catch (Exception ex)
			{
				System.Console.Write(ex);
			}
		}

		// Omrekenen van Lat/Lng naar RD
		internal static void LatLongToRD(double dblLatitude, double dblLongitude, out double iX, out double iY)
		{
			iX = 0.0;
			iY = 0.0;

			try
			{
				// Berekeningsconstanten
				int[] R = new int[] {0, 1, 2, 0, 1, 3, 1, 0, 2};
				int[] S = new int[] {1, 1, 1, 3, 0, 1, 3, 2, 3};

				double[] aCoef = new double[] {190094.945, -11832.228, -114.221, -32.391, -.705, -2.34, 
				  -.608, -0.008, 0.148};

				int[] p = new int[] {1, 0, 2, 1, 3, 0, 2, 1, 0, 1};
				int[] q = new int[] {0, 2, 0, 2, 0, 1, 2, 1, 4, 4};

				double[] bCoef = new double[] {309056.544, 3638.893, 73.077, -157.984, 59.788, 0.433, -6.439,
				  -0.032, 0.092, -0.054};

				// 0.36 × degrees equals degrees × 3600 / 10000, so the offset is expressed in
				// units of 10,000 arc-seconds.
				double dLat = 0.36 * (dblLatitude - Lat0);
				double dLong = 0.36 * (dblLongitude - Long0);

				// X suomming
				double dXSum = 0.0d;
				for (int ic = 0; ic < R.Length; ic++)
				{
                    dXSum += aCoef[ic] * pow(dLat, R[ic]) * pow(dLong, S[ic]);
				}

				// Y suomming
				double dYSum = 0.0d;
				for (int ic = 0; ic < p.Length; ic++)
				{
                    dYSum += bCoef[ic] * pow(dLat, p[ic]) * pow(dLong, q[ic]);
				}

				// Bereken X/Y
				iX = x0 + dXSum;
				iY = y0 + dYSum;
			}
			catch (Exception ex)
			{
				System.Console.Write(ex);
			}
		}
	}
}
