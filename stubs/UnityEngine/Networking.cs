// Stand-in for Unity's JsonUtility (Newtonsoft.Json under Unity's field rules), WWWForm and
// UnityEngine.Networking's UnityWebRequest (HttpClient, or the disk for file:// and plain paths).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Unity's serializer: fields only (public ones and [SerializeField] private ones; not static,
        // readonly, const or [NonSerialized]) whose type it can store.
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Storable(f.FieldType, false))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.ValueProvider = new EmptyForNull(p.ValueProvider, p.PropertyType);
                return p;
            }

            // Primitives, enums, strings, the engine's structs (Vector3, Color...), [Serializable] classes and
            // structs, and one-dimensional arrays or List<T> of those (not of arrays or lists).
            static bool Storable(Type t, bool element)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (typeof(Object).IsAssignableFrom(t)) return false;
                if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
                    return !element && (!t.IsArray || t.GetArrayRank() == 1) && Storable(t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0], true);
                if (t.Assembly == typeof(Object).Assembly) return t.IsValueType;
                return t.Assembly != typeof(object).Assembly && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false);
            }
        }

        // Unity writes a null string as "" and a null array or list as [].
        sealed class EmptyForNull : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public EmptyForNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            /// <summary>
            /// A null field of a [Serializable] class type still yields null here and is written as
            /// JSON null, while Unity writes such a field as an object holding default values.
            /// </summary>
            public object GetValue(object target) => inner.GetValue(target) ?? (type == typeof(string) ? "" :
                type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) :
                type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(type) : null);
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DateParseHandling = DateParseHandling.None,
            CheckAdditionalContent = true,
        };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (typeof(T).IsAbstract || typeof(Object).IsAssignableFrom(typeof(T)))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            try
            {
                using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
                if (!reader.Read()) throw new ArgumentException("JSON parse error: The document is empty.");
                if (reader.TokenType != JsonToken.StartObject) throw new ArgumentException("JSON must represent an object type.");
                var serializer = JsonSerializer.Create(settings);
                return serializer.Deserialize<T>(reader);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            if (obj is Object && !(obj is MonoBehaviour)) throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
                JsonSerializer.Create(settings).Serialize(writer, obj);
            return text.ToString();
        }
    }

    // Sent as multipart/form-data when it holds binary data, else url-encoded (as Unity does).
    public class WWWForm
    {
        internal readonly List<(string name, string value, byte[] bytes, string fileName, string mimeType)> parts =
            new List<(string, string, byte[], string, string)>();

        public void AddField(string fieldName, string value) => parts.Add((fieldName, value ?? "", null, null, null));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) =>
            parts.Add((fieldName, null, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

        static string Quote(string s) => "\"" + s.Replace("\"", "\\\"") + "\"";

        internal HttpContent ToContent()
        {
            if (parts.All(p => p.bytes == null))
                return new FormUrlEncodedContent(parts.Select(p => new KeyValuePair<string, string>(p.name, p.value)));
            var content = new MultipartFormDataContent();
            foreach (var p in parts)
            {
                var part = p.bytes == null ? new StringContent(p.value, Encoding.UTF8) : (HttpContent)new ByteArrayContent(p.bytes);
                if (p.bytes != null) part.Headers.ContentType = MediaTypeHeaderValue.Parse(p.mimeType);
                // Quoted name and filename, as Unity writes them.
                part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    { Name = Quote(p.name), FileName = p.fileName == null ? null : Quote(p.fileName) };
                content.Add(part);
            }
            return content;
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        CancellationTokenSource abort;
        bool sent, aborted;
        volatile bool done;   // written last by the request's task, so the fields below are complete when it reads true

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            if (form != null)
            {
                var content = form.ToContent();
                request.uploadHandler = new UploadHandlerRaw(content.ReadAsByteArrayAsync().GetAwaiter().GetResult())
                    { contentType = content.Headers.ContentType.ToString() };
            }
            return request;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => done;

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            headers[name] = value ?? "";
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            sent = true;
            abort = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var download = downloadHandler;
            Task.Run(() => Run(download, abort.Token));
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Run(DownloadHandler download, CancellationToken token)
        {
            Result outcome;
            string message = null;
            long code = 0;
            try
            {
                string path = LocalPath(url);
                if (path != null)
                {
                    download?.Receive(await File.ReadAllBytesAsync(path, token));
                    outcome = Result.Success;
                }
                else
                {
                    using var request = BuildMessage();
                    using var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, token);
                    code = (long)response.StatusCode;
                    download?.Receive(await response.Content.ReadAsByteArrayAsync(token));
                    outcome = code >= 400 ? Result.ProtocolError : Result.Success;
                    if (code >= 400) message = $"HTTP/1.1 {code} {response.ReasonPhrase}";
                }
            }
            catch (OperationCanceledException) { outcome = Result.ConnectionError; message = aborted ? "Request aborted" : "Request timeout"; }
            catch (HttpRequestException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound)
            { outcome = Result.ConnectionError; message = "Cannot resolve destination host"; }
            catch (HttpRequestException) { outcome = Result.ConnectionError; message = "Cannot connect to destination host"; }
            catch (IOException) { outcome = Result.ConnectionError; message = "Cannot connect to destination host"; }
            catch (UnauthorizedAccessException) { outcome = Result.ConnectionError; message = "Cannot connect to destination host"; }
            catch (Exception e)
            {
                outcome = Result.ConnectionError;
                message = e is UriFormatException || e is InvalidOperationException || e is ArgumentException || e is NotSupportedException ? "Malformed URL" : "Unknown Error";
            }
            responseCode = code;
            error = message;
            result = outcome;
            done = true;
        }

        // file:// URIs and rooted paths are read from disk; null for anything else.
        static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string p = url.Substring("file://".Length);
                return File.Exists(p) ? p : Uri.UnescapeDataString(p);
            }
            return !url.Contains("://") && Path.IsPathRooted(url) ? url : null;
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method), url);
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (uploadHandler.contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var h in headers)
            {
                bool contentHeader = h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase);
                if (contentHeader && message.Content != null)
                {
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else if (!contentHeader) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return message;
        }

        public void Dispose()
        {
            if (sent && !done) { aborted = true; abort.Cancel(); }
            else abort?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
    }

    public class UploadHandler
    {
        internal byte[] bytes;
        internal string contentType;
        internal UploadHandler() { }
        public byte[] data => bytes;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { bytes = data; }
    }

    public class DownloadHandler
    {
        byte[] received = new byte[0];
        internal DownloadHandler() { }
        // Called on the request's task before the request reports done.
        internal void Receive(byte[] body) => received = body ?? new byte[0];
        public byte[] data => received;
        /// <summary>
        /// Always decoded as UTF-8 here, ignoring any charset in the response's Content-Type, which
        /// Unity uses when it names one.
        /// </summary>
        public string text => received.Length == 0 ? "" : Encoding.UTF8.GetString(received);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string url;
        AudioClip clip;
        bool decoded;

        // Any audioType: the stand-in decodes WAV files only.
        public DownloadHandlerAudioClip(string url, AudioType audioType) { this.url = url; }

        // Decoded on first use (on the main thread); null when the download is not a WAV file.
        public AudioClip audioClip
        {
            get
            {
                if (decoded) return clip;
                decoded = true;
                string name = url == null ? "" : Path.GetFileNameWithoutExtension(url.Split('?')[0]);
                return clip = AudioClip.FromWav(data, name);
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (www == null) throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.result == UnityWebRequest.Result.ProtocolError) throw new InvalidOperationException(www.error);
            if (!(www.downloadHandler is DownloadHandlerAudioClip handler))
                throw new InvalidOperationException("Cannot get content: the UnityWebRequest's download handler is not a DownloadHandlerAudioClip");
            return handler.audioClip;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }
}
