/*
 * Implements the abstract storage contract over a WebDAV server using the WebDav client library.
 * Connect must run first: every other operation returns "Client is not connected" while Client is
 * null, and Connect sets it back to null when its listing test fails. Each operation maps caller
 * paths through SanitizePath so they sit under BasePath, calls the client, and turns the outcome
 * into the base class convention: null on success, a description on failure, CANCELLED on
 * OperationCanceledException and the exception text otherwise. When a logger has been set through
 * SetLog, it receives a trace line for each call and its result.
 */
using System.Net;
using System.Text;
using WebDav;

namespace StorageInterfaces;

/// <summary>
/// Factory.Create passes descriptor fields 2 to 5 to these parameters in this order: server URL,
/// base path, user name, password.
/// </summary>
public class WebDAVInterface(string name, string serverUrl, string basepath, string username, string password) : StorageInterface
{
    private readonly string Name = name; // name by which is known internally the instance. If not specified, the key will be used

    private readonly string ServerUrl = serverUrl.TrimEnd('/');

    /// <summary>
    /// Prefix that SanitizePath joins to every caller path; it may be given with or without
    /// slashes.
    /// </summary>
    private readonly string BasePath = basepath;

    private readonly string UserName = username;
    private readonly string Password = password;
    /// <summary>
    /// Null until Connect builds it, and reset to null when the listing test in Connect fails.
    /// </summary>
    private WebDavClient? Client;

    private Action<string>? Log;

    public override string GetName() => Name;

    public override string InfoToShow() => $"WebDAV / {ServerUrl} / {BasePath} / {UserName}";
    public override void SetLog(Action<string> logfn) => Log = logfn;

    public override async Task<string> Connect(CancellationToken ct = default)
    {
        // The password is written as asterisks so the log never shows it.
        Log?.Invoke($"call Connect: {UserName}:**********@{ServerUrl}/{BasePath}");

        try
        {
            Client = new WebDavClient(new WebDavClientParams
            {
                BaseAddress = new Uri(ServerUrl),
                Credentials = new NetworkCredential(UserName, Password)
            });

            // WebDAV servers refuse MKCOL on an existing collection, so the result is ignored; the
            // listing that follows is the real test of the connection.
            await CreateDirectory("/", ct); // ensure base path exists... Ignore result

            (var teil, var status) = await List("/", ct);

            // A non-empty status means the listing failed; the client is discarded so later calls
            // report "not connected" instead of using a half-working connection.
            if (!string.IsNullOrEmpty(status))
            {
                Client = null;

                string err = $"Connect: list test failed: {status}";

                Log?.Invoke(err);

                return err; // error states
            }

            Log?.Invoke("Connect: success");

            // Null signals success under the base class convention.
            return null!;
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("Connect: cancelled");

            // Returning the CANCELLED constant lets callers tell cancellation apart from an error
            // text.
            return CANCELLED;
        }
        catch (Exception ex)
        {
            Log?.Invoke($"Connect: exception - {ex}");

            return ex.ToString();
        }

    }


    /// <summary>
    /// Answers with a single PROPFIND: success means the resource exists.
    /// </summary>
    public override async Task<(bool, string)> Exists(string path, CancellationToken ct = default)
    {
        path = SanitizePath(path);
        Log?.Invoke($"call Exists for '{path}'");

        if (Client is null)
        {
            string errExists = "Client is not connected";
            Log?.Invoke(errExists);
            return (false, errExists);
        }

        try
        {
            PropfindResponse result = await Client.Propfind(path, new PropfindParameters { CancellationToken = ct });

            if (!result.IsSuccessful)
            {
                // Only a failure whose description is exactly "Not Found" counts as plain absence
                // (false, null); any other failure description is reported as an error message,
                // and exceptions thrown by the client go to the catch blocks.
                if(result.Description == "Not Found") // by spec... should be
                    return (false, null!);

                string errExists = "Exists: failure - '" + result.Description + "'";
                Log?.Invoke(errExists);
                return (false, errExists);
            }

            return (true, null!);
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("Exists: cancelled");
            return (false, CANCELLED);
        }
        catch (Exception ex)
        {
            Log?.Invoke($"Exists: exception - {ex}");
            return (false, ex.ToString());
        }
    }

    /// <summary>
    /// Returns a fixed set of properties for one resource, or null with a message.
    /// </summary>
    public override async Task<(Dictionary<string, string>? properties, string? message)> 
            Propfind(string path, CancellationToken ct = default)
    {
        path = SanitizePath(path);
        Log?.Invoke($"call Propfind for '{path}'");

        if (Client is null)
        {
            string errExists = "Client is not connected";
            Log?.Invoke(errExists);
            return (null!, errExists);
        }

        try
        {
            var result = await Client.Propfind(path, new PropfindParameters { CancellationToken = ct });

            if (!result.IsSuccessful)
            {
                string err = "Propfind: failure - '" + result.Description + "'";
                Log?.Invoke(err);
                return (null!, err);
            }

            // The first resource is taken as the target itself; if the list is empty, First throws
            // and the general catch returns the exception text.
            var res = result.Resources.First();

            // Callers must read these keys with exactly these spellings. Size is 0 when the length
            // is missing, and missing dates become the default DateTime formatted with the current
            // culture.
            var ret = new Dictionary<string, string>
            {
                { "Name", res.DisplayName ?? Path.GetFileName(res.Uri.TrimEnd('/')) },
                { "Uri", res.Uri },
                { "Size", $"{(ulong)(res.ContentLength ?? 0)}" },
                { "CratedAt", res.CreationDate.GetValueOrDefault().ToString() },
                { "ModifiedAt", res.LastModifiedDate.GetValueOrDefault().ToString() },
                { "ContentType", res.ContentType ?? "application/octet-stream" },
            };

            return (ret, null!); 
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("Propfind: cancelled");
            return (null!, CANCELLED);
        }
        catch (Exception ex)
        {
            // A missing resource is recognised by searching the exception text for
            // "HttpStatusCode: 404", and the caller gets the short "File not found" instead of the
            // full trace.
            if (ex.ToString().Contains("HttpStatusCode: 404")) // by a pure chance... but... by strong I don't want to dig deeper
            {
                Log?.Invoke($"Propfind: file not found");
                return (null!, "File not found");
            }
            Log?.Invoke($"Propfind: exception - {ex}");
            return (null!, ex.ToString());
        }
    }

    /// <summary>
    /// Lists one folder level through PROPFIND and drops the folder's own entry from the result.
    /// </summary>
    public override async Task<(List<(int, string, ulong, DateTime)>? entries, string? message)> 
            List(string dir, CancellationToken ct = default)
    {
        dir = SanitizePath(dir);
        Log?.Invoke($"call List for '{dir}'");

        if (Client is null)
        {
            string errExists = "Client is not connected";
            Log?.Invoke(errExists);
            return (null!, errExists);
        }

        try
        {
            // The path is re-slashed relative to the client's base address, e.g. "/files/u/docs"
            // becomes "files/u/docs/".
            PropfindResponse result = await Client.Propfind(dir.Trim('/') + "/", new PropfindParameters { CancellationToken = ct });

            if (!result.IsSuccessful)
            {
                string err = "List: failure - " + result.Description;
                Log?.Invoke(err);
                return (null!, err);
            }

            // Each entry is (1 for a folder or 0 for a file, name, size, last change).
            var entries = new List<(int, string, ulong, DateTime)>();

            // The depth-1 answer also holds the folder itself, which is not one of its entries.
            string self = Uri.UnescapeDataString(new Uri(ServerUrl).AbsolutePath).TrimEnd('/') + "/" + dir.Trim('/');

            foreach (var resource in result.Resources)
            {
                if (resource.Uri.TrimEnd('/') == self.TrimEnd('/'))
                    continue;

                string name = resource.DisplayName ?? Path.GetFileName(resource.Uri.TrimEnd('/'));

                // The date falls back from last modified to creation date, and then to
                // DateTime.MinValue.
                entries.Add((resource.IsCollection ? 1 : 0,
                    name, 
                    (ulong)(resource.ContentLength ?? 0),
                    (DateTime)(resource.LastModifiedDate ?? resource.CreationDate ?? DateTime.MinValue)));
            }

            Log?.Invoke("List: success");

            return (entries, null!);
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("List: cancelled");
            return (null!, CANCELLED);
        }
        catch (Exception ex)
        {
            Log?.Invoke($"List: exception - {ex}");
            return (null!, ex.ToString());
        }
    }

    /// <summary>
    /// Renames with a single WebDAV MOVE, so progress is reported only as 0 before the request and
    /// 1 after it.
    /// </summary>
    public override async Task<string> Move(string src, string dst, Action<double> onProgress, CancellationToken ct = default)
    {
        src = SanitizePath(src);
        dst = SanitizePath(dst);

        Log?.Invoke($"call Move '{src}' -> '{dst}'");

        if (Client is null)
        {
            string errUpload = "Client is not connected";
            Log?.Invoke(errUpload);
            return errUpload;
        }

        try
        {
            onProgress?.Invoke(0);

            // With Overwrite set, an existing destination is replaced instead of making the move
            // fail.
            var resp = await Client.Move(src, dst, new MoveParameters { CancellationToken = ct, Overwrite = true });

            if (!resp.IsSuccessful)
            {
                string err = "Move: failure - " + resp.Description;
                Log?.Invoke(err);
                return err;
            }

            onProgress?.Invoke(1);

            Log?.Invoke("Move: success");

            return null!;
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("Move: cancelled");
            return CANCELLED;
        }
        catch (Exception ex)
        {
            Log?.Invoke($"Move: exception - {ex}");
            return ex.ToString();
        }
    }


    /// <summary>
    /// Uploads the caller's stream to dst with a single PUT.
    /// </summary>
    public override async Task<string> Copy(Stream localSrc, string dst, Action<double> onProgress, CancellationToken ct = default)
    {
        dst = SanitizePath(dst);

        Log?.Invoke($"call Copy '{localSrc}' -> '{dst}'");

        if (Client is null)
        {
            string errUpload = "Client is not connected";
            Log?.Invoke(errUpload);
            return errUpload;
        }

        try
        {
            // Only a seekable stream has a known Length. Such a stream is wrapped in
            // ProgressStream together with that total and the callback; any other stream is sent
            // as it is, and the callback then sees only 0 and 1.
            long total = localSrc.CanSeek ? localSrc.Length : -1;

            Stream toSend = total >= 0 ? new ProgressStream(localSrc, total, onProgress) : localSrc;

            onProgress?.Invoke(0);

            var response = await Client.PutFile(dst, toSend, new PutFileParameters { CancellationToken = ct });

            if (!response.IsSuccessful)
            {
                string err = "Copy: failure - " + response.Description;
                Log?.Invoke(err);
                return err;
            }

            onProgress?.Invoke(1);

            Log?.Invoke("Copy: success");

            return null!; // success
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("Copy: cancelled");
            return CANCELLED;
        }
        catch (Exception ex)
        {
            Log?.Invoke($"Upload: exception - {ex}");
            return ex.ToString();
        }
    }

    /// <summary>
    /// Downloads src into the caller's stream. The caller keeps ownership of localDst, while the
    /// response is disposed by the using declaration.
    /// </summary>
    public override async Task<string> Copy(string src, Stream localDst, Action<double> onProgress, CancellationToken ct = default)
    {
        src = SanitizePath(src);

        Log?.Invoke($"call Copy '{src}' -> '{localDst}'");

        if (Client is null)
        {
            string errUpload = "Client is not connected";
            Log?.Invoke(errUpload);
            return errUpload;
        }

        try
        {
            onProgress?.Invoke(0);

            // GetRawFile returns a response wrapper with .Stream property
            using WebDavStreamResponse resp = await Client.GetRawFile(src, new GetFileParameters { CancellationToken = ct });

            if (!resp.IsSuccessful)
            {
                string err = "Copy: failure - " + resp.Description;
                Log?.Invoke(err);
                return err;
            }

            // 0.5 marks that the response was accepted; the body copy that follows reports no
            // intermediate progress.
            onProgress?.Invoke(0.5);

            await resp.Stream.CopyToAsync(localDst, ct);

            onProgress?.Invoke(1);

            Log?.Invoke("Copy: success");
            
            return null!; // success
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("Copy: cancelled");
            return CANCELLED;
        }
        catch (Exception ex)
        {
            Log?.Invoke($"Copy: exception - {ex}");
            return ex.ToString();
        }
    }

    /// <summary>
    /// Deletes each path in turn and stops at the first failure. Paths already deleted stay
    /// deleted, and an empty collection returns success.
    /// </summary>
    public override async Task<string> Delete(ICollection<string> srcs, CancellationToken ct = default)
    {
        // Count is read outside the try, so a null collection throws to the caller instead of
        // coming back as a message.
        Log?.Invoke($"call Delete for {srcs.Count} paths");

        if (Client is null)
        {
            string errUpload = "Client is not connected";
            Log?.Invoke(errUpload);
            return errUpload;
        }

        try
        {
            foreach (string src in srcs)
            {
                string path = SanitizePath(src);

                var resp = await Client.Delete(path, new DeleteParameters { CancellationToken = ct });

                if (!resp.IsSuccessful)
                {
                    string err = "Delete: failure for " + path + " - " + resp.Description;
                    Log?.Invoke(err);
                    return err;
                }
            }

            Log?.Invoke("Delete: success");

            return null!;
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("Delete: cancelled");
            return CANCELLED;
        }
        catch (Exception ex)
        {
            Log?.Invoke($"Delete: exception - {ex}");
            return ex.ToString();
        }
    }

    /// <summary>
    /// Create a public link to the element at 'src'. Uses Nextcloud's OCS Share API when available,
    /// otherwise returns a direct URL including embedded credentials (not ideal).
    /// </summary>
    public override (string? link, string message) GetLink(string src, TimeSpan duration)
    {
        // The duration argument plays no part in either branch below.
        src = SanitizePath(src);
        Log?.Invoke($"call GetLink for '{src}'");

        if (Client is null)
        {
            string err = "Client is not connected";
            Log?.Invoke(err);
            return (null!, err);
        }

        try
        {
            string link = "???";
            // First, try to create a public share via OCS API (works for Nextcloud).
            if (src.StartsWith($"/remote.php/dav/files/{UserName}/"))
            {
                // GetLink is synchronous, so the async share request is run and blocked on with
                // Wait; its exceptions arrive wrapped in an AggregateException and are handled by
                // the catch below.
                Task.Run(async () =>
                {
                    // With BasePath "remote.php/dav/files/u" and user "u", a src of
                    // "/remote.php/dav/files/u/docs/a.txt" gives the share path "docs/a.txt".
                    link = await GetLinkViaNextcloudApi(src.Split($"/remote.php/dav/files/{UserName}/")[1]);
                    return;
                }).Wait();

                // The raw response body of the share request is returned as the link, without
                // being parsed.
                return (link, null!);
            }


            // Fallback: return a direct WebDAV URL with embedded credentials. This is convenient but not
            // recommended for sharing widely. The caller should handle security appropriately.
            var builder = new UriBuilder(ServerUrl)
            {
                UserName = Uri.EscapeDataString(UserName),
                Password = Uri.EscapeDataString(Password),
                Path = src.StartsWith('/') ? src : "/" + src
            };

            // UriBuilder puts the escaped user name and password in the authority part of the URL.
            link = builder.ToString();

            // The escaped password is replaced with asterisks before logging when it is not empty.
            Log?.Invoke("GetLink: generated link (credentials embedded) - " + (string.IsNullOrEmpty(builder.Password) ? link : link.Replace(builder.Password, "********")));

            return (link, null!);
        }
        catch (Exception ex)
        {
            Log?.Invoke($"GetLink: exception - {ex}");
            return (null!, ex.ToString());
        }
    }

    /// <summary>
    /// Attempts to create a share using the Nextcloud OCS API. Works only for Nextcloud instances.
    /// Returns the body of the server's response.
    /// </summary>
    private async Task<string> GetLinkViaNextcloudApi(string path)
    {
        // The share API takes a plain path, so percent-escapes left by the WebDAV URI are decoded.
        path = System.Web.HttpUtility.UrlDecode(path);

        // A new HttpClient is created for each share request and disposed when the method ends.
        using var client = new System.Net.Http.HttpClient();

        // Basic auth
        string authHeader = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{UserName}:{Password}"));
        // The share request uses the same credentials as WebDAV, sent as a Basic header.
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authHeader);
        client.DefaultRequestHeaders.Add("OCS-APIRequest", "true");

        // Create share: POST /ocs/v2.php/apps/files_sharing/api/v1/shares with form data path, shareType=3 (public), permissions=1 (read)
        var form = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("path", path),
            new KeyValuePair<string, string>("shareType", "3"), // 3 = public link
            new KeyValuePair<string, string>("permissions", "1"),// 1 = read-only
            new KeyValuePair<string, string>("expireDate", DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-dd"))
        });

        // The share expires two days after today's UTC date. The body is returned whatever the
        // status code, so the caller sees the server's own reply, whether it reports success or an
        // error.
        var postResp = await client.PostAsync($"{ServerUrl}/ocs/v2.php/apps/files_sharing/api/v1/shares", form);
        var body = await postResp.Content.ReadAsStringAsync();

        return body!;
    }

    /// <summary>
    /// Creates one collection with MKCOL; parent folders are not created.
    /// </summary>
    public override async Task<string> CreateDirectory(string path, CancellationToken ct = default)
    {
        // The raw path is logged before sanitising so both forms appear in the trace.
        Log?.Invoke("call CreateDirectory for '" + path + "'");

        path = SanitizePath(path);

        Log?.Invoke("CreateDirectory: sanitize path - '" + path + "'");

        if (Client is null)
        {
            string errCreateDir = "Client is not connected";
            Log?.Invoke(errCreateDir);
            return errCreateDir;
        }

        try
        {
            // Uses the same re-slashing as List; no cancellation token is passed to this request.
            var resp = await Client.Mkcol(path.Trim('/') + "/");

            if (!resp.IsSuccessful)
            {
                string err = "CreateDirectory: failure - " + resp.Description;
                Log?.Invoke(err);
                return err;
            }

            Log?.Invoke("CreateDirectory: success");

            return null!; // success
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("CreateDirectory: cancelled");
            return CANCELLED;
        }
        catch (Exception ex)
        {
            Log?.Invoke($"CreateDirectory: exception - {ex}");
            return ex.ToString();
        }
    }

    /// <summary>
    /// Removes a folder with a WebDAV DELETE, which removes its members as well.
    /// </summary>
    public override async Task<string> DeleteDirectory(string path, CancellationToken ct = default)
    {
        Log?.Invoke($"call DeleteDirectory for '{path}'");

        path = SanitizePath(path);

        Log?.Invoke("DeleteDirectory: sanitize path - '" + path + "'");

        if (Client is null)
        {
            string errDeleteDir = "Client is not connected";
            Log?.Invoke(errDeleteDir);
            return errDeleteDir;
        }

        try
        {
            // No cancellation token is passed here, so ct can only act through the catch if the
            // client throws for another reason.
            var resp = await Client.Delete(path.Trim('/') + "/");

            if (!resp.IsSuccessful)
            {
                string err = "DeleteDirectory: failure - " + resp.Description;
                Log?.Invoke(err);
                return err;
            }

            Log?.Invoke("DeleteDirectory: success");

            return null!; // success
        }
        catch (OperationCanceledException)
        {
            Log?.Invoke("DeleteDirectory: cancelled");
            return CANCELLED;
        }
        catch (Exception ex)
        {
            Log?.Invoke($"DeleteDirectory: exception - {ex}");
            return ex.ToString();
        }
    }

    /// <summary>
    /// Maps a caller path into the server tree under BasePath.
    /// </summary>
    private string SanitizePath(string path)
    {
        // Empty or null input maps to the base folder itself, e.g. BasePath "files/u" gives
        // "/files/u".
        if (string.IsNullOrEmpty(path))
                return "/" + BasePath;

        // prefix path with BasePath... and force beginning with '/' to absolute style

        path = (BasePath + '/' + path.Trim()).Replace("//", "/");

        // With BasePath "files/u", the input " docs/a.txt " becomes "/files/u/docs/a.txt". Replace
        // collapses each pair only once, so "///" becomes "//".
        if (!path.StartsWith('/'))
            path = '/' + path;

        return path;
    }
}
