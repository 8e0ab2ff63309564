/*
 * Runs as a Windows Media Center add-in that, once launched, polls the recording schedule every
 * half second and copies each scheduled event into a per-user registry key. Launch builds an
 * Application and calls Start, which stays in ProcessMain's loop on the calling thread. The
 * schedule is only read while a machine-wide registry value equals one fixed GUID; otherwise each
 * pass just sleeps. Each event is stored under its Id as a string joining its state and its UTC
 * start and end file times.
 */
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;

using Microsoft.MediaCenter.TV;
using Microsoft.MediaCenter.TV.Scheduling;
using Microsoft.Win32;
using System.Threading;

namespace ScheduledRecordingMonitor
{
    /// <summary>
    /// Keeps the add-in host so the model can expose the Media Center environment; the host may be
    /// null.
    /// </summary>
    public class Application : ModelItem
    {
        private AddInHost host = null;
        public Application(AddInHost host)
        {
            this.host = host;
        }

        public MediaCenterEnvironment MediaCenterEnvironment
        {
            get
            {
                // Gives null instead of throwing when built without a host.
                if (host == null)
                    return null;
                return host.MediaCenterEnvironment;
            }
        }

        /// <summary>
        /// Does not return while polling runs, because ProcessMain loops on the caller's thread.
        /// </summary>
        public void Start()
        {
            ProcessMain();
        }


        private void ProcessMain()
        {
            EventSchedule eventSchedule = null;
            RegistryKey reg = null;

            // bFinished starts true and turns false only if the schedule object cannot be created,
            // which skips polling entirely.
            bool bFinished = true;
            bool bTV = false;

            try
            {
                // Opens the key writable, or creates it if absent; if this fails, reg stays null
                // and the loop still polls but records nothing.
                reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\CALREBEX\\ScheduleRecordingEvent", true);
                if (reg == null)
                    reg = Registry.CurrentUser.CreateSubKey("SOFTWARE\\CALREBEX\\ScheduleRecordingEvent");
            }
            catch (Exception)
            {

            }


            try
            {
                eventSchedule = new EventSchedule();
            }
            catch (Exception)
            {
                bFinished = false;

            }

            
            while (bFinished)
            {
                bTV = false;

                // The gate value is read again on every pass, so a change to it takes effect
                // within about half a second.
                try
                {
                    RegistryKey regTv = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\CheckPlugIn", false);
                    if (regTv != null)
                    {
                        String sUid = regTv.GetValue("check") as String;
                        if ((sUid != null) && (sUid == "{A2EAE80C-3A64-49d4-91B8-B0E0BBE22FEC}"))
                            bTV = true;
                        regTv.Close();
                    }
                }
                catch (Exception)
                {
                    // An error while reading the gate value counts as a match, so polling goes
                    // ahead.
                    bTV = true;
                }

                if (bTV == false)
                    Thread.Sleep(500);
                else
                {
                    // An exception anywhere in one pass is swallowed and ends that pass; the next
                    // pass starts over after the sleep.
                    try
                    {
                        ICollection<ScheduleRequest> myScheduleRequests = eventSchedule.GetScheduleRequests();

                        foreach (ScheduleRequest myScheduleRequest in myScheduleRequests)
                        {
                            ICollection<ScheduleEvent> myScheduleEvents = myScheduleRequest.GetScheduleEvents();
                            foreach (ScheduleEvent ev in myScheduleEvents)
                            {
                                if (reg != null)
                                {
                                    String key = ev.Id;
                                    int nIntState = (int)ev.State;
                                    // A new event Id is recorded only when bit 0 of its state is
                                    // set; once an Id exists, it is rewritten on every pass
                                    // whatever its state. For example, state 1 stores "1_"
                                    // followed by the start and end times as 100-nanosecond UTC
                                    // file times, separated by an underscore.
                                    if (reg.GetValue(key) == null)
                                    {
                                        if ((nIntState & 0x1) == 0x1)
                                        {
                                            String sValue = String.Format("{0}_{1}_{2}", nIntState, ev.StartTime.ToFileTimeUtc(), ev.EndTime.ToFileTimeUtc());
                                            reg.SetValue(key, sValue);

                                            // Flush commits each write right away instead of
                                            // waiting for the key to close.
                                            reg.Flush();
                                        }
                                    }
                                    else
                                    {
                                        String sValue = String.Format("{0}_{1}_{2}", nIntState, ev.StartTime.ToFileTimeUtc(), ev.EndTime.ToFileTimeUtc());
                                        reg.SetValue(key, sValue);

                                        reg.Flush();
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                    Thread.Sleep(500);
                }
            }

            if (reg != null)
                reg.Close();
        }

    }

    public class MyAddIn : IAddInModule, IAddInEntryPoint
    {
        /// <summary>
        /// Initialize and Uninitialize do nothing; all work starts in Launch.
        /// </summary>
        public void Initialize(System.Collections.Generic.Dictionary<string, object> appInfo, System.Collections.Generic.Dictionary<string, object> entryPointInfo)
        {
        }

        public void Uninitialize()
        {
        }

        /// <summary>
        /// Marks the application as single-instance when a context exists, then hands control to
        /// Start, which keeps this call running.
        /// </summary>
        public void Launch(AddInHost host)
        {
            if ((host != null) && (host.ApplicationContext != null))
            {
                host.ApplicationContext.SingleInstance = true;
            }

            Application newApp = new Application(host);
            newApp.Start();
        }
    }
}
