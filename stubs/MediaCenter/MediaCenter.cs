// Stand-in for Windows Media Center's add-in API (Microsoft.MediaCenter.dll), which ships only
// with Windows Media Center itself, the host program that loads the add-ins and is not rebuilt
// here. It holds only the members the two add-ins call: pages are checked as XML and recorded
// rather than rendered, dialogs are answered on the console, and the recording schedule is a
// text file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml;

namespace Microsoft.MediaCenter.Hosting
{
    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    public class ApplicationContext
    {
        public bool SingleInstance { get; set; }
    }

    public class AddInHost
    {
        public AddInHost(ApplicationContext applicationContext, MediaCenterEnvironment mediaCenterEnvironment)
        {
            ApplicationContext = applicationContext;
            MediaCenterEnvironment = mediaCenterEnvironment;
        }

        public ApplicationContext ApplicationContext { get; private set; }

        public MediaCenterEnvironment MediaCenterEnvironment { get; private set; }
    }
}

namespace Microsoft.MediaCenter
{
    public enum DialogButtons
    {
        Ok = 1,
        Cancel = 2,
    }

    public enum DialogResult
    {
        Ok = 1,
        Cancel = 2,
        Timeout,
    }

    public delegate void DialogClosedCallback(DialogResult result);

    public class MediaCenterEnvironment
    {
        /// <summary>
        /// Shows the dialog on the console and takes the answer, a button's name, from the
        /// console's input; no answer, an empty line or the end of the input, is the dialog
        /// timing out. The timeout's length, modality and image are not used here.
        /// </summary>
        public DialogResult Dialog(string text, string caption, object[] buttons, int timeout,
            bool isModal, string imagePath, DialogClosedCallback callback)
        {
            Console.WriteLine(caption);
            Console.WriteLine(text);
            Console.WriteLine(string.Join(" ", buttons));
            string answer = Console.ReadLine();
            DialogResult result = string.IsNullOrEmpty(answer) ? DialogResult.Timeout
                : (DialogResult)Enum.Parse(typeof(DialogResult), answer, true);
            if (callback != null)
                callback(result);
            return result;
        }
    }
}

namespace Microsoft.MediaCenter.UI
{
    public class ModelItem
    {
        /// <summary>
        /// The host's binding engine would refresh the views bound to the property; no views
        /// run here, so nothing is notified.
        /// </summary>
        protected void FirePropertyChanged(string property)
        {
        }
    }

    public class ArrayListDataSet : ArrayList
    {
    }

    public class HistoryOrientedPageSession
    {
        /// <summary>The source of the page last shown, which the host reads.</summary>
        public static string CurrentSource { get; private set; }

        /// <summary>The properties handed to the page last shown.</summary>
        public static IDictionary<string, object> CurrentProperties { get; private set; }

        /// <summary>
        /// Loads a resx://assembly/resource base/name page from a loaded assembly's resources,
        /// checks that it is well-formed XML and makes it the page shown.
        /// </summary>
        public void GoToPage(string source, IDictionary<string, object> properties)
        {
            string[] parts = source.Substring("resx://".Length).Split('/');
            Assembly assembly = Array.Find(AppDomain.CurrentDomain.GetAssemblies(),
                a => a.GetName().Name == parts[0]);
            byte[] page = assembly == null ? null :
                new ResourceManager(parts[1], assembly).GetObject(parts[2]) as byte[];
            if (page == null)
                throw new ArgumentException("No page at " + source, "source");

            new XmlDocument().Load(new MemoryStream(page));
            CurrentSource = source;
            CurrentProperties = properties;
        }
    }
}

namespace Microsoft.MediaCenter.TV.Scheduling
{
    [Flags]
    public enum ScheduleEventStates
    {
        None = 0,
    }

    public class ScheduleEvent
    {
        public ScheduleEvent(string id, ScheduleEventStates state, DateTime startTime, DateTime endTime)
        {
            Id = id;
            State = state;
            StartTime = startTime;
            EndTime = endTime;
        }

        public string Id { get; private set; }

        public ScheduleEventStates State { get; private set; }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }
    }

    public class ScheduleRequest
    {
        private readonly ScheduleEvent scheduleEvent;

        public ScheduleRequest(ScheduleEvent scheduleEvent)
        {
            this.scheduleEvent = scheduleEvent;
        }

        public ICollection<ScheduleEvent> GetScheduleEvents()
        {
            return new ScheduleEvent[] { scheduleEvent };
        }
    }

    /// <summary>
    /// The recording schedule: the file that MEDIACENTER_SCHEDULE names, one event a line,
    /// "id state start end", with the times in UTC ISO 8601.
    /// </summary>
    public class EventSchedule
    {
        private readonly string path;

        public EventSchedule()
        {
            path = Environment.GetEnvironmentVariable("MEDIACENTER_SCHEDULE");
            if (path == null || !File.Exists(path))
                throw new InvalidOperationException("No recording schedule: MEDIACENTER_SCHEDULE names no file");
        }

        public ICollection<ScheduleRequest> GetScheduleRequests()
        {
            List<ScheduleRequest> requests = new List<ScheduleRequest>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                    continue;

                requests.Add(new ScheduleRequest(new ScheduleEvent(fields[0],
                    (ScheduleEventStates)int.Parse(fields[1], CultureInfo.InvariantCulture),
                    ParseTime(fields[2]), ParseTime(fields[3]))));
            }
            return requests;
        }

        private static DateTime ParseTime(string time)
        {
            return DateTime.Parse(time, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
