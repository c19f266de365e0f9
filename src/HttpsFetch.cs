using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace EvreZa.AutoCad.Addin;

/// <summary>
/// The HTTPS fetch handed to the catalogue reader. Redirects are refused so a product page can never
/// answer with a download location somewhere else.
/// </summary>
internal static class HttpsFetch {
    private static readonly HttpClient Client = new(new SocketsHttpHandler {
        AllowAutoRedirect = false, UseCookies = false, Credentials = null,
        ConnectTimeout = TimeSpan.FromSeconds(10)
    }) {
        Timeout = TimeSpan.FromSeconds(20)
    };

    static HttpsFetch() {
        Client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("EvreZa-for-AutoCAD", typeof(HttpsFetch).Assembly.GetName().Version?.ToString(3) ?? "0"));
    }

    /// <summary>Throws on any failure; never returns null.</summary>
    public static byte[] Fetch(Uri uri, int maximumBytes) {
        // Checked before sending, so a plain HTTP link is never requested at all.
        if (uri.Scheme != Uri.UriSchemeHttps) {
            throw new InvalidOperationException("HTTPS only.");
        }
        using HttpRequestMessage request = new(HttpMethod.Get, uri);
        // ResponseHeadersRead, so a large download can be refused before its body is buffered.
        using HttpResponseMessage response = Client.Send(request, HttpCompletionOption.ResponseHeadersRead);
        // Only 200 is accepted; redirect status codes land here, since auto-redirect is off.
        if (response.StatusCode != HttpStatusCode.OK) {
            throw new HttpRequestException("HTTP " + (int)response.StatusCode, null, response.StatusCode);
        }
        long? declared = response.Content.Headers.ContentLength;
        // A missing Content-Length is null, so this comparison is false and only the loop below
        // enforces the limit.
        if (declared > maximumBytes) {
            throw new HttpRequestException("Response too large.");
        }
        using Stream body = response.Content.ReadAsStream();
        using MemoryStream buffer = new();
        // 81920 bytes per read, the default buffer size of Stream.CopyTo.
        byte[] chunk = new byte[81920];
        int count;
        while ((count = body.Read(chunk, 0, chunk.Length)) > 0) {
            // A server that omits Content-Length still cannot exceed the limit that gates the read.
            if (buffer.Length + count > maximumBytes) {
                throw new HttpRequestException("Response too large.");
            }
            buffer.Write(chunk, 0, count);
        }
        return buffer.ToArray();
    }
}
