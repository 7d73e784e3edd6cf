using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DbView.Tests
{
    /// <summary>
    /// Runs test bodies on a UI thread and pumps its messages. The test command points HOME at a
    /// temp folder, so the settings and the registry written here are not the user's.
    /// </summary>
    static class Ui
    {
        public static void Run(Action body)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { failure = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                throw new Exception("on the UI thread: " + failure.Message, failure);
        }

        public static void PumpUntil(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("the form did not get there in time");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Closes every modal dialog that opens on this thread from now on, and collects their
        /// messages. Stop the returned timer when done.
        /// </summary>
        public static System.Windows.Forms.Timer CloseDialogs(List<string> messages)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                {
                    if (!form.Modal)
                        continue;
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    messages.Add(text != null ? (string)text.GetValue(form) : form.Text);
                    form.Close();
                }
            };
            timer.Start();
            return timer;
        }

        static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
                yield return form;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Writes the program's config file with the given connections (name, server, database,
        /// user, password each).
        /// </summary>
        public static string WriteConfig(params string[][] connections)
        {
            XElement list = new XElement("Connections");
            foreach (string[] c in connections)
                list.Add(new XElement("Connection", new XAttribute("name", c[0]), new XAttribute("srvr", c[1]),
                    new XAttribute("db", c[2]), new XAttribute("uid", c[3]), new XAttribute("pwd", c[4])));
            string file = Path.Combine(Application.UserAppDataPath, "DbViewData.xml");
            new XDocument(new XElement("DBVIEW_CONFIG", list)).Save(file);
            return file;
        }
    }
}
