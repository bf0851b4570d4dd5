// Stand-in for Unity's WWW and WWWForm: a form POST over HttpClient that a coroutine can wait for.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    /// <summary>Posts the form (form-urlencoded) in the background; a coroutine yielding it resumes once it is done.</summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();

        volatile bool done;
        string errorText, body;

        public WWW(string url, WWWForm form) => Send(url, form);

        async void Send(string url, WWWForm form)
        {
            try
            {
                using var response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
                body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                errorText = e.Message;
            }
            done = true;
        }

        public bool isDone => done;

        /// <summary>Null while running and when the request succeeded.</summary>
        public string error => done ? errorText : null;

        public string text => done ? body ?? "" : "";
    }
}
