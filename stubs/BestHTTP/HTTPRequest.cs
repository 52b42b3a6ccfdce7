// Stand-in for the BestHTTP library, handing on to HttpClient. A request is sent with Send; a
// coroutine that yields it waits until it has an answer. Exception is set only when no answer came.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post, Put }

	public class HTTPResponse
	{
		public int StatusCode { get; internal set; }
		public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
		public string Message { get; internal set; }
		public string DataAsText { get; internal set; }
		/// <summary>Header names in lower case.</summary>
		public Dictionary<string, List<string>> Headers { get; } = new Dictionary<string, List<string>>();
	}

	public class HTTPRequest : IEnumerator
	{
		static readonly HttpClient client = new HttpClient();
		/// <summary>Requests sent and not yet answered.</summary>
		public static int Pending;
		readonly Uri uri;
		readonly HTTPMethods method;
		readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		volatile bool done;

		public byte[] RawData { get; set; }
		public Exception Exception { get; private set; }
		public HTTPResponse Response { get; private set; }

		public HTTPRequest(Uri uri, HTTPMethods method) { this.uri = uri; this.method = method; }

		public void SetHeader(string name, string value)
		{
			headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
			AddHeader(name, value);
		}

		public void AddHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

		public void Send()
		{
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
			if (RawData != null) message.Content = new ByteArrayContent(RawData);
			foreach (var h in headers)
			{
				if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
				{
					if (message.Content != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
				}
				else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
			Interlocked.Increment(ref Pending);
			Task.Run(async () =>
			{
				try
				{
					using HttpResponseMessage r = await client.SendAsync(message);
					HTTPResponse response = new HTTPResponse { StatusCode = (int)r.StatusCode, Message = r.ReasonPhrase, DataAsText = await r.Content.ReadAsStringAsync() };
					foreach (var h in r.Headers.Concat(r.Content.Headers)) response.Headers[h.Key.ToLowerInvariant()] = h.Value.ToList();
					Response = response;
				}
				catch (Exception e) { Exception = e; }
				done = true;
				Interlocked.Decrement(ref Pending);
			});
		}

		bool IEnumerator.MoveNext() => !done;
		object IEnumerator.Current => null;
		void IEnumerator.Reset() { }
	}
}
