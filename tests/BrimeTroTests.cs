using Microsoft.MediaCenter.UI;
using Microsoft.Win32;
using Xunit;

namespace AddIns.Tests
{
    public class BrimeTroTests
    {
        public BrimeTroTests()
        {
            TestRegistry.Reset();
        }

        [Fact]
        public void LaunchShowsTheMenuWithItsModelAndWritesTheScheduleEventDefaults()
        {
            var setting = TestRegistry.LaunchBrimeTro();

            Assert.Equal("resx://BrimeTro/BrimeTro.Resources/Menu", HistoryOrientedPageSession.CurrentSource);
            Assert.Equal("デバイスが、接続されていません", setting.DeviceNumber);
            Assert.Equal("Setting", setting.TitleLabel);
            Assert.Equal("地デジ1", setting.Function2_1_Action_Label);
            foreach (string name in new[] { "Auto_Hibernate_Sleep", "Hibernate_Sleep", "KeyHook", "Count_Down_Sec" })
                Assert.Equal(0, TestRegistry.Get(Registry.CurrentUser, TestRegistry.ScheduleEvent, name));
            Assert.Equal(1, TestRegistry.Get(Registry.CurrentUser, TestRegistry.ScheduleEvent, "Count_Down"));
        }
    }
}
