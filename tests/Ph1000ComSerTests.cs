using Infrastructure.Services;
using Xunit;

namespace PH1000.Tests
{
    public class Ph1000ComSerTests
    {
        [Fact]
        public void GenerateCrcbAppendsTheModbusCrcLowByteFirst()
        {
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, StringOperater.Insstance.GenerateCRCB("01 03 00 00 00 0A"));
        }
    }
}
