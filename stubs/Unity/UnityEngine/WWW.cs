// Stand-in for Unity's WWW and WWWForm (UnityEngine): a real HTTP request (System.Net.Http) run in the
// background: GET, or a POST of the form as application/x-www-form-urlencoded. A coroutine that yields
// it resumes once it is done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        private volatile bool _isDone;
        private byte[] _bytes = new byte[0];
        private string _error;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Task.Run(() => Fetch(form));
        }

        private async Task Fetch(WWWForm form)
        {
            try
            {
                HttpResponseMessage response = form == null
                    ? await client.GetAsync(url)
                    : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                _bytes = body;
                if (!response.IsSuccessStatusCode)
                    _error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                _error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            _isDone = true;
        }

        public string url { get; private set; }
        public bool isDone { get { return _isDone; } }
        public override bool keepWaiting { get { return !_isDone; } }
        public string error { get { return _isDone ? _error : null; } }
        public byte[] bytes { get { return _isDone ? _bytes : new byte[0]; } }
        public string text { get { return _isDone ? Encoding.UTF8.GetString(_bytes) : ""; } }
        public int bytesDownloaded { get { return bytes.Length; } }

        /// <summary>
        /// Does nothing here and leaves the texture unchanged; Unity fills the texture from the
        /// downloaded image.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D tex) { }
        /// <summary>
        /// Does nothing here, and the background request keeps running; Unity's Dispose aborts the
        /// request and frees it.
        /// </summary>
        public void Dispose() { }
    }
}
