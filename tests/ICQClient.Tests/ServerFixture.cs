/*
 * Starts the program's web server once, in-process, for every test class in the Server collection,
 * and gives tests JSON request helpers and builders for test folders and summary sheets. The
 * constructor moves into the test output folder, where the program's Config and databases live,
 * runs Program's private preparation, resets shared state and then starts the OWIN host on a free
 * loopback port. The state and file helpers are static, so tests rebuild state and data without
 * going through the fixture. The server, the current directory, the databases and the static
 * licence fields are all shared, which is why test parallelization is off for the whole assembly.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Dapper;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ICQClient.Tests
{
    /// <summary>
    /// The server as Program starts it, in the test output folder, which holds the program's data.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Handle returned by WebApp.Start; disposing it stops the server.
        /// </summary>
        private readonly IDisposable m_server;
        /// <summary>
        /// Its BaseAddress is the server's URL, so tests pass relative paths such as api/Config.
        /// </summary>
        public readonly HttpClient Client = new HttpClient();

        public ServerFixture()
        {
            // Config, Report and the databases are reached by relative paths, so the current
            // directory must be the output folder before anything else runs.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // The preparation method is private, so it is looked up by reflection and invoked as a
            // static method with no arguments.
            typeof(Program).GetMethod("ICQInterface_Prepare", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Reset();
            // Binding to port 0 lets the system choose a free port, which is read and then
            // released for the server to use.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string url = "http://localhost:" + port + "/";
            m_server = WebApp.Start<StartUp>(url);
            Client.BaseAddress = new Uri(url);
        }

        public JToken Get(string path)
        {
            // Blocks on the call; GetStringAsync throws on a non-success status, so Get suits only
            // answers with a success code.
            return JToken.Parse(Client.GetStringAsync(path).Result);
        }

        /// <summary>
        /// Serializes an anonymous object or a JToken to JSON and parses the reply as an object
        /// whatever its status code.
        /// </summary>
        public JObject Send(string method, string path, object body)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), path);
            request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            return JObject.Parse(Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The shipped state: override as the base, no report, no plans, no active plan, no wrapper.</summary>
        public static void Reset()
        {
            // Overwrites the working override with the base file.
            File.Copy(Path.Combine("Config", "ICQConfig_Base.xml"), Path.Combine("Config", "ICQConfig_Ovr.xml"), true);
            if (Directory.Exists("Report"))
                Directory.Delete("Report", true);
            // Each subfolder of Config is treated as a plan folder and removed.
            foreach (string planFolder in Directory.GetDirectories("Config"))
                Directory.Delete(planFolder, true);
            using (SQLiteConnection conn = DbCheckAndCreate.GetMainSqlConnection())
                conn.Execute("DELETE FROM COMUNEPAT; DELETE FROM COMUNE; DELETE FROM PAT");
            // 0 leaves no plan active, so the folder-name methods have nothing to build from.
            Program.PAT_SetActiveConfig(0);
            ProgramDefinitions.ICQLicenseType = 0;
            ProgramDefinitions.ICQLicenseCert = 0;
            Program.ICQ_UninitWrapper();
        }

        /// <summary>A new folder under the temporary folder holding the given (empty) files.</summary>
        public static string Folder(string name, params string[] files)
        {
            // Each name gets its own folder under the temporary path; an existing one is deleted
            // first, so every call starts empty.
            string path = Path.Combine(Path.GetTempPath(), "ICQClient.Tests", name);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            foreach (string file in files)
            {
                // A file name may include subfolders, which are created first.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(path, file)));
                File.WriteAllText(Path.Combine(path, file), "");
            }
            return path;
        }

        /// <summary>A summary sheet: a header row, then one row per entry (null leaves a row missing), columns 0 to 9.</summary>
        public static void Summary(string file, params object[][] rows)
        {
            // Builds an .xls workbook with one sheet whose row 0 holds only the header cell
            // "Nome".
            HSSFWorkbook workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet("Sintesi");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("Nome");
            for (int n = 0; n < rows.Length; n++)
            {
                if (rows[n] == null)
                    continue;
                // Entry n goes to sheet row n + 1; a null entry leaves that row absent rather than
                // empty.
                var row = sheet.CreateRow(n + 1);
                for (int c = 0; c < rows[n].Length; c++)
                {
                    if (rows[n][c] is string)
                        row.CreateCell(c).SetCellValue((string)rows[n][c]);
                    else if (rows[n][c] != null)
                        row.CreateCell(c).SetCellValue(Convert.ToDouble(rows[n][c]));
                }
            }
            using (FileStream fs = File.Create(file))
                workbook.Write(fs);
        }

        /// <summary>A summary entry: the class name, "SI" in the column presente.</summary>
        public static object[] Present(string name)
        {
            // Eight values: the name in column 0, "SI" in column 7, and no cells in columns 1 to
            // 6.
            return new object[] { name, null, null, null, null, null, null, "SI" };
        }

        /// <summary>
        /// Built once per test run and reused, since creating it is slow.
        /// </summary>
        private static string s_bigFolder;

        /// <summary>A PAT whose check takes long enough to be stopped: many files of one class.</summary>
        public static string BigFolder()
        {
            // 400 subfolders of 150 files each make 60,000 files named Fiumi.0 to Fiumi.149, all
            // under the single class Fiumi.
            if (s_bigFolder == null)
            {
                string path = Folder("big");
                for (int d = 0; d < 400; d++)
                {
                    string dir = Directory.CreateDirectory(Path.Combine(path, "d" + d)).FullName;
                    for (int f = 0; f < 150; f++)
                        File.Create(Path.Combine(dir, "Fiumi." + f)).Dispose();
                }
                Summary(Path.Combine(path, "SintesiClassi_C.xls"), Present("Fiumi"));
                s_bigFolder = path;
            }
            return s_bigFolder;
        }

        /// <summary>Waits until the condition holds; false after the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 60000)
        {
            // Polls about once a millisecond against the clock; the default 60000 is one minute,
            // and a condition that holds on the first call returns true at once.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(1);
            }
            return true;
        }

        public void Dispose()
        {
            m_server.Dispose();
        }
    }

    /// <summary>
    /// Ties the name Server to one ServerFixture shared by every class marked with that collection;
    /// xUnit disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
