/*
 * Ribbon handlers that open a reusable statistics window and a modal shape-export dialog, and
 * rerun the isochrone drawing tool when its unit selection changes. Helpers run, complete and
 * close the loading form.
 */
using ZenreVik.Forms;
using Microsoft.Office.Tools.Ribbon;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;

namespace ZenreVik
{
	public partial class ZenreVikRibbon : RibbonBase
	{
		internal class VisualizeDataOptions
		{
			internal SharpMap.Data.FeatureDataTable fdt;
		}

		private StatisticsForm statForm;

		internal List<string> errorList = new List<string>();

		private void ddDrawingUnits_SelectionChanged(object sender, RibbonControlEventArgs e)
		{
		}

		private void ddDrawingIsoUnits_SelectionChanged(object sender, RibbonControlEventArgs e)
		{
			// The drawing mode is recognised by comparing button labels; other modes ignore the
			// unit change.
			if (btnDrawingType.Label.Equals(btnDrawingType_IsochroneCar.Label))
			{
				mapForm.drawIsochroneTool("car", ddDrawingIsoUnits.SelectedItem.Label);
			}
			else if (btnDrawingType.Label.Equals(btnDrawingType_IsochroneWalk.Label))
			{
				mapForm.drawIsochroneTool("pedestrian", ddDrawingIsoUnits.SelectedItem.Label);
			}
		}

		private void btnCalcStats_Click(object sender, RibbonControlEventArgs e)
		{
			if (!isActivated())
			{
				return;
			}
			// A closed modeless form is disposed, so one is recreated only then, or on first use.
			if (statForm == null || statForm.IsDisposed)
			{
				statForm = new StatisticsForm(this);
			}
			statForm.Show();
		}

		private void btnExportShape_Click(object sender, RibbonControlEventArgs e)
		{
			// The using block disposes the modal dialog once ShowDialog returns.
			using (ExportShapeForm exportShapeForm = new ExportShapeForm(mapForm))
			{
				exportShapeForm.ShowDialog();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void RunLoadingForm()
		{
			// As a background thread it cannot keep the process alive after foreground threads
			// end.
			Thread.CurrentThread.IsBackground = true;
			showLoadingForm();
		}

		private void SetLoadingProgressComplete()
		{
			loadingForm.lblProgress.Text = "100%";
		}

		private void CloseLoadingForm()
		{
			loadingForm.Close();
		}

		/// <summary>
		/// Creates the shared ObjectIDGen once, before first use of the type.
		/// </summary>
		static ZenreVikRibbon()
		{
			ObjectIDGen = new ObjectIDGenerator();
		}
	}
}
