using ProtoBuf;
using soccer;
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace GameServer
{
    // One connected client: reads envelopes, hands each request to the state, writes the answers.
    public class ClientSession
    {
        private const int kPacketCompressTreshold = 80;

        private readonly ServerState state;
        private readonly TcpClient client;
        private readonly X509Certificate2 certificate;
        private readonly object writeLock = new object();
        private SslStream stream;

        public User User;

        public int ClientVersion;

        public Match Match;

        // The match played last, kept after its end: the players chat on the result page.
        public Match LastMatch;

        public ClientSession(ServerState state, TcpClient client, X509Certificate2 certificate)
        {
            this.state = state;
            this.client = client;
            this.certificate = certificate;
        }

        public void Run()
        {
            try
            {
                stream = new SslStream(client.GetStream(), false);
                stream.AuthenticateAsServer(certificate, false, false);
                while (true)
                {
                    envelope env = (envelope)basketballDTO.DeserializeWithLengthPrefix(stream, null, typeof(envelope), PrefixStyle.Fixed32BigEndian, 0);
                    if (env == null)
                        break;
                    req request = RemoveEnvelope(env);
                    if (request != null)
                        state.Handle(this, request);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is System.Security.Authentication.AuthenticationException)
            {
                Console.WriteLine("connection ended: " + e.Message);
            }
            finally
            {
                state.Disconnected(this);
                client.Close();
            }
        }

        public void Send(req response)
        {
            if (response.stat_data == null)
                response.stat_data = "none";
            envelope env = AddEnvelope(response);
            lock (writeLock)
            {
                try
                {
                    basketballDTO.SerializeWithLengthPrefix(stream, env, typeof(envelope), PrefixStyle.Fixed32BigEndian, 0);
                    stream.Flush();
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }
        }

        private static envelope AddEnvelope(req request)
        {
            MemoryStream buffer = new MemoryStream();
            basketballDTO.Serialize(buffer, request);
            byte[] bytes = buffer.ToArray();
            if (bytes.Length > kPacketCompressTreshold)
                return new envelope { compression_type = envelope.compression_type_enum.ZLIB, compressed_data = Ionic.Zlib.ZlibStream.CompressBuffer(bytes), uncompressed_size = bytes.Length };
            return new envelope { compression_type = envelope.compression_type_enum.NONE, uncompressed_data = request };
        }

        private static req RemoveEnvelope(envelope env)
        {
            if (env.compression_type == envelope.compression_type_enum.NONE)
                return env.uncompressed_data;
            byte[] bytes = Ionic.Zlib.ZlibStream.UncompressBuffer(env.compressed_data);
            return (req)basketballDTO.Deserialize(new MemoryStream(bytes), null, typeof(req));
        }
    }
}
