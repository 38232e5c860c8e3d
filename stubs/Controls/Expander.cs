// Stand-in for the Expander control library: a header with a content below it that collapses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Expander
{
    public class Expander : Panel
    {
        private Control header;
        private Control content;

        public event EventHandler StateChanged;

        public Expander(Control parent)
        {
            Width = parent != null ? parent.Width : 200;
        }

        public bool Expanded { get; private set; }

        public Control Header
        {
            get { return header; }
            set { Replace(ref header, value); }
        }

        public Control Content
        {
            get { return content; }
            set { Replace(ref content, value); }
        }

        public void Expand() { SetState(true); }

        public void Collapse() { SetState(false); }

        public void Toggle() { SetState(!Expanded); }

        private void Replace(ref Control field, Control value)
        {
            if (field != null)
            {
                field.SizeChanged -= Part_SizeChanged;
                Controls.Remove(field);
            }
            field = value;
            if (value != null)
            {
                Controls.Add(value);
                value.SizeChanged += Part_SizeChanged;
            }
            Arrange();
        }

        private void SetState(bool expanded)
        {
            bool changed = Expanded != expanded;
            Expanded = expanded;
            Arrange();
            if (changed && StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }

        private void Part_SizeChanged(object sender, EventArgs e)
        {
            Arrange();
        }

        private void Arrange()
        {
            int top = 0;
            if (header != null)
            {
                header.Location = new Point(0, 0);
                top = header.Height;
            }
            if (content != null)
            {
                content.Location = new Point(0, top);
                content.Visible = Expanded;
                if (Expanded)
                    top += content.Height;
            }
            int width = Math.Max(header != null ? header.Width : 0, content != null && Expanded ? content.Width : 0);
            Size = new Size(Math.Max(width, 1), top);
        }
    }
}
