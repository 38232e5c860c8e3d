// Stand-in for Cyotek's colour picker dialog: hands the picking on to WinForms' ColorDialog.
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Cyotek.Windows.Forms
{
    public class ColorPickerDialog : Component
    {
        private readonly ColorDialog dialog = new ColorDialog();

        /// <summary>
        /// showAlphaChannel is ignored; WinForms' ColorDialog has no alpha control, unlike
        /// Cyotek's.
        /// </summary>
        public ColorPickerDialog(bool showAlphaChannel)
        {
            dialog.FullOpen = true;
        }

        public Color Color
        {
            get { return dialog.Color; }
            set { dialog.Color = value; }
        }

        public DialogResult ShowDialog()
        {
            return dialog.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                dialog.Dispose();
            base.Dispose(disposing);
        }
    }
}
