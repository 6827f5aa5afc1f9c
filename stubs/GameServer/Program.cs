// Stand-in for the game server (not the real one): TLS over TCP on 127.0.0.1 with the game's envelope protocol, and HTTP file serving on loopback.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public static class Program
    {
        // Each stand-in's certificate has a name of its own (its port): the chain builder finds a root by its name, so two running
        // stand-ins under one name would each fail the other's certificate.
        private const string Subject = "CN=127.0.0.1, O=GameServer stand-in";

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: GameServer <port> [http-port] [content-dir] [config-version] [--tutorial] [--competition] [--event-length SECONDS]");
                return 2;
            }
            int httpPort = args.Length > 1 ? int.Parse(args[1]) : port + 1;
            string contentDir = args.Length > 2 ? args[2] : Path.Combine(Directory.GetCurrentDirectory(), "content");
            int configVersion = args.Length > 3 && !args[3].StartsWith("--") ? int.Parse(args[3]) : 1;

            X509Certificate2 certificate = MakeCertificate(Subject + ", OU=" + port);
            X509Certificate2 publicPart = X509CertificateLoader.LoadCertificate(certificate.Export(X509ContentType.Cert));
            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // Leftovers of a stand-in that did not stop cleanly (made over an hour ago: each is valid from a day before it was made);
                // a running stand-in's certificate stays.
                foreach (X509Certificate2 old in store.Certificates)
                    if (old.Subject.Contains("O=GameServer stand-in") && old.NotBefore.ToUniversalTime() < DateTime.UtcNow.AddDays(-1).AddHours(-1))
                        store.Remove(old);
                store.Add(publicPart);
            }
            using PosixSignalRegistration onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => Untrust(publicPart));
            using PosixSignalRegistration onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => Untrust(publicPart));

            ServerState state = new ServerState(configVersion, Catalog.Load(contentDir));
            if (Array.IndexOf(args, "--tutorial") > 0)
                state.NewGuestTutorialState = 5; // new guests start the tutorial at its first state (the shooting race tutorial)
            if (Array.IndexOf(args, "--competition") > 0)
                state.EventId = 2; // the weekly competition is the special event on, in place of the cup
            int lengthAt = Array.IndexOf(args, "--event-length");
            if (lengthAt > 0 && lengthAt + 1 < args.Length)
                state.EventLength = int.Parse(args[lengthAt + 1]); // the special event's play ends this many seconds after a guest's first login, its session a little later

            FileServer files = new FileServer(httpPort, contentDir, state);
            files.Start();

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("GameServer stand-in: TLS on 127.0.0.1:" + port + ", HTTP on 127.0.0.1:" + httpPort + " serving " + contentDir
                + ", certificate " + publicPart.Thumbprint + " added to the CurrentUser Root store");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => new ClientSession(state, client, certificate).Run());
            }
        }

        private static X509Certificate2 MakeCertificate(string subject)
        {
            using (RSA rsa = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30)))
                {
                    return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
                }
            }
        }

        private static void Untrust(X509Certificate2 certificate)
        {
            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
            }
        }
    }
}
