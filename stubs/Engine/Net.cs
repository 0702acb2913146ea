// Stand-in for UnityEngine's WWW and WWWForm (plain engine stand-in for running the game without
// Unity): a real form POST started at once; Engine.Frame waits for it before the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWWForm {
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) {
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddField(string fieldName, int i) {
			AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
		}
	}

	public class WWW {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task task;
		volatile bool finished;
		string err;
		string body;

		public WWW(string url, WWWForm form) {
			task = Post(url, form);
			Engine.requests.Add(this);
		}

		async Task Post(string url, WWWForm form) {
			try {
				using (FormUrlEncodedContent content = new FormUrlEncodedContent(form.fields))
				using (HttpResponseMessage res = await client.PostAsync(url, content).ConfigureAwait(false)) {
					body = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!res.IsSuccessStatusCode) {
						err = (int)res.StatusCode + " " + (res.ReasonPhrase ?? res.StatusCode.ToString());
					}
				}
			} catch (Exception e) {
				err = e.Message;
			} finally {
				finished = true;
			}
		}

		internal void Wait() {
			try {
				task.Wait();
			} catch (Exception) {
			}
		}

		public bool isDone { get { return finished; } }

		// Null on success, else "<code> <reason>" or the failure's message.
		public string error { get { return finished ? err : null; } }
		public string text { get { return finished ? body ?? "" : ""; } }
	}
}
