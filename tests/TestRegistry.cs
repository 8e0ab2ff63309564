using BrimeTro;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.Win32;

namespace AddIns.Tests
{
    /// <summary>
    /// The registry keys of both add-ins, written by the tests in place of the tuner driver.
    /// </summary>
    internal static class TestRegistry
    {
        internal const string Information = @"SOFTWARE\CALREBEX\Information";
        internal const string LNBPower = @"SOFTWARE\CALREBEX\LNBPower";
        internal const string ScheduleEvent = @"SOFTWARE\CALREBEX\ScheduleEvent";
        internal const string CheckPlugIn = @"SOFTWARE\Microsoft\CheckPlugIn";

        /// <summary>
        /// Clears the keys of both add-ins, and leaves the LNBPower key without devices.
        /// </summary>
        internal static void Reset()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CALREBEX", false);
            Registry.LocalMachine.DeleteSubKeyTree(CheckPlugIn, false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\CALREBEX", false);
            Registry.LocalMachine.CreateSubKey(LNBPower).Close();
        }

        internal static void Set(RegistryKey root, string path, params object[] namesAndValues)
        {
            using (RegistryKey key = root.CreateSubKey(path))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                    key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
            }
        }

        internal static object Get(RegistryKey root, string path, string name)
        {
            using (RegistryKey key = root.OpenSubKey(path))
                return key == null ? null : key.GetValue(name);
        }

        internal static AddInHost Host()
        {
            return new AddInHost(new ApplicationContext(), new MediaCenterEnvironment());
        }

        /// <summary>
        /// Launches the settings add-in as the host does and returns the model of its page.
        /// </summary>
        internal static SettingApplication LaunchBrimeTro()
        {
            new BrimeTro.MyAddIn().Launch(Host());
            return (SettingApplication)HistoryOrientedPageSession.CurrentProperties["SettingApplication"];
        }
    }
}
