/*
 * Tests of MainForm's profile, profile-all and back, forward and tables navigation, run against
 * the database server shared by the "server" collection. Each test stores a connection to one
 * database, opens the main form on it and drives its menus and buttons. It then compares the
 * grid's rows as space-joined text. The figures follow from the rows StandIn inserts into "shop".
 * The dropped-table test works in a separate "scratch" database so the shared "shop" data stays as
 * the other tests expect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace DbView.Tests
{
    [Collection("server")]
    public class ProfileTests
    {
        /// <summary>
        /// One StandIn is shared by every class in the "server" collection, so data changed here is
        /// seen by later tests.
        /// </summary>
        private readonly StandIn m_Server;

        public ProfileTests(StandIn server)
        {
            m_Server = server;
        }

        /// <summary>
        /// Makes current the row whose first cell equals the table name; if none matches, the
        /// current cell is left as it was, and if several match, the last one wins.
        /// </summary>
        private static void Select(MainForm form, string table)
        {
            foreach (DataGridViewRow row in form.Grid.Rows)
                if (row.Cells[0].Value.ToString() == table)
                    form.Grid.CurrentCell = row.Cells[0];
        }

        /// <summary>
        /// Filters the table list by this text through the search box and the Go button.
        /// </summary>
        private static void Search(MainForm form, string text)
        {
            Ui.Find<ComboBox>(form, "comboSearchPart").Text = text;
            Ui.Fetch(form, () => Ui.Find<Button>(form, "btnGo").PerformClick());
        }

        /// <summary>
        /// Item texts must match exactly, ampersands included; if the menu or the item is not
        /// found, nothing is clicked.
        /// </summary>
        private static void ClickMenu(MainForm form, string menu, string item)
        {
            foreach (MenuItem top in form.Menu.MenuItems)
                if (top.Text == menu)
                    foreach (MenuItem sub in top.MenuItems)
                        if (sub.Text == item)
                            sub.PerformClick();
        }

        [Fact]
        public void Profile_ShowsEachColumnOfTheSelectedTable_WithItsFigures()
        {
            Ui.WriteConfig(m_Server.Connection("shop"));
            Ui.Run(() =>
            {
                using (MainForm form = Ui.OpenMainForm("shop"))
                {
                    Select(form, "Products");
                    Ui.Fetch(form, () => Ui.ClickPopup(form, "Profile"));
                    Assert.Equal("Profile", Ui.StatusPane(form, 1));
                    // The figures are distinct values, nulls, minimum and maximum. For example,
                    // price holds 2.5, 4 and NULL, which gives 2 distinct values, 1 null, a
                    // minimum of 2.5 and a maximum of 4. Name holds Tea, NULL and Tea, which gives
                    // 1, 1, Tea, Tea.
                    Assert.Equal(new[]
                    {
                        "Products id bigint 3 0 1 3",
                        "Products name nvarchar 1 1 Tea Tea",
                        "Products price float 2 1 2.5 4",
                    }, Ui.Rows(form));
                    form.Close();
                }
            });
        }

        [Fact]
        public void ProfileAll_CoversEveryTableInTheFilteredList()
        {
            Ui.WriteConfig(m_Server.Connection("shop"));
            Ui.Run(() =>
            {
                using (MainForm form = Ui.OpenMainForm("shop"))
                {
                    // "cu" keeps Customers and Customer_Orders and drops Products.
                    Search(form, "cu");
                    Ui.Fetch(form, () => Ui.ClickPopup(form, "Profile all"));
                    List<string> tables = new List<string>();
                    // The first two space-separated fields give table.column. They are sorted
                    // ordinally because the row order is not part of what is checked.
                    foreach (string row in Ui.Rows(form))
                        tables.Add(row.Split(' ')[0] + "." + row.Split(' ')[1]);
                    tables.Sort(StringComparer.Ordinal);
                    Assert.Equal(new[] { "Customer_Orders.customer_id", "Customer_Orders.id", "Customer_Orders.total", "Customers.id", "Customers.name" }, tables);
                    form.Close();
                }
            });
        }

        [Fact]
        public void Back_ReturnsToTheTableListAsItWas_ForwardAndTablesFollow()
        {
            Ui.WriteConfig(m_Server.Connection("shop"));
            Ui.Run(() =>
            {
                using (MainForm form = Ui.OpenMainForm("shop"))
                {
                    Search(form, "cu");
                    string[] list = Ui.Rows(form);
                    Select(form, "Customers");
                    Ui.Fetch(form, () => Ui.ClickPopup(form, "Profile"));
                    string[] profile = Ui.Rows(form);

                    // Back must restore the filtered list exactly, as captured before profiling.
                    Ui.Fetch(form, () => ClickMenu(form, "&View", "&Back"));
                    Assert.Equal("Tables", Ui.StatusPane(form, 1));
                    Assert.Equal(list, Ui.Rows(form));
                    Ui.Fetch(form, () => ClickMenu(form, "&View", "&Forward"));
                    Assert.Equal(profile, Ui.Rows(form));
                    Ui.Fetch(form, () => ClickMenu(form, "&View", "&Tables"));
                    // Tables lists all three tables again, ignoring the earlier "cu" filter.
                    Assert.Equal(3, Ui.Rows(form).Length);
                    form.Close();
                }
            });
        }

        [Fact]
        public void Profile_OfATableDroppedAfterItWasListed_ShowsTheServersMessage_AndGoesOn()
        {
            // Both tables are made before the form opens so that both appear in its list.
            m_Server.Execute("scratch", "CREATE TABLE Gone(a INTEGER); CREATE TABLE Kept(b TEXT); INSERT INTO Kept VALUES ('x');");
            Ui.WriteConfig(m_Server.Connection("scratch"));
            Ui.Run(() =>
            {
                using (MainForm form = Ui.OpenMainForm("scratch"))
                {
                    // Dropped after the form has listed it, so the form still offers a table that
                    // no longer exists.
                    m_Server.Execute("scratch", "DROP TABLE Gone");
                    List<string> messages = new List<string>();
                    using (Timer closer = Ui.CloseDialogs(messages))
                    {
                        Select(form, "Gone");
                        Ui.ClickPopup(form, "Profile");
                        Ui.PumpUntil(() => messages.Count > 0);
                    }
                    // The server's own message is passed through, and the status pane still
                    // reading "Tables" shows the view did not change.
                    Assert.Contains("no such table: Gone", messages[0]);
                    Assert.Equal("Tables", Ui.StatusPane(form, 1));

                    Select(form, "Kept");
                    Ui.Fetch(form, () => Ui.ClickPopup(form, "Profile"));
                    // TEXT columns show as nvarchar here as in "shop"; the single value 'x' gives
                    // 1 distinct, 0 nulls and x as both minimum and maximum.
                    Assert.Equal(new[] { "Kept b nvarchar 1 0 x x" }, Ui.Rows(form));
                    form.Close();
                }
            });
        }
    }
}
