// The server stand-in (stubs/GameServer) as a child process on free loopback ports, stopped with SIGTERM so it removes its certificate.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Host
{
    public sealed class GameServerProcess : IDisposable
    {
        const int SIGTERM = 15;

        [DllImport("libc", SetLastError = true)]
        static extern int kill(int pid, int sig);

        readonly ProcessStartInfo start;
        Process process;

        public int Port { get; }
        public int HttpPort { get; }

        // The server stand-in already running on 127.0.0.1:port (HTTP on port + 1), left running at the end.
        public GameServerProcess(int port)
        {
            Port = port;
            HttpPort = port + 1;
        }

        public GameServerProcess(string repoRoot, bool tutorial = false, bool competition = false, int eventLength = 0)
        {
            Port = FreePort();
            HttpPort = FreePort();
            string dll = Path.Combine(repoRoot, "stubs", "GameServer", "bin", Configuration, "net10.0", "GameServer.dll");
            if (!File.Exists(dll))
                throw new FileNotFoundException("server stand-in not built", dll);
            start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (string arg in new[] { dll, Port.ToString(), HttpPort.ToString(), Path.Combine(repoRoot, "stubs", "GameServer", "content") })
                start.ArgumentList.Add(arg);
            if (tutorial) start.ArgumentList.Add("--tutorial");
            if (competition) start.ArgumentList.Add("--competition");
            if (eventLength > 0) foreach (string arg in new[] { "--event-length", eventLength.ToString() }) start.ArgumentList.Add(arg);
            Start();
        }

        // Whether this host started the stand-in (and so can stop and restart it).
        public bool Started => start != null;

        // Starts the stand-in, again on the same ports after Stop (its state new, a new certificate), and waits until it is trusted.
        public void Start()
        {
            process = Process.Start(start);
            string thumbprint = null;
            using (var ready = new ManualResetEventSlim())
            {
                process.OutputDataReceived += (s, e) =>
                {
                    if (e.Data == null) return;
                    Console.WriteLine("[server] " + e.Data);
                    if (!e.Data.StartsWith("GameServer stand-in:")) return;
                    int at = e.Data.IndexOf("certificate ") + "certificate ".Length;
                    thumbprint = e.Data.Substring(at, e.Data.IndexOf(' ', at) - at);
                    ready.Set();
                };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine("[server] " + e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (!ready.Wait(TimeSpan.FromSeconds(30)) || process.HasExited || !Trusted(thumbprint))
                {
                    Stop();
                    throw new InvalidOperationException("server stand-in did not start");
                }
            }
        }

#if DEBUG
        const string Configuration = "Debug";
#else
        const string Configuration = "Release";
#endif

        // This process's chain builder rereads the CurrentUser Root store at most every 5 seconds: wait until it trusts the server's new certificate.
        static bool Trusted(string thumbprint)
        {
            X509Certificate2Collection found;
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            }
            for (int attempt = 0; found.Count == 1 && attempt < 300; attempt++) // 30 s at most on a loaded machine
            {
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    if (chain.Build(found[0])) return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => Stop();

        public void Stop()
        {
            if (process == null || process.HasExited) return;
            kill(process.Id, SIGTERM);
            if (!process.WaitForExit(10000)) process.Kill();
            process.WaitForExit();
        }
    }
}
