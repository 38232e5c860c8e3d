using System;
using System.Windows.Forms;

namespace ZenreVik.Controls
{
    /// <summary>
    /// A button that stays pressed; pressing one clears the other ToggleButtons of its parent.
    /// </summary>
    class ToggleButton : CheckBox
    {
        public ToggleButton()
        {
            Appearance = Appearance.Button;
            AutoCheck = false;
            TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

        protected override void OnClick(EventArgs e)
        {
            Checked = true;
            base.OnClick(e);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (Checked && Parent != null)
                foreach (Control c in Parent.Controls)
                    if (c != this && c is ToggleButton)
                        ((ToggleButton)c).Checked = false;
            base.OnCheckedChanged(e);
        }
    }
}
