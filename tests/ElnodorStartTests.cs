using System.Drawing;
using System.Windows.Forms;
using ELNODOR.BRILELIN;
using Xunit;
using static Tests.ElnodorTestSupport;

namespace Tests
{
    public class ElnodorStartTests
    {
        /// <summary>
        /// A first start, as Main does without a file: the form's art and LCD font load, the
        /// default config beside the exe is loaded, the device status is shown, and no error box
        /// opens (the support fails the test on any dialog).
        /// </summary>
        [Fact]
        public void StartsWithTheDefaultConfigAndTheDeviceStatus()
        {
            Run("", f =>
            {
                Assert.Equal("Engine: Default 4 Stroke", Get<StatusBarPanel>(f, "statusBarPanel2").Text);
                Assert.Equal("No ECA100 USB device has been found", Get<StatusBarPanel>(f, "statusBarPanel1").Text);
                Assert.False(Get<ToolStripButton>(f, "btnConnect").Enabled);
                Assert.NotNull(Get<ToolStripButton>(f, "btnOpen").Image);
                Assert.NotNull(Get<Font>(Get<LCDLabel>(f, "lblIMEP"), "font"));
            });
        }
    }
}
