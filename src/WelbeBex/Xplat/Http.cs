using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace WelbeBex.Xplat
{
	/// <summary>
	/// HTTP error wrapper
	/// </summary>
	public class HTTPError : Exception
	{
		/// <summary>
		/// A code of -1 means no HTTP status or HResult was known.
		/// </summary>
		public const string DefaultMessage = "Unknown error";

		/// <summary>
		/// HTTP error code
		/// </summary>
		public int Code { get; private set; }


		public HTTPError(string message = DefaultMessage, int code = -1) : base(message)
		{
			Code = code;
		}
	}

	/// <summary>
	/// HTTP proxy settings wrapper
	/// </summary>
	public class HTTPProxy : IWebProxy
	{
		/// <summary>
		/// Proxy host name
		/// </summary>
		public string Host { get; set; }

		/// <summary>
		/// Proxy host port
		/// </summary>
		public int Port { get; set; }


		public HTTPProxy(string host, int port)
		{
			Host = host;
			Port = port;
		}


		Uri IWebProxy.GetProxy(Uri destination)
		{
			return new Uri($"http://{Host}:{Port}");
		}

		/// <summary>
		/// No host bypasses the proxy, including local addresses.
		/// </summary>
		bool IWebProxy.IsBypassed(Uri host)
		{
			return false;
		}

		ICredentials IWebProxy.Credentials { get; set; }
	}

	/// <summary>
	/// HTTP request result wrapper
	/// </summary>
	public class HTTPResult<T>
	{
		/// <summary>
		/// The source HTTP request
		/// </summary>
		public HTTPRequest Request { get; private set; }

		/// <summary>
		/// The HTTP response
		/// </summary>
		public HTTPResponse Response { get; private set; }
		
		/// <summary>
		/// Body of the HTTP response
		/// </summary>
		public T Body { get; private set; }

		/// <summary>
		/// Error encountered during HTTP request
		/// </summary>
		public HTTPError Error { get; private set; }


		internal HTTPResult(HTTPRequest request, HTTPResponse response, T body, HTTPError error)
		{
			// Response, body and error may be null, but the request must not be, so every result
			// can be traced back to its request.
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			Request = request;
			Response = response;
			Body = body;
			Error = error;
		}
	}

	/// <summary>
	/// HTTP response wrapper
	/// </summary>
	public class HTTPResponse
	{
		/// <summary>
		/// HTTP status code, or 0 when no response was received
		/// </summary>
		public int StatusCode { get; private set; }

		/// <summary>
		/// The standard reason phrase of the status code, e.g. "Not Found" for 404
		/// </summary>
		public string StatusMessage { get; private set; }

		/// <summary>
		/// The charset named by the Content-Type header, or null when there is none
		/// </summary>
		public string Charset { get; private set; }

		/// <summary>
		/// HTTP response headers
		/// </summary>
		public HTTPHeaderCollection Headers { get; private set; }


		public HTTPResponse(int statusCode, HTTPHeaderCollection headers)
		{
			if (headers == null)
			{
				throw new ArgumentNullException(nameof(headers));
			}

			StatusCode = statusCode;
			StatusMessage = new HttpResponseMessage((HttpStatusCode)statusCode).ReasonPhrase;
			Headers = headers;

			// For example "application/json; charset=utf-8" gives "utf-8".
			var charset = headers["Content-Type"]?.Split(';')
				.Select(parameter => parameter.Trim())
				.FirstOrDefault(parameter => parameter.StartsWith("charset=", StringComparison.OrdinalIgnoreCase));
			Charset = charset?.Substring("charset=".Length).Trim('"');
		}
	}

	/// <summary>
	/// HTTP request wrapper
	/// </summary>
	public class HTTPRequest
	{
		/// <summary>
		/// HTTP request method type
		/// </summary>
		public HTTPMethod Method { get; private set; }

		/// <summary>
		/// Endpoint URL
		/// </summary>
		public Uri URL { get; private set; }

		/// <summary>
		/// HTTP request headers
		/// </summary>
		public HTTPHeaderCollection Headers { get; } = new HTTPHeaderCollection();

		/// <summary>
		/// Supported HTTPS protocols
		/// </summary>
		public HTTPSProtocol[] SupportedHTTPSProtocols
		{
			get
			{
				return supportedHTTPSProtocols;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				supportedHTTPSProtocols = value;
			}
		}

		/// <summary>
		/// This list is stored and can be replaced, but the shown executor never reads it.
		/// </summary>
		private HTTPSProtocol[] supportedHTTPSProtocols = new HTTPSProtocol[]
		{
			HTTPSProtocol.TLSv1_0,
			HTTPSProtocol.TLSv1_1,
			HTTPSProtocol.TLSv1_2
		};

		/// <summary>
		/// Request handler
		/// </summary>
		public IHTTPExecutor Executor
		{
			get
			{
				return executor;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value), "Executor cannot be null.");
				}

				executor = value;
			}
		}

		/// <summary>
		/// Each request gets its own native executor unless a different one is supplied.
		/// </summary>
		private IHTTPExecutor executor = new HTTPNativeExecutor();

		/// <summary>
		/// Request body producer
		/// </summary>
		public Func<Body> BodySerializer { get; set; }

		/// <summary>
		/// HTTP request body wrapper
		/// </summary>
		public class Body
		{
			/// <summary>
			/// Body serialized as bytes
			/// </summary>
			public byte[] Data { get; private set; }

			/// <summary>
			/// Body content type
			/// </summary>
			public string ContentType { get; private set; }


			public Body(byte[] data, string contentType)
			{
				if (data == null)
				{
					throw new ArgumentNullException(nameof(data));
				}

				if (contentType == null)
				{
					throw new ArgumentNullException(nameof(contentType));
				}

				Data = data;
				ContentType = contentType;
			}
		}

		/// <summary>
		/// HTTP proxy
		/// </summary>
		public HTTPProxy Proxy { get; set; }

		/// <summary>
		/// Encodes a string for safe use in a query string value
		/// </summary>
		/// <param name="value">String to be URL encoded</param>
		/// <param name="percentEncodeSpace">Encode spaces as <c>%20</c>? If <c>FALSE</c> then replaces spaces with a plus-sign (<c>+</c>)</param>
		/// <returns>Encoded string</returns>
		public static string EncodeQueryStringValue(string value, bool percentEncodeSpace = false)
		{
			// A null value encodes to an empty string instead of throwing.
			if (value == null)
			{
				return "";
			}

			// This undoes the form encoding of '~' and percent-encodes '*', so '~' stays literal
			// and '*' becomes %2A. Spaces become '+' unless percent encoding is asked for.
			return EncodeFormValue(value, !percentEncodeSpace)
				.Replace("%7E", "~")
				.Replace("*", "%2A");
		}

		/// <summary>
		/// Encodes a string for safe use as a URL-Encoded Form value
		/// </summary>
		/// <param name="value">String to encode</param>
		/// <param name="plusForSpace">Encode spaces as plus-signs (<c>'+'</c>)?</param>
		/// <returns>String encoded for use in form bodies</returns>
		public static string EncodeFormValue(string value, bool plusForSpace = false)
		{
			if (value == null)
			{
				return "";
			}

			// The input is escaped in slices because Uri.EscapeDataString limits input length on
			// .NET Framework. For example, 140000 characters become two full chunks and a final
			// slice of 8960 characters.
			const int chunkSize = 65520;
			var escaped = new StringBuilder();
			var chunks = value.Length / chunkSize;
			// The loop uses <= so the final partial chunk is always handled. When the length is an
			// exact multiple, that last slice is empty.
			for (int i = 0; i <= chunks; ++i)
			{
				if (i < chunks)
					escaped.Append(Uri.EscapeDataString(value.Substring(chunkSize * i, chunkSize)));
				else
					escaped.Append(Uri.EscapeDataString(value.Substring(chunkSize * i)));
			}
			var result = escaped.ToString();

			// Replacements run in this order on the escaped text. '~' is encoded and '*' is left
			// literal, as form encoding does. A literal '+' cannot come from escaping, and a space
			// is only turned into '+' after that step, so spaces and plus signs stay distinct.
			result = result.Replace("~", "%7E");
			result = result.Replace("+", "%2B");
			result = result.Replace("%2A", "*");
			if (plusForSpace)
			{
				result = result.Replace("%20", "+");
			}
			return result;
		}

		public HTTPRequest(HTTPMethod method, Uri url)
		{
			// A null url throws NullReferenceException here, not ArgumentNullException.
			if (!url.IsAbsoluteUri)
			{
				throw new ArgumentException("URL must be absolute.", nameof(url));
			}

			Method = method;
			URL = url;
		}

		public HTTPRequest(HTTPMethod method, string urlString) : this(method, new Uri(urlString, UriKind.Absolute)) { }


		/// <summary>
		/// Adds an HTTP header to the request
		/// </summary>
		public HTTPRequest WithHeader(string name, string value)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			// A null value is stored as an empty string, because the header indexer rejects null.
			Headers[name] = value ?? "";

			return this;
		}

		/// <summary>
		/// Set basic HTTP authorization headers
		/// </summary>
		public HTTPRequest WithBasicAuthorization(string username, string password)
		{
			if (username == null)
			{
				throw new ArgumentNullException(nameof(username));
			}

			if (password == null)
			{
				throw new ArgumentNullException(nameof(password));
			}

			// The credentials are joined as "user:password" in UTF-8 and then Base64 encoded. For
			// example "a:b" becomes "YTpi".
			var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));

			// This replaces any Authorization header that was set before.
			Headers["Authorization"] = $"Basic {credentials}";

			return this;
		}

		/// <summary>
		/// Set the HTTP request body producer
		/// </summary>
		public HTTPRequest WithBody(Func<Body> bodySerializer)
		{
			BodySerializer = bodySerializer;

			return this;
		}

		/// <summary>
		/// Set the HTTP request implementation
		/// </summary>
		public HTTPRequest WithExecutor(IHTTPExecutor executor)
		{
			if (executor == null)
			{
				throw new ArgumentNullException(nameof(executor), "Executor cannot be null.");
			}

			Executor = executor;

			return this;
		}


		/// <summary>
		/// Begin the asynchronous execution of this HTTP request
		/// </summary>
		/// <param name="resultHandler">Called when the request has finished with the response or error</param>
		/// <remarks>
		/// <para>Uses <see cref="SynchronizationContext.Current"/> for the result callback.</para>
		/// </remarks>
		public IHTTPOperation ExecuteRaw(Action<HTTPResult<byte[]>> resultHandler)
		{
			return ExecuteRaw(SynchronizationContext.Current, resultHandler);
		}

		/// <summary>
		/// Begin the asynchronous execution of this HTTP request
		/// </summary>
		/// <param name="resultContext">Context on which to call the result callback</param>
		/// <param name="resultHandler">Called when the request has finished with the response or error</param>
		public IHTTPOperation ExecuteRaw(SynchronizationContext resultContext, Action<HTTPResult<byte[]>> resultHandler)
		{
			return Execute<byte[]>(resultContext, result =>
			{
				// A missing body becomes an empty array, so raw callers never get a null Body.
				resultHandler(new HTTPResult<byte[]>(result.Request, result.Response, result.Body ?? new byte[0], result.Error));
			});
		}

		/// <summary>
		/// Begin the asynchronous execution of this HTTP request
		/// </summary>
		/// <param name="resultHandler">Called when the request has finished with the response or error</param>
		public IHTTPOperation Execute<T>(Action<HTTPResult<T>> resultHandler)
		{
			return Execute(SynchronizationContext.Current, resultHandler);
		}

		/// <summary>
		/// Begin the asynchronous execution of this HTTP request
		/// </summary>
		/// <param name="resultContext">Context on which to call the result callback</param>
		/// <param name="resultHandler">Called when the request has finished with the response or error</param>
		public IHTTPOperation Execute<T>(SynchronizationContext resultContext, Action<HTTPResult<T>> resultHandler)
		{
			if (resultHandler == null)
			{
				throw new ArgumentNullException(nameof(resultHandler));
			}

			// A caller's User-Agent is kept. The executor's value is only a default and is written
			// into this request's headers.
			if (!Headers.Contains("User-Agent"))
			{
				Headers["User-Agent"] = executor.UserAgent;
			}

			// The callback reads operation, so it has to be declared before the call. If the
			// executor calls back synchronously before returning, operation is still null here.
			IHTTPOperation operation = null;

			operation = executor.Execute(this, reponseContext =>
			{
				var response = new HTTPResponse(reponseContext.StatusCode, reponseContext.Headers);

				var error = reponseContext.Error;

				T responseBody = default(T);

				// The body is only decoded when it is non-empty. Otherwise Body stays default(T),
				// which is null for reference types.
				if ((reponseContext.Body?.Length ?? 0) > 0)
				{
					// Find the appropriate text encoding
					var encoding = Encoding.UTF8;
					// UTF-8 is used unless the response names a charset. An unknown charset falls
					// back to UTF-8 and only writes the exception to the console.
					var encodingName = response.Charset;
					if (encodingName != null)
					{
						try
						{
							encoding = Encoding.GetEncoding(encodingName);
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex.ToString());
						}
					}

					var bodyType = typeof(T);
					if (bodyType == typeof(byte[]))
					{
						responseBody = (T)(object)reponseContext.Body;
					}
					else if (bodyType == typeof(string))
					{
						responseBody = (T)(object)encoding.GetString(reponseContext.Body, 0, reponseContext.Body.Length);
					}
					else if (bodyType == typeof(JSONObject))
					{
						try
						{
							responseBody = (T)(object)JSONObject.Parse(reponseContext.Body, encoding);
						}
						catch (Exception ex)
						{
							// A parse error is only reported when the executor gave no error, so a
							// transport error is never hidden by a parse failure.
							if (reponseContext.Error == null)
							{
								error = new HTTPError(ex.Message, ex.HResult);
							}
						}
					}
					else if (bodyType == typeof(JSONArray))
					{
						try
						{
							responseBody = (T)(object)JSONArray.Parse(reponseContext.Body, encoding);
						}
						catch (Exception ex)
						{
							if (reponseContext.Error == null)
							{
								error = new HTTPError(ex.Message, ex.HResult);
							}
						}
					}
					else if (bodyType.GetTypeInfo().ImplementedInterfaces.Contains(typeof(IHTTPResponseBodyType)))
					{
						// A custom Body type
						var customBody = Activator.CreateInstance<T>() as IHTTPResponseBodyType;
						customBody.Deserialize(reponseContext.Body);
						responseBody = (T)(object)customBody;
					}
				}

				// A status of 400 or more becomes an error only when nothing failed earlier. For
				// example 404 gives code 404 with the text "404 " plus the status message.
				if (error == null && response.StatusCode >= 400)
				{
					error = new HTTPError($"{response.StatusCode} {response.StatusMessage}", response.StatusCode);
				}

				// A cancelled operation never calls the handler; ExecuteAsync ends its task as
				// cancelled itself. The response can arrive before Execute has returned the
				// operation, which is then not yet assigned.
				if (!(operation?.IsCancelled ?? false))
				{
					// With a context, the handler is posted, for example back to the UI thread.
					// Without one, it runs on the executor's worker thread.
					if (resultContext != null)
					{
						resultContext.Post(_ =>
						{
							resultHandler(new HTTPResult<T>(this, response, responseBody, error));
						}, null);
					}
					else
					{
						resultHandler(new HTTPResult<T>(this, response, responseBody, error));
					}
				}
			});

			return operation;
		}


		public async Task<HTTPResult<byte[]>> ExecuteRawAsync()
		{
			return await ExecuteRawAsync(null);
		}

		public async Task<HTTPResult<byte[]>> ExecuteRawAsync(CancellationTokenSource cancellationTokenSource)
		{
			var result = await ExecuteAsync<byte[]>(cancellationTokenSource);
			return new HTTPResult<byte[]>(result.Request, result.Response, result.Body ?? new byte[0], result.Error);
		}

		public async Task<HTTPResult<T>> ExecuteAsync<T>()
		{
			return await ExecuteAsync<T>(null);
		}

		public async Task<HTTPResult<T>> ExecuteAsync<T>(CancellationTokenSource cancellationTokenSource)
		{
			var wrapperTask = new TaskCompletionSource<HTTPResult<T>>();
			IHTTPOperation operation = null;
			var registration = default(CancellationTokenRegistration);
			if (cancellationTokenSource != null)
			{
				// The registration holds operation through a closure, because operation is only
				// assigned after Execute returns. If the token is already cancelled, the callback
				// runs at once while operation is still null, so the request is still sent. Either
				// way the task ends cancelled, as a cancelled operation never calls the handler.
				registration = cancellationTokenSource.Token.Register(() =>
				{
					operation?.Cancel();
					wrapperTask.TrySetCanceled();
				});
			}
			// The result is delivered through SynchronizationContext.Current. On a UI thread the
			// task completes only after the UI thread handles the posted callback, so blocking on
			// it there deadlocks.
			operation = Execute<T>((result) =>
			{
				wrapperTask.TrySetResult(result);
			});
			using (registration)
			{
				return await wrapperTask.Task;
			}
		}
	}

	/// <summary>
	/// Wrapper for HTTP request headers
	/// </summary>
	public class HTTPHeaderCollection : IDictionary<string, string>
	{
		/// <summary>
		/// Header names ignore case, so "content-type" and "Content-Type" are the same entry and
		/// the later write wins.
		/// </summary>
		private Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Number of headers
		/// </summary>
		public int Count => map.Count;

		/// <summary>
		/// Header names
		/// </summary>
		/// <remarks>
		/// <para>When accessing a header within the request, you should check for existance first since HTTP allows null header values.</para>
		/// </remarks>
		public ICollection<string> Names => map.Keys;

		/// <summary>
		/// Header values
		/// </summary>
		public ICollection<string> Values => map.Values;

		/// <summary>
		/// Whether there are any headers
		/// </summary>
		public bool IsEmpty => map.Count == 0;

		/// <summary>
		/// Header by name
		/// </summary>
		public string this[string name]
		{
			get
			{
				string value = null;
				// A missing header returns null instead of throwing.
				map.TryGetValue(name, out value);
				return value;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				map[name] = value;
			}
		}

		/// <summary>
		/// Set a header's value
		/// </summary>
		public void Put(string name, string value)
		{
			this[name] = value;
		}

		/// <summary>
		/// Remove a header
		/// </summary>
		public void Remove(string name)
		{
			map.Remove(name);
		}

		/// <summary>
		/// Remove all headers
		/// </summary>
		public void Clear()
		{
			map.Clear();
		}

		/// <summary>
		/// Test if contains a header
		/// </summary>
		public bool Contains(string name)
		{
			return map.ContainsKey(name);
		}

		ICollection<string> IDictionary<string, string>.Keys => map.Keys;

		/// <summary>
		/// The dictionary indexer, unlike the public one, throws on a missing key and accepts null
		/// values.
		/// </summary>
		string IDictionary<string, string>.this[string key]
		{
			get
			{
				return map[key];
			}
			set
			{
				map[key] = value;
			}
		}

		int ICollection<KeyValuePair<string, string>>.Count => map.Count;

		bool ICollection<KeyValuePair<string, string>>.IsReadOnly => false;

		bool IDictionary<string, string>.ContainsKey(string key)
		{
			return map.ContainsKey(key);
		}

		void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
		{
			map.Add(item.Key, item.Value);
		}

		void IDictionary<string, string>.Add(string key, string value)
		{
			map.Add(key, value);
		}

		void ICollection<KeyValuePair<string, string>>.Clear()
		{
			map.Clear();
		}

		bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
		{
			return map.Contains(item);
		}

		void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string> [] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<string, string>>)map).CopyTo(array, arrayIndex);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)map).GetEnumerator();
		}

		IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<string, string>>)map).GetEnumerator();
		}

		bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
		{
			// This removes by key alone and ignores whether the value matches.
			return map.Remove(item.Key);
		}

		bool IDictionary<string, string>.Remove(string key)
		{
			return map.Remove(key);
		}

		bool IDictionary<string, string>.TryGetValue(string key, out string value)
		{
			return map.TryGetValue(key, out value);
		}
	}

	/// <summary>
	/// HTTP request execution result.
	/// </summary>
	public class HTTPExecutorResult
	{
		/// <summary>
		/// HTTP status code
		/// </summary>
		public int StatusCode { get; private set; }

		/// <summary>
		/// HTTP response headers
		/// </summary>
		public HTTPHeaderCollection Headers { get; private set; }
		
		/// <summary>
		/// HTTP response body
		/// </summary>
		public byte[] Body { get; private set; }
		
		/// <summary>
		/// HTTP request error
		/// </summary>
		public HTTPError Error { get; private set; }


		public HTTPExecutorResult(int statusCode, HTTPHeaderCollection headers, byte[] body, HTTPError error)
		{
			if (headers == null)
			{
				throw new ArgumentNullException(nameof(headers));
			}

			// The body may be empty but never null. Executors pass an empty array when nothing was
			// read.
			if (body == null)
			{
				throw new ArgumentNullException(nameof(body));
			}

			StatusCode = statusCode;
			Headers = headers;
			Body = body;
			Error = error;
		}
	}

	/// <summary>
	/// HTTP request executor using .NET <c>HttpClient</c>
	/// </summary>
	class HTTPNativeExecutor : IHTTPExecutor
	{
		string IHTTPExecutor.UserAgent
		{
			get
			{
				return ".NET/System.Net.HttpClient";
			}
		}

		IHTTPOperation IHTTPExecutor.Execute(HTTPRequest request, Action<HTTPExecutorResult> resultHandler)
		{
			var operation = new Operation();

			// The async lambda becomes an async void Action. Start returns at the first await, and
			// an exception after that point is not captured by the task.
			var requestTask = new Task(async () =>
			{
				var clientHandler = new HttpClientHandler();
				if (request.Proxy != null)
				{
					clientHandler.UseProxy = true;
					// Only the host and port are copied. Credentials set on the HTTPProxy are not
					// passed on.
					clientHandler.Proxy = new WebProxy(request.Proxy.Host, request.Proxy.Port);
				}
				
				using (var client = new HttpClient(clientHandler))
				{
					// Convert HTTP request method
					HttpMethod nativeMethod = null;
					switch (request.Method)
					{
						case HTTPMethod.GET: nativeMethod = HttpMethod.Get; break;
						case HTTPMethod.POST: nativeMethod = HttpMethod.Post; break;
						case HTTPMethod.PUT: nativeMethod = HttpMethod.Put; break;
						case HTTPMethod.DELETE: nativeMethod = HttpMethod.Delete; break;
						case HTTPMethod.PATCH: nativeMethod = new HttpMethod("PATCH"); break;
					}

					// If the method is not in this list, nativeMethod stays null and the
					// HttpRequestMessage constructor throws.
					var nativeRequest = new HttpRequestMessage(nativeMethod, request.URL.AbsoluteUri);

					// Copy headers
					var contentHeaders = new HTTPHeaderCollection();
					foreach (var header in request.Headers)
					{
						// Request headers refuse content headers such as Content-Type. Those go on
						// the body below, in place of its own, and are not sent without a body.
						if (!nativeRequest.Headers.TryAddWithoutValidation(header.Key, header.Value))
						{
							contentHeaders[header.Key] = header.Value;
						}
					}

					// Set body
					if (request.BodySerializer != null)
					{
						var requestBody = request.BodySerializer();
						nativeRequest.Content = new ByteArrayContent(requestBody.Data);

						nativeRequest.Content.Headers.Add("Content-Type", requestBody.ContentType);
						foreach (var header in contentHeaders)
						{
							nativeRequest.Content.Headers.Remove(header.Key);
							nativeRequest.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}

					int statusCode = 0;
					var headers = new HTTPHeaderCollection();
					byte[] body = new byte[0];
					HTTPError error = null;
					try
					{
						// The operation's token cancels the send. The resulting exception still
						// reaches the handler as an error, unless the caller ignores it because
						// IsCancelled is set.
						var response = await client.SendAsync(nativeRequest, operation.Token);
						statusCode = (int)response.StatusCode;

						try
						{
							// A failure while reading the body leaves it empty and turns the
							// request into an error with its status code.
							body = await response.Content.ReadAsByteArrayAsync();
						}
						catch (Exception ex)
						{
							error = new HTTPError(ex.Message, statusCode);
						}

						// Content headers such as Content-Type are copied too, so the response
						// charset comes from them.
						foreach (var header in response.Headers.Concat(response.Content.Headers))
						{
							headers[header.Key] = string.Join(",", header.Value);
						}
					}
					catch(Exception ex)
					{
						// The error code prefers the HTTP status when one was received, and
						// otherwise uses the exception's HResult.
						error = new HTTPError(ex.Message, statusCode != 0 ? statusCode : ex.HResult);
					}

					resultHandler(new HTTPExecutorResult(statusCode, headers, body, error));
				}
			});
			requestTask.Start();
			
			return operation;
		}

		class Operation : CancellationTokenSource, IHTTPOperation
		{
			public bool IsCancelled => IsCancellationRequested;

			void IHTTPOperation.Cancel()
			{
				Cancel();
			}
		}
	}
}
