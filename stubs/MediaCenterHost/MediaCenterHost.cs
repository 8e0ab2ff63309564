// Stand-in for Windows Media Center's shell, the host program that loads and starts add-ins,
// which is not rebuilt here. It does the host's part only: it loads the add-in named on the
// command line, initializes and launches it, and then stands in for the page the add-in shows:
// each input line is a path in the page's binding notation, such as
// SettingApplication.MailList.0.Select, and the value reached is printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

namespace MediaCenterHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            object addIn = Activator.CreateInstance(Assembly.LoadFrom(args[0]).GetType(args[1], true));
            IAddInModule module = (IAddInModule)addIn;
            module.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
            ((IAddInEntryPoint)addIn).Launch(new AddInHost(new ApplicationContext(), new MediaCenterEnvironment()));

            if (HistoryOrientedPageSession.CurrentSource != null)
            {
                Console.WriteLine(HistoryOrientedPageSession.CurrentSource);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    try
                    {
                        Console.WriteLine(Evaluate(line.Trim()));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.GetBaseException().Message);
                    }
                }
            }
            module.Uninitialize();
        }

        /// <summary>
        /// The first name is a page property; each next one is a property, a method without
        /// parameters, which is invoked, or an index into a list.
        /// </summary>
        private static object Evaluate(string path)
        {
            string[] names = path.Split('.');
            object value = HistoryOrientedPageSession.CurrentProperties[names[0]];
            for (int i = 1; i < names.Length; i++)
            {
                int index;
                if (int.TryParse(names[i], out index))
                {
                    value = ((IList)value)[index];
                    continue;
                }

                PropertyInfo property = value.GetType().GetProperty(names[i]);
                if (property != null)
                {
                    value = property.GetValue(value, null);
                    continue;
                }

                MethodInfo method = value.GetType().GetMethod(names[i], Type.EmptyTypes);
                if (method == null)
                    throw new MissingMemberException(value.GetType().FullName, names[i]);
                value = method.Invoke(value, null);
            }
            return value;
        }
    }
}
