// Stand-in for Unity's WWW and WWWForm (no Unity code; written from the game's calls).
// Real HTTP GET/POST through HttpClient and file:// reads; a coroutine waiting on it resumes once the reply is in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, byte[] value, string fileName, string mimeType)> fields = new List<(string, byte[], string, string)>();
        private readonly string boundary = "stand-in-" + Guid.NewGuid().ToString("N");
        private bool multipart;

        public void AddField(string fieldName, string value)
        {
            fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                string type = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded";
                return new Dictionary<string, string> { { "Content-Type", type } };
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream stream = new MemoryStream();
                if (!multipart)
                {
                    for (int i = 0; i < fields.Count; i++)
                    {
                        string pair = (i > 0 ? "&" : "") + Uri.EscapeDataString(fields[i].name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(fields[i].value));
                        write(stream, pair);
                    }
                    return stream.ToArray();
                }
                foreach (var entry in fields)
                {
                    write(stream, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + entry.name + "\"");
                    if (entry.fileName != null)
                    {
                        write(stream, "; filename=\"" + entry.fileName + "\"\r\nContent-Type: " + entry.mimeType + "\r\n\r\n");
                    }
                    else
                    {
                        write(stream, "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    }
                    stream.Write(entry.value, 0, entry.value.Length);
                    write(stream, "\r\n");
                }
                write(stream, "--" + boundary + "--\r\n");
                return stream.ToArray();
            }
        }

        private static void write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        private static int pending;

        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private volatile bool done;
        private byte[] body = new byte[0];
        private string errorText;

        public WWW(string url)
        {
            this.url = url;
            start(null, null);
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            start(form.data, form.headers["Content-Type"]);
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        /// <summary>
        /// This stub only ever reports 0 before the reply is in and 1 after it, whereas Unity's WWW
        /// reports fractional download progress in between.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public override bool keepWaiting { get { return !done; } }
        public string error { get { return done ? errorText : null; } }
        public byte[] bytes { get { return done ? body : new byte[0]; } }

        public string text { get { return done ? TextAsset.decodeText(body) : ""; } }

        public Texture2D texture
        {
            get
            {
                Texture2D result = new Texture2D(2, 2);
                if (done)
                {
                    result.LoadImage(body);
                }
                return result;
            }
        }

        public void Dispose()
        {
            cancellation.Cancel();
        }

        // Stand-in only, for hosts that run frames faster than real time: blocks until every request in flight has its reply.
        public static void WaitForPending(TimeSpan timeout)
        {
            SpinWait.SpinUntil(() => Volatile.Read(ref pending) == 0, timeout);
        }

        private void start(byte[] postData, string contentType)
        {
            Interlocked.Increment(ref pending);
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                Task.Run(() => readFile());
                return;
            }
            Task.Run(() => request(postData, contentType));
        }

        private void readFile()
        {
            try
            {
                body = File.ReadAllBytes(new Uri(url).LocalPath);
            }
            catch (Exception exception)
            {
                errorText = "Cannot read file: " + exception.Message;
            }
            done = true;
            Interlocked.Decrement(ref pending);
        }

        private async Task request(byte[] postData, string contentType)
        {
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url))
                {
                    if (postData != null)
                    {
                        message.Content = new ByteArrayContent(postData);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message, cancellation.Token))
                    {
                        body = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorText = exception is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
            done = true;
            Interlocked.Decrement(ref pending);
        }
    }
}
