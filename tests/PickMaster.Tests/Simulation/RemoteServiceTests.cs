/*
 * Runs the built RisServer executable as a child process and checks PickMaster's scene sending
 * against it. A sent scene is stored and printed as numbered scene files under the project, wrong
 * credentials are refused and logged, and the XML body uses invariant numbers. RisService locates
 * the server build and can copy it with another password. It launches the server (through mono
 * when the tests run on Mono), collects its output lines and reads the listening URL from them.
 * WaitFor and Within both bound their waits by Patience. Each RemoteServiceTests instance owns a
 * unique temp folder, which Dispose deletes.
 */
namespace PickMaster.Tests.Simulation
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using ABB.Robotics.Math;
    using PickMasterSimulation.Modeling.RIS2;
    using Xunit;

    /// <summary>
    /// The remote service stand-in as the README starts it (`mono .../RisServer.exe`, from the
    /// build beside this test build, or a copy of it), on the port its settings file names; it is
    /// killed on Dispose.
    /// </summary>
    sealed class RisService : IDisposable
    {
        /// <summary>
        /// The single bound for both waiting for server output and awaiting a send: 20 seconds.
        /// </summary>
        static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// Stays null if startup fails, which makes Dispose skip closing client connections.
        /// </summary>
        Uri url;
        bool disposed;

        /// <summary>stubs/RisServer/bin/CONFIG/net48 of the repo this test build sits in.</summary>
        public static string BuiltFolder
        {
            get
            {
                // The test assembly's folder; its own name and its parent's name are taken as
                // framework and configuration. For example, tests built into bin/Debug/net48 map
                // to stubs/RisServer/bin/Debug/net48.
                var tests = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(RisService).Assembly.CodeBase).LocalPath));
                var root = tests;
                // Walks up from the test build until a folder contains stubs/RisServer.
                while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "RisServer")))
                    root = root.Parent;
                return Path.Combine(root.FullName, "stubs", "RisServer", "bin", tests.Parent.Name, tests.Name);
            }
        }

        /// <summary>A copy of the built server whose settings have another password.</summary>
        public static string CopyWithPassword(string folder, string password)
        {
            // File.Copy without overwrite throws if a file already exists, so the target folder
            // must be new.
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(BuiltFolder))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var settings = Path.Combine(folder, "PickMasterSettings.xml");
            var document = XDocument.Load(settings);
            // Only the PMPassword element under the root changes; every other setting stays as
            // built.
            document.Root.Element("PMPassword").Value = password;
            document.Save(settings);
            return folder;
        }

        public RisService(string folder)
        {
            var exe = Path.Combine(folder, "RisServer.exe");
            // Mono.Runtime resolves only on Mono. There the exe is passed, quoted, to mono;
            // otherwise it is run directly with no arguments.
            bool mono = Type.GetType("Mono.Runtime") != null;
            process = new Process
            {
                StartInfo = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                },
            };
            // Both streams arrive on background threads and go into the one buffer, hence the lock
            // in Append and Output.
            process.OutputDataReceived += (s, e) => Append(e.Data);
            process.ErrorDataReceived += (s, e) => Append(e.Data);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            const string listening = "RisServer listening on ";
            // If the server exits or Patience runs out before printing this prefix, the process is
            // killed and the error carries everything it printed.
            if (!WaitFor(listening))
            {
                Dispose();
                throw new InvalidOperationException("RisServer did not start:\n" + Output);
            }
            // The first output line with the prefix holds the URL after it; trimming drops the
            // trailing carriage return or spaces.
            url = new Uri(Output.Split('\n').First(l => l.StartsWith(listening)).Substring(listening.Length).Trim());
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>Waits (bounded) until the server has printed the text.</summary>
        public bool WaitFor(string text)
        {
            var clock = Stopwatch.StartNew();
            while (!Output.Contains(text))
            {
                // A final check lets text printed just before exit or timeout still count.
                if (clock.Elapsed > Patience || process.HasExited)
                    return Output.Contains(text);
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Awaits the send, at most as long as the server is waited for.</summary>
        public static async Task Within(Task send)
        {
            // WhenAny returns whichever task finished first. If the delay wins, Assert.Same fails
            // instead of the test hanging.
            Assert.Same(send, await Task.WhenAny(send, Task.Delay(Patience)));
            // Awaiting the finished send rethrows its exception, which is what ThrowsAsync
            // observes in the credential test.
            await send;
        }

        void Append(string line)
        {
            // A null line marks the end of a stream and is not recorded.
            if (line != null)
                lock (output) output.AppendLine(line);
        }

        /// <summary>
        /// The client closes its kept-alive connections first and the server is given a moment to
        /// close its ends: a killed server's open connections would linger on the port and the next
        /// server could not listen there for a minute.
        /// </summary>
        public void Dispose()
        {
            // Both the failed-start path and a using block may call Dispose, and the second call
            // does nothing.
            if (disposed)
                return;
            disposed = true;
            if (!process.HasExited)
            {
                if (url != null)
                {
                    // The empty name is the default connection group of the service point for the
                    // server's URL.
                    ServicePointManager.FindServicePoint(url).CloseConnectionGroup("");
                    Thread.Sleep(200);
                }
                process.Kill();
                process.WaitForExit(5000);
            }
            process.Dispose();
        }
    }

    public class RemoteServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder.
        /// </summary>
        readonly string temp = Path.Combine(Path.GetTempPath(), "ris-tests-" + Guid.NewGuid().ToString("N"));

        static ItemPosition Position(string id, double x, double y, double z, double rz, int level)
        {
            return new ItemPosition(new Guid(id)) { Location = new Vector3(x, y, z), Rotation = new Vector3(0, 0, rz), Level = level };
        }

        /// <summary>
        /// Expected readings: 0.25 m is 250 mm, -0.0125 m is -12.5 mm, PI/2 is 90 degrees and -PI/4
        /// is -45 degrees.
        /// </summary>
        static readonly ItemPosition[] Positions =
        {
            Position("11111111-1111-1111-1111-111111111111", 0.25, -0.0125, 0.1, Math.PI / 2, 0),
            Position("22222222-2222-2222-2222-222222222222", 1, 0.5, 0, -Math.PI / 4, 1),
        };

        static readonly Guid Source = new Guid("33333333-3333-3333-3333-333333333333");

        [Fact]
        public async Task TheServiceStoresAndPrintsTheSceneSentToIt()
        {
            var project = Path.Combine(temp, "project");
            using (var service = new RisService(RisService.BuiltFolder))
            {
                await RisService.Within(PMHelper.SendScene(Positions, Source, project));
                // The server prints after answering, so the output is awaited rather than read at
                // once.
                Assert.True(service.WaitFor("2 positions"), service.Output);

                // The first scene of a project is stored as scene_1.xml inside the project folder.
                Assert.Contains("scene " + Path.Combine(project, "scene_1.xml") + ": 2 positions", service.Output);
                Assert.Contains("item 11111111-1111-1111-1111-111111111111 x 250 y -12.5 z 100 mm, angles 0 0 90, level 0", service.Output);
                Assert.Contains("item 22222222-2222-2222-2222-222222222222 x 1000 y 500 z 0 mm, angles 0 0 -45, level 1", service.Output);
                // The stored bytes read as their declaration says.
                var stored = XDocument.Load(Path.Combine(project, "scene_1.xml"));
                Assert.Equal(project, (string)stored.Root.Element("ProjectPath"));

                // The next scene goes to the next file.
                await RisService.Within(PMHelper.SendScene(Positions.Take(1).ToArray(), Source, project));
                Assert.True(service.WaitFor("scene_2.xml: 1 positions"), service.Output);
            }
        }

        [Fact]
        public async Task WithWrongCredentialsNothingIsStoredAndTheErrorBodyIsLogged()
        {
            var project = Path.Combine(temp, "project");
            // Only the server's copy has the changed password, so the client's credentials no
            // longer match.
            var server = RisService.CopyWithPassword(Path.Combine(temp, "server"), "another-password");
            var was = Console.Out;
            var log = new StringWriter();
            // The client's log lines go to Console; they are captured here and the original writer
            // is restored in finally.
            Console.SetOut(log);
            try
            {
                using (var service = new RisService(server))
                {
                    await Assert.ThrowsAsync<WebException>(() => RisService.Within(PMHelper.SendScene(Positions, Source, project)));
                    // The server reports the refused PUT, and no scene line appears.
                    Assert.Contains("refused PUT", service.Output);
                    Assert.DoesNotContain("scene ", service.Output);
                }

                // With no service listening the send fails too, and the log says why.
                await Assert.ThrowsAsync<WebException>(() => RisService.Within(PMHelper.SendScene(Positions, Source, project)));
            }
            finally
            {
                Console.SetOut(was);
            }

            Assert.Contains("Error [PickMaster] Unauthorized: wrong or missing credentials.", log.ToString());
            // Exactly one error line per failed send: one from the refusal and one from the
            // missing server.
            Assert.Equal(2, log.ToString().Split('\n').Count(l => l.StartsWith("Error [PickMaster]")));
            // Neither failed send creates the project folder.
            Assert.False(Directory.Exists(project));
        }

        [Fact]
        public void SceneXmlHoldsProjectSourceAndOnePositionPerItemInInvariantNumbers()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes -12.5 as -12,5, so any culture-dependent formatting in the body would
            // show up in the asserts.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string body;
            try
            {
                // CreateXMLBody is non-public and reached by reflection; if it is renamed, create
                // is null and Invoke throws.
                var create = typeof(Scene).GetMethod("CreateXMLBody", BindingFlags.Instance | BindingFlags.NonPublic);
                body = (string)create.Invoke(new Scene("/tmp/p 1", Positions, Source), null);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var root = XDocument.Parse(body).Root;
            Assert.Equal("Project", root.Name.LocalName);
            Assert.Equal("/tmp/p 1", (string)root.Element("ProjectPath"));
            Assert.Equal(Source.ToString(), (string)root.Element("PositionSource"));
            var positions = root.Element("Scene").Elements("Position").ToArray();
            Assert.Equal(2, positions.Length);
            // Each position has fourteen children in this order, and Tag and Val1 to Val5 are
            // written as 0.
            Assert.Equal(
                new[] { "11111111-1111-1111-1111-111111111111", "250", "-12.5", "100", "0", "0", "90", "0", "0", "0", "0", "0", "0", "0" },
                positions[0].Elements().Select(e => e.Value));
            Assert.Equal(
                new[] { "Item", "XPos", "YPos", "ZPos", "XAngle", "YAngle", "ZAngle", "Tag", "Level", "Val1", "Val2", "Val3", "Val4", "Val5" },
                positions[1].Elements().Select(e => e.Name.LocalName));
            Assert.Equal("-45", positions[1].Element("ZAngle").Value);
            Assert.Equal("1", positions[1].Element("Level").Value);
        }

        public void Dispose()
        {
            if (Directory.Exists(temp))
                Directory.Delete(temp, true);
        }
    }
}
