/*
 * Builds one game for the whole test class. It finds the solution folder, starts the server and
 * client builds as dotnet child processes, and copies each process's stdout and stderr into its
 * own StringBuilder, which the tests search with Count. The constructor blocks in stages through
 * WaitUntil, which polls a condition and returns silently at its deadline, so a stage that stalls
 * shows up only as failed assertions later. Both Clients and m_processes keep start order, and the
 * indices used here and in GameTests depend on it. Dispose stops every process that is still
 * running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;

namespace RobotsInSpace.Tests
{
    /// <summary>
    /// One short game: the stand-in server and two teams of real client processes, each team started as
    /// stubs/play.sh starts it (leader, then Guard1, then Guard2); TEST_A's leader draws its
    /// window (draw "on"), the others have draw mode off. TEST_A starts before the server, which starts
    /// once each of TEST_A's clients has said it is retrying; TEST_B starts once the server has TEST_A's three joins.
    /// It waits until every client has read the scoreboard, stops TEST_B's Guard1, then the rest.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public const int RoundSeconds = 20;
        /// <summary>
        /// The server listens here, and every client is given "localhost:1399" as its server
        /// address.
        /// </summary>
        private const int ServerPort = 1399;

        public readonly string Root;
        public readonly StringBuilder Server = new StringBuilder();
        /// <summary>
        /// The order is TEST_A leader, Guard1, Guard2, then TEST_B leader, Guard1, Guard2, so
        /// indices 3 and 5 are TEST_B's leader and Guard2.
        /// </summary>
        public readonly List<StringBuilder> Clients = new List<StringBuilder>();
        public Process DrawClient;
        private readonly List<Process> m_processes = new List<Process>();

        public GameFixture()
        {
            string output = AppContext.BaseDirectory;
            Root = output;
            // Walks up parent folders from the test output until the folder holding
            // RobotsInSpace.slnx is found.
            while (!File.Exists(Path.Combine(Root, "RobotsInSpace.slnx")))
                Root = Path.GetDirectoryName(Root);
            // The configuration folder is taken from the test's own output path, so a test output
            // in bin/Release/net10.0 starts the client and server from bin/Release/net10.0 of
            // their projects.
            string build = Path.Combine("bin", new DirectoryInfo(output).Parent.Name, "net10.0");

            string client = Path.Combine(Root, "src", "RobotsInSpace", build, "RobotsInSpace.dll");
            foreach (var team in new[] { Tuple.Create(1300, "TEST_A"), Tuple.Create(1400, "TEST_B") })
            {
                if (team.Item2 == "TEST_B")
                {
                    // At this point Clients holds only TEST_A's three buffers, so the server
                    // starts only after all of them have failed to connect at least once.
                    WaitUntil(() => Clients.All(c => Count(c, "Server not found. Retrying...") > 0), 30);
                    // Arguments after the port: 2 teams, RoundSeconds per round and 100 ms turns.
                    Start(Path.Combine(Root, "stubs", "RidRServer", build, "RidRServer.dll"), Server, ServerPort, 2, RoundSeconds, 100);
                    WaitUntil(() => Count(Server, "Join:") >= 3, 60);
                }
                // TEST_A uses ports 1300 to 1302 and TEST_B uses 1400 to 1402. Each client is
                // passed its own port, then two teammate ports, the server address, the draw mode,
                // the team name and 0.
                int leader = team.Item1, guard1 = leader + 1, guard2 = leader + 2;
                StartClient(client, leader, guard2, guard1, team.Item2, leader == 1300 ? "on" : "off");
                // Only the first client started, TEST_A's leader, is kept, because later passes
                // find DrawClient already set.
                DrawClient = DrawClient ?? m_processes.Last();
                // The next teammate starts only once this client's port is listening. The check
                // scans every active TCP listener on the machine.
                WaitForListener(leader);
                StartClient(client, guard1, leader, guard2, team.Item2, "off");
                WaitForListener(guard1);
                StartClient(client, guard2, leader, guard1, team.Item2, "off");
            }

            // The scoreboard has one "Hits:" line per team, so two such lines mean a client has
            // read the whole scoreboard. The wait is capped at 80 seconds.
            WaitUntil(() => Clients.All(c => Count(c, "Received from server: Hits:") == 2), RoundSeconds + 60);

            // TEST_B's Guard1, the last client but one, leaves; its leader and Guard2 are left.
            m_processes[m_processes.Count - 2].Kill();
            WaitUntil(() => new[] { Clients[3], Clients[5] }.All(c => Count(c, "Bodyguard1 is lost") + Count(c, "Exception") > 0), 10);
        }

        public static int Count(StringBuilder output, string text)
        {
            // The lock matches the one in the output handlers, which append from other threads.
            lock (output)
            {
                string all = output.ToString();
                int count = 0;
                // Each new search starts one character after the last match, so overlapping
                // matches count; for example, "aa" is found twice in "aaa".
                for (int i = all.IndexOf(text); i >= 0; i = all.IndexOf(text, i + 1))
                    count++;
                return count;
            }
        }

        private void StartClient(string dll, int myPort, int buddy1, int buddy2, string team, string draw)
        {
            var output = new StringBuilder();
            Clients.Add(output);
            Start(dll, output, myPort, buddy1, buddy2, "localhost:" + ServerPort, draw, team, 0);
        }

        private void Start(string dll, StringBuilder output, params object[] args)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add(dll);
            foreach (var arg in args)
                info.ArgumentList.Add(arg.ToString());
            var process = new Process { StartInfo = info };
            // A null Data marks the end of that stream. stdout and stderr go into the same buffer.
            DataReceivedEventHandler append = (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            m_processes.Add(process);
        }

        private static void WaitForListener(int port)
        {
            WaitUntil(() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port), 30);
        }

        private static void WaitUntil(Func<bool> done, int seconds)
        {
            // Polls every 100 ms. When the deadline passes, it returns without signalling whether
            // the condition was met.
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < deadline && !done())
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            foreach (var process in m_processes)
            {
                // Kill(true) also ends the process's child processes. WaitForExit runs for every
                // process, including those that have already exited, such as TEST_B's Guard1.
                if (!process.HasExited)
                    process.Kill(true);
                process.WaitForExit();
            }
        }
    }
}
