using ZenreVik.Properties;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
    }
}
