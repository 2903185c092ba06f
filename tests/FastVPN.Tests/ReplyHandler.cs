using System.Net;
using System.Text;

namespace FastVPN.Tests;

// Answers every request with one fixed reply and counts the requests, for the error paths that
// the gateway stand-in never takes.
sealed class ReplyHandler(HttpStatusCode status, string body, bool contentLength = true) : HttpMessageHandler
{
	public int Calls { get; private set; }

	protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
	{
		Calls++;
		HttpContent content = contentLength ? new StringContent(body, Encoding.UTF8, "application/json") : new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes(body)));
		if (!contentLength) content.Headers.ContentLength = null;
		return Task.FromResult(new HttpResponseMessage(status) { Content = content });
	}
}
