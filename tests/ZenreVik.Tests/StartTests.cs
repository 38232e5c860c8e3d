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
    }
}
