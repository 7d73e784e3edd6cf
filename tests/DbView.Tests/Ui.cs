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
                Form[] forms = new Form[Application.OpenForms.Count];
                ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
                foreach (Form form in forms)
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

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Starts the program's main window on a stored connection and waits for its first fetch.
        /// </summary>
        public static MainForm OpenMainForm(string connection)
        {
            MainForm form = new MainForm(connection);
            form.Show();
            PumpUntil(() => form.Data != null);
            return form;
        }

        /// <summary>
        /// Runs a user action on the main window and waits for the fetch it starts.
        /// </summary>
        public static void Fetch(MainForm form, Action action)
        {
            System.Data.DataSet before = form.Data;
            action();
            PumpUntil(() => form.Data != before);
        }

        public static string StatusPane(MainForm form, int pane)
        {
            return Find<StatusBar>(form, "statusBar1").Panels[pane].Text;
        }

        /// <summary>
        /// The grid's rows as shown, each as its cells' text joined by spaces.
        /// </summary>
        public static string[] Rows(MainForm form)
        {
            List<string> rows = new List<string>();
            foreach (DataGridViewRow row in form.Grid.Rows)
            {
                List<string> cells = new List<string>();
                foreach (DataGridViewCell cell in row.Cells)
                    cells.Add(Convert.ToString(cell.Value));
                rows.Add(string.Join(" ", cells));
            }
            return rows.ToArray();
        }

        public static void ClickPopup(MainForm form, string text)
        {
            MenuItem found = null;
            foreach (MenuItem item in form.Grid.ContextMenu.MenuItems)
                if (item.Text == text)
                    found = item;
            found.PerformClick();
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
