/*
 * Tests the settings add-in by writing the registry keys it reads, launching it as the host does,
 * and then driving the page model that LaunchBrimeTro returns. AddDevice and AddTwoDevices fill
 * the Information key with tuner statuses. Titles reads the list the add-in builds from them. The
 * registry has to be written before the launch or before the action that rereads it, such as
 * function1_action. MediaCenterEnvironment.Dialog reads its answer from the console, so
 * DeleteMail's dialog is answered by replacing the console input with Console.SetIn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrimeTro;
using Microsoft.MediaCenter.UI;
using Microsoft.Win32;
using Xunit;

namespace AddIns.Tests
{
    public class BrimeTroTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from cleared keys and an
        /// LNBPower key with no devices.
        /// </summary>
        public BrimeTroTests()
        {
            TestRegistry.Reset();
        }

        /// <summary>
        /// An open device: its values are the tuners' status strings, Tuner1 first.
        /// </summary>
        private static void AddDevice(string device, params string[] tuners)
        {
            // TestRegistry.Set takes names and values in alternating pairs. For two tuners this
            // gives Tuner1, status1, Tuner2, status2.
            object[] values = new object[tuners.Length * 2];
            for (int i = 0; i < tuners.Length; i++)
            {
                values[2 * i] = "Tuner" + (i + 1);
                values[2 * i + 1] = tuners[i];
            }
            TestRegistry.Set(Registry.LocalMachine, TestRegistry.Information + @"\" + device, values);
            // The levels that the list is expected to show depend on these two sensitivity lists
            // in the device's setting subkey.
            TestRegistry.Set(Registry.LocalMachine, TestRegistry.Information + @"\" + device + @"\setting",
                "SensitivitySetting_S", "0,10,20,30", "SensitivitySetting_T", "0,5,20,30");
        }

        private static void AddTwoDevices()
        {
            // Of these seven statuses, the list test expects only the first four to appear.
            AddDevice("device1",
                "ISDB-S Frequency=11727480 CN=5.5BER=0 PGNUMBER=101",
                "ISDB-T Frequency=117142 CN=15.0BER=0",
                "ISDB-S Frequency=12651000 CN=25.0BER=0 PGNUMBER=300",
                "ISDB-T Frequency=473142 CN=40.0BER=0",
                "ISDB-T Frequency=12345 CN=10.0BER=0",
                "ISDB-T Frequency=99142 BER=0",
                "ISDB-T CN=10.0BER=0");
            // The last two statuses, one without its CN part and one without its Frequency part,
            // and a value that is not a string are not listed.
            TestRegistry.Set(Registry.LocalMachine, TestRegistry.Information + @"\device1", "Tuner8", 8);
            // The second device has a single tuner, which is expected to be listed as CATV 1.
            AddDevice("device2", "ISDB-T Frequency=93142 CN=20.0BER=0");
        }

        private static string[] Titles(SettingApplication setting)
        {
            // Returns the titles in the order the list holds them.
            return setting.MailList.Cast<MailItem>().Select(item => item.Title).ToArray();
        }

        [Fact]
        public void LaunchShowsTheMenuWithItsModelAndWritesTheScheduleEventDefaults()
        {
            // No device key exists yet, so the page is expected to show the not-connected text.
            // The launch must also store the schedule-event defaults: four values of 0 and
            // Count_Down set to 1.
            var setting = TestRegistry.LaunchBrimeTro();

            Assert.Equal("resx://BrimeTro/BrimeTro.Resources/Menu", HistoryOrientedPageSession.CurrentSource);
            Assert.Equal("デバイスが、接続されていません", setting.DeviceNumber);
            Assert.Equal("Setting", setting.TitleLabel);
            Assert.Equal("地デジ1", setting.Function2_1_Action_Label);
            foreach (string name in new[] { "Auto_Hibernate_Sleep", "Hibernate_Sleep", "KeyHook", "Count_Down_Sec" })
                Assert.Equal(0, TestRegistry.Get(Registry.CurrentUser, TestRegistry.ScheduleEvent, name));
            Assert.Equal(1, TestRegistry.Get(Registry.CurrentUser, TestRegistry.ScheduleEvent, "Count_Down"));
        }

        [Fact]
        public void TunerListShowsEachKnownChannelWithItsLevel()
        {
            AddTwoDevices();
            var setting = TestRegistry.LaunchBrimeTro();

            // The action is called twice to check that a second call rebuilds the same list and
            // does not add to it.
            setting.function1_action();
            string[] first = Titles(setting);
            setting.function1_action();
            Assert.Equal(first, Titles(setting));
            // The test does not fix which device is shown first. If the one-item second device is
            // shown, showNext moves to the first device.
            if (first.Length == 1)
                setting.showNext();

            var items = setting.MailList.Cast<MailItem>().ToList();
            Assert.Equal(new[] { "チューナー 1", "チューナー 2", "チューナー 3", "チューナー 4" },
                items.Select(item => item.TunerName));
            // The texts are sorted, so the order of the items does not matter. Each text joins the
            // title, CN and CurCN; for example, the status part CN=15.0 is expected to show as the
            // CurCN 15.
            Assert.Equal(new[] { "BS-1 CH 101 13 5.5", "CATV C14 33 15", "CS-ND20 CH 300 46 25", "UHF 13 55 40" },
                items.Select(item => item.Title + " " + item.CN + " " + item.CurCN).OrderBy(text => text));
            Assert.False(setting.MailEmpty);

            // From the first device, showNext moves to the second device, which has a single item.
            setting.showNext();
            Assert.Equal(new[] { "CATV 1" }, Titles(setting));
        }

        [Fact]
        public void DeviceNavigationCyclesTheOpenDevices()
        {
            var setting = TestRegistry.LaunchBrimeTro();
            // With no devices, moving on keeps the not-connected text and leaves the list empty.
            setting.showNext();
            Assert.Equal("デバイスが、接続されていません", setting.DeviceNumber);
            Assert.True(setting.MailEmpty);

            // Devices added after the launch are expected to appear at the next function1_action.
            AddTwoDevices();
            setting.function1_action();
            string[] first = Titles(setting);
            Assert.Equal("デバイス 1", setting.DeviceNumber);

            setting.showNext();
            string[] second = Titles(setting);
            Assert.Equal("デバイス 2", setting.DeviceNumber);
            Assert.NotEqual(first, second);
            // Moving next from the last device wraps to the first, and moving back from the first
            // wraps to the last.
            setting.showNext();
            Assert.Equal(first, Titles(setting));
            setting.showPrev();
            Assert.Equal(second, Titles(setting));

            // This call rechecks the device count: it changed, so the first device is selected.
            AddDevice("device3", "ISDB-T Frequency=99142 CN=20.0BER=0");
            setting.function1_action();
            Assert.Equal("デバイス 1", setting.DeviceNumber);
        }

        [Fact]
        public void SelectShowsTheItem()
        {
            AddDevice("device1", "ISDB-S Frequency=11727480 CN=5.5BER=0 PGNUMBER=101");
            var setting = TestRegistry.LaunchBrimeTro();
            setting.function1_action();
            // Until an item is selected, the selected title is empty.
            Assert.Equal("", setting.SelectedTitle);

            ((MailItem)setting.MailList[0]).Select();

            // Selecting an item is expected to set both the title and the body to the item's
            // title.
            Assert.Equal("BS-1 CH 101", setting.SelectedTitle);
            Assert.Equal("BS-1 CH 101", setting.SelectedBody);
        }

        [Fact]
        public void DeleteMailAnsweredOkRemovesTheSelectedItemAndCancelOrATimeoutKeepsIt()
        {
            AddDevice("device1",
                "ISDB-S Frequency=11727480 CN=5.5BER=0 PGNUMBER=101",
                "ISDB-T Frequency=93142 CN=20.0BER=0");
            var setting = TestRegistry.LaunchBrimeTro();
            setting.function1_action();
            MailItem catv = setting.MailList.Cast<MailItem>().Single(item => item.Title == "CATV 1");
            catv.Select();

            // "Cancel\n" answers Cancel. The empty input makes ReadLine return null, which Dialog
            // treats as a timeout. Both answers must keep the two items.
            foreach (string answer in new[] { "Cancel\n", "" })
            {
                Console.SetIn(new StringReader(answer));
                setting.DeleteMail();
                Assert.Equal(2, setting.MailList.Count);
            }
            // A declined deletion must not write anything, so no Tuner2 subkey may exist.
            Assert.Null(Registry.LocalMachine.OpenSubKey(TestRegistry.Information + @"\Tuner2"));

            Console.SetIn(new StringReader("Ok\n"));
            setting.DeleteMail();
            // The Ok answer removes the CATV item, and the selection moves to the remaining item.
            Assert.Equal(new[] { "BS-1 CH 101" }, Titles(setting));
            Assert.Equal("BS-1 CH 101", setting.SelectedTitle);

            // The item's value name, Tuner2, names both the subkey and the value. Mono writes the
            // empty byte array to the key's file but can't read it back, so the file is read.
            string file = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"),
                "LocalMachine", "software", "calrebex", "information", "tuner2", "values.xml");
            // Exactly one value is expected: Tuner2, stored as an empty byte array.
            XElement value = XDocument.Load(file).Root.Elements("value").Single();
            Assert.Equal("Tuner2", (string)value.Attribute("name"));
            Assert.Equal("bytearray", (string)value.Attribute("type"));
            Assert.Equal("", value.Value);
        }

        [Fact]
        public void PowerListShowsEnabledDevicesAndKeepsTheirSwitchedState()
        {
            var setting = TestRegistry.LaunchBrimeTro();
            // Reset leaves the LNBPower key without devices, which is expected to give the
            // not-connected name and an empty switch text.
            Assert.Equal("デバイスが、接続されていません", setting.CurDeviceName);
            Assert.Equal("", setting.SwtichName);
            // Deleting the LNBPower key altogether must also give zero devices rather than an
            // error.
            Registry.LocalMachine.DeleteSubKeyTree(TestRegistry.LNBPower);
            Assert.Equal(0, TestRegistry.LaunchBrimeTro().TotalDeviceNumber);

            TestRegistry.Set(Registry.LocalMachine, TestRegistry.LNBPower + @"\lnb1", "DeviceName", "Tuner A", "DeviceEnable", 1, "LNBONOFF", 0);
            TestRegistry.Set(Registry.LocalMachine, TestRegistry.LNBPower + @"\lnb2", "DeviceName", "Tuner B", "DeviceEnable", 1, "LNBONOFF", 1);
            // lnb3 has DeviceEnable set to 0, so only two devices are listed. An LNBONOFF value of
            // 0 is expected to show as OFF and 1 as ON.
            TestRegistry.Set(Registry.LocalMachine, TestRegistry.LNBPower + @"\lnb3", "DeviceName", "Tuner C", "DeviceEnable", 0, "LNBONOFF", 0);
            setting = TestRegistry.LaunchBrimeTro();
            Assert.Equal(2, setting.TotalDeviceNumber);
            string first = setting.CurDeviceName;
            var shown = new Dictionary<string, string>();
            // Two next-steps visit each device once and return to the first. The dictionary avoids
            // assuming which device comes first.
            for (int i = 0; i < 2; i++)
            {
                shown[setting.CurDeviceName] = setting.SwtichName;
                setting.ShowPWNextDevice();
            }
            Assert.Equal(new Dictionary<string, string> { { "Tuner A", "OFF" }, { "Tuner B", "ON" } }, shown);
            Assert.Equal(first, setting.CurDeviceName);
            setting.ShowPWPreviousDevice();
            string last = setting.CurDeviceName;
            Assert.NotEqual(first, last);

            // TurnONOff_LNB is expected to flip the switch of the device shown.
            string switched = shown[last] == "ON" ? "OFF" : "ON";
            setting.TurnONOff_LNB();
            Assert.Equal(switched, setting.SwtichName);

            // A changed device count reloads the list from the registry, as does the next launch.
            TestRegistry.Set(Registry.LocalMachine, TestRegistry.LNBPower + @"\lnb3", "DeviceEnable", 1);
            // Enabling lnb3 changes the count, so the list is reloaded with three devices. The
            // flipped switch must survive both the reload and a new launch, which shows that it
            // was stored in the registry.
            setting.checkDeviceNumberChanged();
            Assert.Equal(3, setting.TotalDeviceNumber);
            Assert.Equal(switched, SwitchOf(setting, last));
            Assert.Equal(switched, SwitchOf(TestRegistry.LaunchBrimeTro(), last));
        }

        private static string SwitchOf(SettingApplication setting, string device)
        {
            // Steps through at most one full round of devices to reach the named one. The assert
            // then fails if it was never found.
            for (int i = 0; i < setting.TotalDeviceNumber && setting.CurDeviceName != device; i++)
                setting.ShowPWNextDevice();
            Assert.Equal(device, setting.CurDeviceName);
            return setting.SwtichName;
        }

        /// <summary>
        /// Switches the first three schedule-event settings, checks the value each stores and
        /// returns their labels.
        /// </summary>
        private static string SwitchScheduleEvents(SettingApplication setting, int stored)
        {
            // Each action toggles one setting. From the defaults each stored value becomes 1, and
            // a second toggle brings it back to 0.
            setting.function2_1_action();
            setting.function2_2_action();
            setting.function2_3_action();
            foreach (string name in new[] { "Auto_Hibernate_Sleep", "Hibernate_Sleep", "KeyHook" })
                Assert.Equal(stored, TestRegistry.Get(Registry.CurrentUser, TestRegistry.ScheduleEvent, name));
            return setting.Function2_1_Action_Label + " " + setting.Function2_2_Action_Label + " "
                + setting.Function2_3_Action_Label;
        }

        [Fact]
        public void ScheduleEventSettingsSwitchAndAreStored()
        {
            var setting = TestRegistry.LaunchBrimeTro();
            Assert.Equal("地デジ2 BS2 110度CS2", SwitchScheduleEvents(setting, 1));

            // The countdown steps through 20, 40, 60 and 0, then wraps back to 20. Each press
            // stores the seconds and keeps Count_Down at 1.
            foreach (int seconds in new[] { 20, 40, 60, 0, 20 })
            {
                setting.function2_4_action();
                Assert.Equal(seconds.ToString(), setting.Function2_4_Action_Label);
                Assert.Equal(seconds, TestRegistry.Get(Registry.CurrentUser, TestRegistry.ScheduleEvent, "Count_Down_Sec"));
                Assert.Equal(1, TestRegistry.Get(Registry.CurrentUser, TestRegistry.ScheduleEvent, "Count_Down"));
            }

            // A new launch must read the stored settings rather than reset them to the defaults,
            // so the labels still show the switched values and 20.
            setting = TestRegistry.LaunchBrimeTro();
            Assert.Equal("地デジ2 BS2 110度CS2 20", setting.Function2_1_Action_Label + " "
                + setting.Function2_2_Action_Label + " " + setting.Function2_3_Action_Label + " "
                + setting.Function2_4_Action_Label);
            Assert.Equal("地デジ1 BS1 110度CS1", SwitchScheduleEvents(setting, 0));
        }
    }
}
