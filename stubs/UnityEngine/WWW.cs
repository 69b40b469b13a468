// Stand-in for the Unity engine's WWW: a request over System.Net.Http (or a file:// read) that a
// coroutine can yield on until it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        byte[] mBytes;
        AssetBundle mBundle;
        Texture2D mTexture;
        public string url { get; private set; }
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; }

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>();
            task = Task.Run(async () =>
            {
                try
                {
                    if (url.StartsWith("file://")) { mBytes = File.ReadAllBytes(new Uri(url).LocalPath); return; }
                    HttpResponseMessage r = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                    foreach (var h in r.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    foreach (var h in r.Content.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    mBytes = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
                catch (Exception e) { error = e.InnerException != null ? e.InnerException.Message : e.Message; mBytes = new byte[0]; }
            });
        }

        public bool isDone { get { return task.IsCompleted; } }
        public override bool keepWaiting { get { return !task.IsCompleted; } }
        /// <summary>
        /// In this stub progress is only ever 0 until the task completes and then 1, whereas
        /// Unity's WWW reports fractional progress while a download runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public byte[] bytes { get { task.Wait(); return mBytes; } }
        public string text { get { task.Wait(); return mBytes == null ? "" : System.Text.Encoding.UTF8.GetString(mBytes); } }
        public AssetBundle assetBundle { get { task.Wait(); if (mBundle == null && error == null && mBytes != null) mBundle = AssetBundle.Parse(mBytes, Path.GetFileName(url), Application.streamingAssetsPath); return mBundle; } }
        public Texture2D texture { get { task.Wait(); if (mTexture == null) { mTexture = new Texture2D(8, 8); if (mBytes != null) mTexture.LoadImage(mBytes); } return mTexture; } }
        public void Dispose() { }
    }
}
