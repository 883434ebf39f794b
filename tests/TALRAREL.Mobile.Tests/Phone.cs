// Test helper: starts stubs/Server on a free loopback port and stubs/Device (the phone running the app) on its own
// app-data folder, as the README says, and drives the phone through its commands, reading back the screen text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace TALRAREL.Mobile.Tests
{
    /// <summary>The stand-in server, one per test class (xunit class fixture).</summary>
    public sealed class Server : IDisposable
    {
        readonly Process process;
        public int Port { get; }
        public string CaFile { get; }
        public string Url => "http://127.0.0.1:" + Port;

        public Server()
        {
            // Port 0 makes the OS choose a free loopback port, released at once so the server can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Named by port, so servers of parallel test classes keep separate CA files.
            CaFile = Path.Combine(Path.GetTempPath(), $"talrarel-ca-{Port}.pem");
            process = Phone.Start(Phone.Built("Server", "TALRAREL.StubServer"), $"--port {Port} --ca {CaFile}", null);
            string line;
            // Tests start only after the server prints "listening on"; a null line means it exited
            // first.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("listening on"))
            {
            }
            Assert.NotNull(line);
            // The rest of the output is drained so the server never blocks on a full pipe.
            process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        public void Dispose()
        {
            // Kills the whole process tree; throws InvalidOperationException when it has already
            // exited.
            try { process.Kill(true); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>The phone: one app process on its own data folder.</summary>
    public sealed class Phone : IDisposable
    {
        readonly Process process;
        readonly StringBuilder errors = new StringBuilder();
        public string DataFolder { get; }
        /// <summary>The last screen the phone printed.</summary>
        public string Screen { get; private set; }

        public Phone(Server server, string login = null, string dataFolder = null)
        {
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "talrarel-phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            var env = new Dictionary<string, string>();
            if (server != null)
            {
                // All of the app's HTTP and HTTPS goes to the server, whatever host it names.
                env["HTTP_PROXY"] = env["HTTPS_PROXY"] = server.Url;
                // Calls to loopback skip the proxy and go to the server directly.
                env["NO_PROXY"] = "127.0.0.1,localhost";
                // The app trusts the server's own CA, so HTTPS through it is accepted.
                env["SSL_CERT_FILE"] = server.CaFile;
            }
            process = Start(Built("Device", "TALRAREL.Device"), $"--data \"{DataFolder}\"" + (login == null ? "" : " --login " + login), env);
            // Error output is kept for the failure message and read as it comes, so that pipe
            // never fills.
            process.ErrorDataReceived += (s, e) => { lock (errors) errors.AppendLine(e.Data); };
            process.BeginErrorReadLine();
            // The phone prints its first screen on start; reading it here keeps each Do paired
            // with the screen after its command.
            Screen = ReadScreen();
        }

        /// <summary>A phone whose one profile, added by hand, points at the server's Voyager web share; on Login.</summary>
        public static Phone WithProfile(Server server)
        {
            var phone = new Phone(server);
            phone.Do("tap Manual Setup");
            phone.Do("type Profile = Main office");
            phone.Do($"type URL = {server.Url}/voyager");
            phone.Do("type Database = voyprod");
            phone.Do("type Server = db1");
            Assert.Contains("page: Login", phone.Do("tap Save & Login"));
            return phone;
        }

        /// <summary>A phone with that profile, logged in as jsmith (no fingerprint setup), on Home.</summary>
        public static Phone OnHome(Server server)
        {
            var phone = WithProfile(server);
            phone.Do("type Username = jsmith");
            phone.Do("type Password = Secret#1");
            phone.Do("tap Login");
            // "No" declines fingerprint setup.
            Assert.Contains("switch: off", phone.Do("tap No"));
            return phone;
        }

        /// <summary>Runs one device command and returns the screen after it.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            return Screen = ReadScreen();
        }

        /// <summary>The screen the phone prints after a command; a phone that prints none within a minute has hung.</summary>
        string ReadScreen()
        {
            var text = new StringBuilder();
            var read = System.Threading.Tasks.Task.Run(() =>
            {
                string line;
                // A screen ends at a "----" line; end of output means the phone exited.
                while ((line = process.StandardOutput.ReadLine()) != null && line != "----")
                    text.AppendLine(line);
                return line != null;
            });
            // Fails after 60 seconds or on exit, showing the partial screen and the error output.
            Assert.True(read.Wait(TimeSpan.FromSeconds(60)) && read.Result, "the phone stopped or hung: " + text + errors);
            return text.ToString();
        }

        public void Dispose()
        {
            try
            {
                // Asked to quit first, and killed only if still running after 5 seconds.
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(5000))
                    process.Kill(true);
            }
            catch (Exception) { }
        }

        internal static Process Start(string dll, string arguments, IDictionary<string, string> env)
        {
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // A null env adds no variables.
            foreach (var pair in env ?? new Dictionary<string, string>())
                info.Environment[pair.Key] = pair.Value;
            return Process.Start(info);
        }

        /// <summary>The built program of a project of stubs/, beside this test build (plain or artifacts layout).</summary>
        internal static string Built(string project, string assembly)
        {
            string here = AppContext.BaseDirectory.TrimEnd('/');
            // Any "/Release" or "/release" in the test build path picks Release; otherwise Debug.
            string configuration = here.Contains("/Release") || here.Contains("/release") ? "Release" : "Debug";
            string root = here;
            // Walks up to the solution folder or one holding bin/<project>; null when neither is
            // found.
            while (root != null && !File.Exists(Path.Combine(root, "TALRAREL.Mobile.slnx")) && !Directory.Exists(Path.Combine(root, "bin", project)))
                root = Path.GetDirectoryName(root);
            var candidates = new[]
            {
                Path.Combine(root ?? "", "stubs", project, "bin", configuration, "net10.0", assembly + ".dll"),
                Path.Combine(root ?? "", "bin", project, configuration.ToLowerInvariant(), assembly + ".dll"),
            };
            // The first built file that exists wins; with none the message names the usual build
            // path.
            return candidates.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("build the solution first: " + candidates[0]);
        }
    }
}
