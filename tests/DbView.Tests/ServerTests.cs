/*
 * Tests of the main form's table list, DbViewSample's search and sort, its login error, and
 * EmailForm's request text, mostly run against the shared "server" collection. One test instead
 * points at a LocalDB address and expects the client to fail there. The DbViewSample tests call
 * GetMainDSet directly and read names through the first table's DefaultView, so any filter or sort
 * applied to that view shows up in the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Xunit;

namespace DbView.Tests
{
    [Collection("server")]
    public class ServerTests
    {
        private readonly StandIn m_Server;

        public ServerTests(StandIn server)
        {
            m_Server = server;
        }

        [Fact]
        public void MainForm_StartedWithAConnectionName_ListsTheTablesWithTheirRowCounts()
        {
            Ui.WriteConfig(m_Server.Connection("shop"));
            Ui.Run(() =>
            {
                using (MainForm form = Ui.OpenMainForm("shop"))
                {
                    string[] rows = Ui.Rows(form);
                    Array.Sort(rows);
                    // Row counts match StandIn's inserts: 3 orders, 2 customers, 3 products. The
                    // rows are sorted first because their order is not asserted here.
                    Assert.Equal(new[] { "Customer_Orders 3", "Customers 2", "Products 3" }, rows);
                    Assert.Equal("Table Explorer: [ shop ]", form.Text);
                    Assert.Equal(m_Server.Server + ".shop", Ui.StatusPane(form, 0));
                    Assert.Equal("Tables", Ui.StatusPane(form, 1));
                    // "1/3" is the current row out of three tables.
                    Assert.Equal("1/3", Ui.StatusPane(form, 2));
                    form.Close();
                }
            });
        }

        [Fact]
        public void MainForm_OnAServerTheClientCannotOpen_ShowsTheErrorAndStaysReady()
        {
            // This server address is the LocalDB instance, which the client here is expected to be
            // unable to open.
            Ui.WriteConfig(new[] { "local", @"(localdb)\MSSQLLocalDB", "shop", "sa", "secret" });
            Ui.Run(() =>
            {
                List<string> messages = new List<string>();
                using (Timer closer = Ui.CloseDialogs(messages))
                using (MainForm form = new MainForm("local"))
                {
                    form.Show();
                    Ui.PumpUntil(() => messages.Count > 0);
                    Assert.Contains("LocalDB", messages[0]);
                    // The Go button reading "&Search" again shows the form left its busy state
                    // after the error.
                    Assert.Equal("&Search", Ui.Find<Button>(form, "btnGo").Text);
                    form.Close();
                }
            });
        }

        private DataSet Fetch(DbViewSample view, string search)
        {
            DataSet dset;
            view.GetMainDSet(m_Server.ConnectionString("shop"), search, false, out dset);
            return dset;
        }

        /// <summary>
        /// Names are read through DefaultView rather than the table's rows, so the row filter and
        /// sort applied by the view decide what comes back and in what order.
        /// </summary>
        private static string[] Tables(DataSet dset)
        {
            DataView shown = dset.Tables[0].DefaultView;
            string[] names = new string[shown.Count];
            for (int i = 0; i < shown.Count; ++i)
                names[i] = shown[i][0].ToString();
            return names;
        }

        [Fact]
        public void TableList_KeepsTheTablesWhoseNamesMatchTheSearch()
        {
            DbViewSample view = new DbViewSample(null, new DataGridView());
            // "cu or" keeps only Customer_Orders. Customers contains "cu" but not "or", so every
            // word must appear in a name.
            Assert.Equal(new[] { "Customer_Orders" }, Tables(Fetch(view, "cu or")));
            Assert.Equal(3, Tables(Fetch(view, "")).Length);
        }

        [Fact]
        public void TableList_SortFromAColumnTag_IsKeptForLaterFetches()
        {
            DataGridView grid = new DataGridView();
            grid.Columns.Add("Table", "Table");
            grid.Columns.Add("Rows", "Rows");
            // Tag "D" yields descending order. Ordinally "_" sorts before "s", so Customers comes
            // before Customer_Orders.
            grid.Columns["Table"].Tag = "D";
            DbViewSample view = new DbViewSample(null, grid);

            Assert.Equal(new[] { "Products", "Customers", "Customer_Orders" }, Tables(Fetch(view, "")));
            // The tag is cleared once read, and the next fetch with "cu" still comes back
            // descending, so the sort is held by the view object.
            Assert.Null(grid.Columns["Table"].Tag);
            Assert.Equal(new[] { "Customers", "Customer_Orders" }, Tables(Fetch(view, "cu")));
        }

        [Fact]
        public void TableList_ReportsALoginFailure_WithTheServersMessageOnce()
        {
            DbViewSample view = new DbViewSample(null, new DataGridView());
            DataSet dset;
            DbViewApplicationException e = Assert.Throws<DbViewApplicationException>(() =>
                view.GetMainDSet(m_Server.ConnectionString("shop").Replace("secret", "wrong"), "", false, out dset));
            // The exception message is exactly the server's login failure text, with no wrapping
            // or repetition.
            Assert.Equal("Login failed for user 'sa'.", e.Message);
        }

        [Fact]
        public void EmailForm_AsksForTheRightsOnTheConnectionsServerAndDatabase()
        {
            // Only server, database and user are set; the message needs no password.
            connInfo ci = new connInfo();
            ci.Server = m_Server.Server;
            ci.Database = "shop";
            ci.UID = "sa";
            Ui.Run(() =>
            {
                using (EmailForm form = new EmailForm(ci))
                {
                    form.Show();
                    string text = Ui.Find<TextBox>(form, "txtMessage").Text;
                    Assert.Contains("on database " + m_Server.Server + ".shop.", text);
                    Assert.Contains("use shop\r\n", text);
                    Assert.Contains("grant VIEW DATABASE STATE to [sa]", text);
                }
            });
        }
    }
}
