// Stand-in for Unity's WWW and WWWForm: a real HTTP POST (form-urlencoded) run asynchronously; the frame loop is never blocked,
// isDone turns true when the answer has come (uploadProgress 1 once the server has answered, progress 1 once its body is read).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		internal byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); } }
	}

	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient client = new HttpClient();
		volatile bool done, sent, received;
		byte[] body = new byte[0];
		string err;

		public WWW(string url, WWWForm form)
		{
			var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(form.data) };
			req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			Task.Run(() => Send(req));
		}

		async Task Send(HttpRequestMessage req)
		{
			try
			{
				using (var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
				{
					sent = true;
					body = await resp.Content.ReadAsByteArrayAsync();
					received = true;
					if (!resp.IsSuccessStatusCode)
						err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception ex)
			{
				err = ex.GetBaseException().Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }
		public override bool keepWaiting { get { return !done; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done ? body : new byte[0]; } }
		public string text { get { return done ? Encoding.UTF8.GetString(body) : ""; } }
		/// <summary>
		/// Jumps straight from 0 to 1 once the whole body is read. Unity reports fractions in
		/// between.
		/// </summary>
		public float progress { get { return received ? 1 : 0; } }
		public float uploadProgress { get { return sent ? 1 : 0; } }
	}
}
