/*
 * Starts the add-in and checks what start-up leaves behind. The first test checks the base-map
 * list and the geocoder setting. The second checks that a server message appears in a notification
 * form created on the test's own thread.
 */
using System.Linq;
using Xunit;

namespace ZenreVik.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_StartFillsTheRibbon()
        {
            using (AddIn addIn = new AddIn(serviceCode: 20))
            {
                Assert.True(addIn.Ribbon.btnBaseMap.Items.Count > 3);
                Assert.Equal("Here", GlobalVar.Geocoder);
            }
        }

        [Fact]
        public void J1_ServerMessageIsShownOnTheRibbonsThread()
        {
            // The message is set before the add-in is built so start-up sees it. The finally block
            // clears it even when an assertion fails, so later tests start without a notice.
            Services.StandInServer.Message = "Maintenance tonight";
            try
            {
                using (AddIn addIn = new AddIn())
                {
                    AddIn.Pump(() => User.Notice() == "Maintenance tonight");
                    Forms.Notification notice = System.Windows.Forms.Application.OpenForms.OfType<Forms.Notification>().Last();
                    // InvokeRequired is false only when the form's handle was made on the calling
                    // thread.
                    Assert.False(notice.InvokeRequired);
                    notice.Close();
                }
            }
            finally
            {
                Services.StandInServer.Message = "";
            }
        }
    }
}
