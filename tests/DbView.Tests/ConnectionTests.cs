/*
 * Tests for the connection dialog, the main form's reload of connections, the connection combo,
 * the recent-files menu and SQL name quoting. The dialog tests edit grid rows and press
 * btnConnect. They then build a fresh Model on Application.UserAppDataPath and check it, so one
 * test covers both saving and reading back. The recent-files test writes its entries under a key
 * in HKEY_CURRENT_USER, then builds a second menu from that key to check they come back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace DbView.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void Dialog_SavesTheGridToTheConfigFile_AndTheModelReadsItBack()
        {
            Ui.Run(() =>
            {
                Ui.WriteConfig(new[] { "old", "srv", "db", "u", "p" });
                using (ConnectionEditForm2 form = new ConnectionEditForm2(new Model(Application.UserAppDataPath, null), "old"))
                {
                    form.Show();
                    DataGridView grid = Ui.Find<DataGridView>(form, "grid");
                    grid.Rows.RemoveAt(0);
                    // The server and database cells carry leading spaces, a tab and a trailing
                    // CRLF, and the assertions below expect them back trimmed, so the cells are
                    // trimmed on the way to the saved file.
                    int row = grid.Rows.Add("shop", " 127.0.0.1,14330\r\n", "\tshop ", "sa", "secret");
                    // The new row is made current before the click, and ConnectionName afterwards
                    // is that row's name, "shop".
                    grid.CurrentCell = grid.Rows[row].Cells[0];
                    Ui.Find<Button>(form, "btnConnect").PerformClick();
                    Assert.Equal("shop", form.ConnectionName);
                }

                // A count of 1 shows that the removed "old" row is not in what was read back, so
                // the grid replaced the stored list rather than adding to it.
                Model model = new Model(Application.UserAppDataPath, null);
                Assert.Equal(1, model.ConnectionList.Count);
                connInfo ci = model.ConnectionList["shop"];
                Assert.Equal("127.0.0.1,14330", ci.Server);
                Assert.Equal("shop", ci.Database);
                Assert.Equal("secret", ci.PWD);
            });
        }

        [Fact]
        public void Dialog_RefusesARowWithoutAName_AndSavesNothing()
        {
            Ui.Run(() =>
            {
                string file = Ui.WriteConfig(new[] { "old", "srv", "db", "u", "p" });
                string before = File.ReadAllText(file);
                List<string> messages = new List<string>();
                using (ConnectionEditForm2 form = new ConnectionEditForm2(new Model(Application.UserAppDataPath, null), "old"))
                using (Timer closer = Ui.CloseDialogs(messages))
                {
                    form.Show();
                    DataGridView grid = Ui.Find<DataGridView>(form, "grid");
                    // The first row gets a valid edit and an unnamed row is added after it; the
                    // unchanged file shows that the valid edit is not saved on its own either.
                    grid.Rows[0].Cells[1].Value = "changed";
                    grid.Rows.Add("", "srv2", "db2", "", "");
                    Ui.Find<Button>(form, "btnConnect").PerformClick();
                    // An empty ConnectionName with the form still visible means the click was
                    // refused and the dialog stayed open for correction.
                    Assert.Equal("", form.ConnectionName);
                    Assert.True(form.Visible);
                }
                // Exactly one message is expected for the single unnamed row.
                Assert.Single(messages);
                Assert.Equal(before, File.ReadAllText(file));
            });
        }

        [Fact]
        public void MainForm_ReloadsTheConnections_WhenAnotherProgramRewritesTheConfigFile()
        {
            // Only connection "a" exists when the form starts; the second write during the run
            // adds "b" with database db2.
            Ui.WriteConfig(new[] { "a", "srv", "db", "u", "p" });
            Ui.Run(() =>
            {
                List<string> messages = new List<string>();
                using (Timer closer = Ui.CloseDialogs(messages))
                using (MainForm form = new MainForm(""))
                {
                    form.Show();
                    Ui.WriteConfig(new[] { "a", "srv", "db", "u", "p" }, new[] { "b", "srv", "db2", "u", "p" });
                    // The list reaching two entries shows the running form's Model picked up the
                    // changed file without being told.
                    Ui.PumpUntil(() => form.Model.ConnectionList.Count == 2, 10);
                    Assert.Equal("db2", form.Model.ConnectionList["b"].Database);
                    form.Close();
                }
            });
        }

        [Fact]
        public void ConnectionCombo_RebuiltFromAnEmptyList_SelectsNothing()
        {
            Ui.Run(() =>
            {
                // No connections are given, so the model's list is empty.
                Ui.WriteConfig();
                ComboBox combo = new ComboBox();
                combo.Items.AddRange(new object[] { "a", "b" });
                // A selection made before the rebuild must not survive it; -1 is the ComboBox
                // value for no selection.
                combo.SelectedIndex = 1;
                ModelFormControl.InitialiseConnectionCombo(new Model(Application.UserAppDataPath, null), combo);
                Assert.Equal(-1, combo.SelectedIndex);
            });
        }

        [Fact]
        public void RecentList_KeepsTheNewestEntries_AndComesBackFromTheRegistry()
        {
            const string key = @"SOFTWARE\DbViewTests\MRU";
            // Passing false makes DeleteSubKeyTree skip a missing key, and clearing it makes the
            // entry counts start from nothing on every run.
            Registry.CurrentUser.DeleteSubKeyTree(key, false);

            MenuItem file = MakeFileMenu();
            // The "Recent Files" item at index 1 is handed over as the place for entries, with a
            // limit of 2.
            MruMenu mru = new MruMenuInline(file.MenuItems[1], (n, f) => { }, key, 2);
            mru.AddFile("a", "a");
            mru.AddFile("b", "b");
            mru.AddFile("c", "c");
            // Trace: a, b, c with a limit of two leaves c and b; adding b again moves it to the
            // top instead of duplicating it, giving b then c in place of the placeholder item.
            mru.AddFile("b", "b");
            Assert.Equal(new[] { "&Connect...", "b", "c", "E&xit" }, Texts(file));
            mru.SaveToRegistry();

            MenuItem again = MakeFileMenu();
            List<string> clicked = new List<string>();
            // The callback records the number and file it is given so the click below can be
            // checked.
            MruMenu reloaded = new MruMenuInline(again.MenuItems[1], (n, f) => clicked.Add(n + " " + f), key, 2);
            Assert.Equal(2, reloaded.NumEntries);
            Assert.Equal(new[] { "&Connect...", "b", "c", "E&xit" }, Texts(again));
            // Index 2 is the second recent entry, "c", and it is reported with number 1.
            again.MenuItems[2].PerformClick();
            Assert.Equal(new[] { "1 c" }, clicked);

            // Once both entries are removed, the placeholder text "Recent Files" is shown again.
            reloaded.RemoveFile("b");
            reloaded.RemoveFile("c");
            Assert.Equal(new[] { "&Connect...", "Recent Files", "E&xit" }, Texts(again));
        }

        /// <summary>
        /// A new menu on each call means the second MruMenuInline can only get its entries from the
        /// registry.
        /// </summary>
        static MenuItem MakeFileMenu()
        {
            MenuItem file = new MenuItem("&File");
            file.MenuItems.Add("&Connect...");
            file.MenuItems.Add("Recent Files");
            file.MenuItems.Add("E&xit");
            return file;
        }

        /// <summary>
        /// Item texts in menu order, so whole menus can be compared as arrays.
        /// </summary>
        static string[] Texts(Menu menu)
        {
            List<string> texts = new List<string>();
            foreach (MenuItem item in menu.MenuItems)
                texts.Add(item.Text);
            return texts.ToArray();
        }

        [Fact]
        public void SafeSqlField_BracketsANameAndDoublesItsClosingBrackets()
        {
            // The name is wrapped in square brackets as a T-SQL quoted identifier.
            Assert.Equal("[Order Details]", Helper.safeSqlField("Order Details"));
            // A closing bracket inside the name is doubled: "a]b" becomes "[a]]b]".
            Assert.Equal("[a]]b]", Helper.safeSqlField("a]b"));
        }
    }
}
