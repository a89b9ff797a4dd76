// Stand-in for the game's server: serves the catalogue, models, icons and house ads from its Data folder
// under /VoxelBlast, and takes fb_posts/upload.php (multipart "file" and "uid") for 3D shares.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class Server : IDisposable
    {
        public const string Root = "/VoxelBlast";

        private readonly HttpListener listener = new HttpListener();
        private readonly string dataDir;
        private readonly string uploadDir;
        private int uploadCount;

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + Root;
        public string UploadDir => uploadDir;

        private Server(int port, string dataDir, string uploadDir)
        {
            Port = port;
            this.dataDir = Path.GetFullPath(dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data"));
            this.uploadDir = Path.GetFullPath(uploadDir ?? Path.Combine(Path.GetTempPath(), "GameServerUploads-" + port));
            Directory.CreateDirectory(this.uploadDir);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static Server Start(int port = 7789, string dataDir = null, string uploadDir = null)
        {
            Server server = new Server(port, dataDir, uploadDir);
            server.listener.Start();
            new Thread(server.run) { IsBackground = true, Name = "GameServer" }.Start();
            return server;
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void run()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => handle(context));
            }
        }

        private void handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            try
            {
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                if (!path.StartsWith(Root + "/", StringComparison.Ordinal))
                {
                    status = replyText(context, 404, "Not found");
                }
                else
                {
                    string relative = path.Substring(Root.Length + 1);
                    if (relative == "fb_posts/upload.php")
                    {
                        status = upload(context);
                    }
                    else if (request.HttpMethod != "GET" && request.HttpMethod != "HEAD")
                    {
                        status = replyText(context, 405, "Method not allowed");
                    }
                    else
                    {
                        string file = relative.StartsWith("fb_posts/", StringComparison.Ordinal)
                            ? resolve(uploadDir, relative.Substring("fb_posts/".Length))
                            : resolve(dataDir, relative);
                        if (file == null || !File.Exists(file))
                        {
                            status = replyText(context, 404, "Not found");
                        }
                        else
                        {
                            byte[] bytes = File.ReadAllBytes(file);
                            if (file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                            {
                                string baseUrl = "http://" + (request.UserHostName ?? ("127.0.0.1:" + Port)) + Root;
                                bytes = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes).Replace("{base}", baseUrl));
                            }
                            status = reply(context, 200, contentType(file), bytes);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                status = 500;
                try
                {
                    replyText(context, 500, e.Message);
                }
                catch (Exception)
                {
                }
            }
            Console.WriteLine("GameServer: " + request.HttpMethod + " " + request.Url.AbsolutePath + " -> " + status);
        }

        private int upload(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            Dictionary<string, (string fileName, byte[] data)> parts = new Dictionary<string, (string, byte[])>();
            if (request.HttpMethod == "POST" && request.HasEntityBody)
            {
                MemoryStream body = new MemoryStream();
                request.InputStream.CopyTo(body);
                parts = parseMultipart(request.ContentType, body.ToArray());
            }
            if (!parts.TryGetValue("file", out var file) || file.data.Length == 0)
            {
                return replyJson(context, "{\"success\":0,\"error\":\"No file uploaded\"}");
            }
            string uid = parts.TryGetValue("uid", out var uidPart) ? Encoding.UTF8.GetString(uidPart.data) : string.Empty;
            string extension = Path.GetExtension(file.fileName.Replace('\\', '/').Split('/')[^1]);
            if (string.IsNullOrEmpty(extension) || extension.Length > 8)
            {
                extension = ".bin";
            }
            string name = "post_" + Interlocked.Increment(ref uploadCount) + "_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            File.WriteAllBytes(Path.Combine(uploadDir, name + extension), file.data);
            string page = "<!-- Stand-in for the game server: shared 3D model page. -->\n<html><head><title>My model</title></head><body>\n" +
                "<h1>My model</h1>\n<p>uid: " + WebUtility.HtmlEncode(uid) + "</p>\n<a href=\"" + name + extension + "\">" + name + extension + "</a>\n</body></html>\n";
            File.WriteAllText(Path.Combine(uploadDir, name + ".html"), page);
            return replyJson(context, "{\"success\":1,\"link\":\"" + name + ".html\"}");
        }

        private static Dictionary<string, (string, byte[])> parseMultipart(string contentType, byte[] body)
        {
            Dictionary<string, (string, byte[])> parts = new Dictionary<string, (string, byte[])>();
            int index = contentType == null ? -1 : contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return parts;
            }
            string boundary = contentType.Substring(index + 9).Split(';')[0].Trim().Trim('"');
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int position = indexOf(body, delimiter, 0);
            while (position >= 0)
            {
                int start = position + delimiter.Length;
                if (start + 2 <= body.Length && body[start] == '-' && body[start + 1] == '-')
                {
                    break;
                }
                int headersEnd = indexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int next = indexOf(body, delimiter, start);
                if (headersEnd < 0 || next < 0)
                {
                    break;
                }
                string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
                int dataStart = headersEnd + 4;
                int dataEnd = next - 2;
                if (dataEnd < dataStart)
                {
                    dataEnd = dataStart;
                }
                string name = headerValue(headers, "name");
                if (name != null && !parts.ContainsKey(name))
                {
                    byte[] data = new byte[dataEnd - dataStart];
                    Array.Copy(body, dataStart, data, 0, data.Length);
                    parts[name] = (headerValue(headers, "filename") ?? string.Empty, data);
                }
                position = next;
            }
            return parts;
        }

        private static string headerValue(string headers, string key)
        {
            foreach (string item in headers.Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string trimmed = item.Trim();
                if (trimmed.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return trimmed.Substring(key.Length + 1).Trim('"');
                }
            }
            return null;
        }

        private static int indexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string resolve(string folder, string relative)
        {
            string full = Path.GetFullPath(Path.Combine(folder, relative));
            return full.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
        }

        private static string contentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".xml": return "text/xml; charset=utf-8";
                case ".html": return "text/html; charset=utf-8";
                case ".png": return "image/png";
                case ".mp4": return "video/mp4";
                case ".glb": return "model/gltf-binary";
                default: return "application/octet-stream";
            }
        }

        private static int replyJson(HttpListenerContext context, string json)
        {
            return reply(context, 200, "application/json", Encoding.UTF8.GetBytes(json));
        }

        private static int replyText(HttpListenerContext context, int status, string text)
        {
            return reply(context, status, "text/plain", Encoding.UTF8.GetBytes(text));
        }

        private static int reply(HttpListenerContext context, int status, string type, byte[] bytes)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = bytes.Length;
            if (context.Request.HttpMethod != "HEAD")
            {
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.OutputStream.Close();
            return status;
        }
    }
}
