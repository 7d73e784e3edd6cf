/*
 * One StandIn is built per run of the "server" collection and passed to each test class in it. The
 * constructor makes a unique temp folder and takes a free loopback port. It then starts
 * SqlServerStandIn.exe under mono and waits for its first output line before sending any SQL.
 * Execute and ConnectionString build on the Server property, so every connection goes to that
 * port. Dispose kills the process before deleting the folder it writes into.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace DbView.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in from stubs/ on a free loopback port with a temp data folder,
    /// and makes the database "shop" through it.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each run gets its own folder.
        /// </summary>
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "dbview-standin-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        private readonly Process m_Process;

        public StandIn()
        {
            Directory.CreateDirectory(DataDir);
            // Port 0 lets the operating system choose a free port; the listener is stopped so the
            // child process can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --user sa --password secret --data \"{2}\"", exe, Port, DataDir));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            m_Process = Process.Start(start);
            // ReadLine blocks until the process writes its first line, and the assertion fails the
            // fixture unless it starts with "listening".
            string line = m_Process.StandardOutput.ReadLine();
            Assert.StartsWith("listening", line);

            // Products has a NULL name and a NULL price so that null counts in the profile tests
            // are not zero.
            Execute("shop",
                "CREATE TABLE Customers(id INTEGER, name TEXT);" +
                "INSERT INTO Customers VALUES (1, 'Ann'), (2, 'Bob');" +
                "CREATE TABLE Customer_Orders(id INTEGER, customer_id INTEGER, total REAL);" +
                "INSERT INTO Customer_Orders VALUES (1, 1, 9.5), (2, 1, 3), (3, 2, 12);" +
                "CREATE TABLE Products(id INTEGER, name TEXT, price REAL);" +
                "INSERT INTO Products VALUES (1, 'Tea', 2.5), (2, NULL, 4), (3, 'Tea', NULL);");
        }

        public string Server
        {
            // SqlClient takes "host,port" to reach a server on a given TCP port.
            get { return "127.0.0.1," + Port; }
        }

        public string[] Connection(string database)
        {
            // Fields in the order the tests' own connection arrays use: name, server, database,
            // user, password; the name equals the database.
            return new[] { database, Server, database, "sa", "secret" };
        }

        public string ConnectionString(string database)
        {
            connInfo ci = new connInfo();
            ci.Server = Server;
            ci.Database = database;
            ci.UID = "sa";
            ci.PWD = "secret";
            return ci.connectionString;
        }

        /// <summary>
        /// Runs SQL on the database, making its file first if it is missing.
        /// </summary>
        public void Execute(string database, string sql)
        {
            string file = Path.Combine(DataDir, database + ".db");
            if (!File.Exists(file))
                File.WriteAllBytes(file, new byte[0]);
            // Each call opens and disposes its own connection, and all statements in the string
            // run as one command.
            using (SqlConnection connection = new SqlConnection(ConnectionString(database)))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // WaitForExit after Kill lets the process release its files before the folder is
            // deleted recursively.
            m_Process.Kill();
            m_Process.WaitForExit();
            Directory.Delete(DataDir, true);
        }
    }

    /// <summary>
    /// ICollectionFixture makes xUnit create one StandIn for all classes marked
    /// [Collection("server")] and pass it to their constructors. Those classes do not run in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StandIn>
    {
    }
}
