using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace GameServer
{
    // HTTP on loopback: the files the client downloads (configuration, asset bundles, images) from a content folder,
    // and POST /store/paid/<transaction id>, by which a test marks a purchase paid.
    public class FileServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;
        private readonly ServerState state;

        public FileServer(int port, string root, ServerState state)
        {
            this.root = Path.GetFullPath(root);
            this.state = state;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    try
                    {
                        Serve(context);
                    }
                    catch (Exception e) when (e is IOException || e is HttpListenerException)
                    {
                    }
                    context.Response.Close();
                }
            });
        }

        private void Serve(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            Console.WriteLine("http " + context.Request.HttpMethod + " " + path);
            if (context.Request.HttpMethod == "POST" && path.StartsWith("/store/paid/"))
            {
                if (ulong.TryParse(path.Substring("/store/paid/".Length), out ulong transactionId))
                    state.MarkPaid(transactionId);
                else
                    context.Response.StatusCode = 400;
                return;
            }
            string file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
            if (context.Request.HttpMethod != "GET" || !file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
