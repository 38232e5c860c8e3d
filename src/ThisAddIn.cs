/*
 * Two handler methods with empty bodies; calling either does nothing.
 */
namespace ZenreVik
{
    public partial class ThisAddIn
    {
        internal void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
        }

        internal void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }
    }
}
