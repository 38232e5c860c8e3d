using System.Windows.Forms;

namespace ZenreVik.Controls
{
    internal class ControlHolder : UserControl
    {
    }
}
