/*
 * Builds a vector style whose symbol is a 50×50 pie bitmap of fixed percentages and colors.
 */
using System;
using System.Drawing;

namespace ZenreVik.Thematics
{
	class ThematicPieTheme
	{
		public SharpMap.Styles.VectorStyle GetPieStyle(SharpMap.Data.FeatureDataRow row)
		{
			var style = new SharpMap.Styles.VectorStyle();
			int[] myPieValues = new int[] { 10, 20, 25, 5, 40 };
			Color[] myPieColors = new Color[] { Color.Red, Color.Black, Color.Blue, Color.Green, Color.Maroon };
			Size myPieSize = new Size(50, 50);

			style.Symbol = GetChart(myPieValues, myPieColors, myPieSize);

			return style;
		}

		private Bitmap GetChart(int[] values, Color[] myPieColors, Size myPieSize)
		{
			var b = new Bitmap(myPieSize.Width, myPieSize.Height);
			using (var g = Graphics.FromImage(b))
			{
				var ang = 0;
				for (var i = 0; i < values.Length; i++)
				{
					using (var brush = new SolidBrush(myPieColors[i]))
					{
						// The values are percentages, so angles use integer math: the third slice
						// starts at (10+20)×360/100 = 108° and sweeps 25×360/100 = 90°.
						g.FillPie(brush, new Rectangle(new Point(0, 0), myPieSize), Convert.ToSingle((ang * 360) / 100), Convert.ToSingle(values[i] * 360 / 100));
					}
					ang = ang + values[i];
				}
			}
			return b;
		}

	}
}
