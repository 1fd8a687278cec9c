// Stand-in for the WebDAV client package (namespace WebDav), which no registry here serves.
// Only the members that 008's WebDavInterface calls, written over HttpClient:
// PROPFIND (depth 1), MOVE, PUT, GET, DELETE and MKCOL with Basic credentials.
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Xml.Linq;

namespace WebDav;

public class WebDavClientParams
{
    public Uri? BaseAddress { get; set; }
    public ICredentials? Credentials { get; set; }
}

public class PropfindParameters { public CancellationToken CancellationToken { get; set; } }
public class MoveParameters { public CancellationToken CancellationToken { get; set; } public bool Overwrite { get; set; } }
public class PutFileParameters { public CancellationToken CancellationToken { get; set; } }
public class GetFileParameters { public CancellationToken CancellationToken { get; set; } }
public class DeleteParameters { public CancellationToken CancellationToken { get; set; } }

public class WebDavResponse
{
    public int StatusCode { get; init; }
    public string Description { get; init; } = "";
    public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;
}

public class WebDavStreamResponse : WebDavResponse, IDisposable
{
    private readonly HttpResponseMessage? response;
    public WebDavStreamResponse(HttpResponseMessage response, Stream stream) { this.response = response; Stream = stream; }
    public Stream Stream { get; }
    public void Dispose() { Stream.Dispose(); response?.Dispose(); }
}

public class WebDavResource
{
    public string Uri { get; init; } = "";
    public string? DisplayName { get; init; }
    public long? ContentLength { get; init; }
    public DateTime? CreationDate { get; init; }
    public DateTime? LastModifiedDate { get; init; }
    public string? ContentType { get; init; }
    public bool IsCollection { get; init; }
}

public class PropfindResponse : WebDavResponse
{
    public IReadOnlyCollection<WebDavResource> Resources { get; init; } = Array.Empty<WebDavResource>();
}

/// <summary>
/// The package's WebDavClient implements IDisposable and is used in a using statement. This stub
/// has no Dispose, so its HttpClient and handler stay alive until the object is collected.
/// </summary>
public class WebDavClient
{
    private static readonly XNamespace Dav = "DAV:";
    private readonly HttpClient http;

    public WebDavClient(WebDavClientParams p)
    {
        http = new HttpClient(new HttpClientHandler { Credentials = p.Credentials, PreAuthenticate = true }) { BaseAddress = p.BaseAddress == null || p.BaseAddress.AbsoluteUri.EndsWith('/') ? p.BaseAddress : new Uri(p.BaseAddress.AbsoluteUri + "/") };
        var basic = p.Credentials?.GetCredential(p.BaseAddress!, "Basic");
        if (basic != null)
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{basic.UserName}:{basic.Password}")));
    }

    private Uri Target(string uri) => new(uri.TrimStart('/'), UriKind.Relative);


    private async Task<WebDavResponse> Plain(HttpRequestMessage req, CancellationToken ct)
    {
        using var resp = await http.SendAsync(req, ct);
        return new WebDavResponse { StatusCode = (int)resp.StatusCode, Description = resp.ReasonPhrase ?? resp.StatusCode.ToString() };
    }

    public async Task<PropfindResponse> Propfind(string uri, PropfindParameters p)
    {
        var req = new HttpRequestMessage(new HttpMethod("PROPFIND"), Target(uri));
        req.Headers.Add("Depth", "1");
        req.Content = new StringContent("<?xml version=\"1.0\"?><d:propfind xmlns:d=\"DAV:\"><d:allprop/></d:propfind>", System.Text.Encoding.UTF8, "application/xml");
        using var resp = await http.SendAsync(req, p.CancellationToken);
        var code = (int)resp.StatusCode;
        var description = resp.ReasonPhrase ?? resp.StatusCode.ToString();
        if (code < 200 || code > 299)
            return new PropfindResponse { StatusCode = code, Description = description };
        var doc = XDocument.Parse(await resp.Content.ReadAsStringAsync(p.CancellationToken));
        var resources = doc.Descendants(Dav + "response").Select(r =>
        {
            var prop = r.Descendants(Dav + "prop").FirstOrDefault();
            string? Value(string name) => prop?.Element(Dav + name)?.Value;
            DateTime? Date(string name) => DateTime.TryParse(Value(name), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var d) ? d : null;
            return new WebDavResource
            {
                Uri = System.Uri.UnescapeDataString(r.Element(Dav + "href")?.Value ?? ""),
                DisplayName = string.IsNullOrEmpty(Value("displayname")) ? null : Value("displayname"),
                ContentLength = long.TryParse(Value("getcontentlength"), out var l) ? l : null,
                CreationDate = Date("creationdate"),
                LastModifiedDate = Date("getlastmodified"),
                ContentType = Value("getcontenttype"),
                IsCollection = prop?.Element(Dav + "resourcetype")?.Element(Dav + "collection") != null,
            };
        }).ToList();
        return new PropfindResponse { StatusCode = code, Description = description, Resources = resources };
    }

    public Task<WebDavResponse> Move(string src, string dst, MoveParameters p)
    {
        var req = new HttpRequestMessage(new HttpMethod("MOVE"), Target(src));
        req.Headers.Add("Destination", new Uri(http.BaseAddress!, Target(dst)).AbsoluteUri);
        req.Headers.Add("Overwrite", p.Overwrite ? "T" : "F");
        return Plain(req, p.CancellationToken);
    }

    public Task<WebDavResponse> PutFile(string uri, Stream stream, PutFileParameters p)
    {
        var req = new HttpRequestMessage(HttpMethod.Put, Target(uri)) { Content = new StreamContent(stream) };
        req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        return Plain(req, p.CancellationToken);
    }

    public async Task<WebDavStreamResponse> GetRawFile(string uri, GetFileParameters p)
    {
        var resp = await http.SendAsync(new HttpRequestMessage(HttpMethod.Get, Target(uri)), HttpCompletionOption.ResponseHeadersRead, p.CancellationToken);
        return new WebDavStreamResponse(resp, await resp.Content.ReadAsStreamAsync(p.CancellationToken))
        {
            StatusCode = (int)resp.StatusCode,
            Description = resp.ReasonPhrase ?? resp.StatusCode.ToString(),
        };
    }

    public Task<WebDavResponse> Delete(string uri) => Delete(uri, new DeleteParameters());

    public Task<WebDavResponse> Delete(string uri, DeleteParameters p) => Plain(new HttpRequestMessage(HttpMethod.Delete, Target(uri)), p.CancellationToken);

    public Task<WebDavResponse> Mkcol(string uri) => Plain(new HttpRequestMessage(new HttpMethod("MKCOL"), Target(uri)), CancellationToken.None);
}
