/*
 * Uploads a video file over HTTP to the server given at construction. GetUploadToken fetches a
 * token using the API-KEY header, Upload or UploadInChunks posts the file under that token, and
 * GetDownloadUrl builds a link from the same token. All requests go through one static HttpClient
 * shared by every instance, so the API-KEY header set while fetching a token stays on it for the
 * uploads that follow. Upload reports progress through ProgressableStreamContent, which wraps the
 * file stream, while UploadInChunks counts bytes itself in totalUploaded and totalFileSize.
 * Failures are logged locally and remotely and become an empty string or false instead of an
 * exception.
 */
using System.Net;
using Once.VideoAnalyser.Infrastructure.Logging;
using System.Net.Http.Headers;

public class ClipShare
{
    private readonly string ServerUrl;
    private readonly string ApiKey;
    public readonly ILogger<ClipShare> Logger;
    /// <summary>
    /// Static, so default headers changed by one instance apply to requests made by every other
    /// instance too.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();

    /// <summary>
    /// Receives a fraction from 0 to 1 and may stay null, since both upload paths invoke it with a
    /// null check.
    /// </summary>
    public Action<double>? OnProgress = null;

    /// <summary>
    /// Updated only by UploadInChunks; Upload reports progress without touching these counters.
    /// </summary>
    private long totalUploaded;
    private long totalFileSize;

    public ClipShare(string apiKey, string serverUrl)
    {
        ApiKey = apiKey;
        ServerUrl = serverUrl;
        Logger = new DefaultLogger<ClipShare>();
        totalUploaded = 0;
        totalFileSize = 0;
    }

    public long TotalUploaded => totalUploaded;
    public long TotalFileSize => totalFileSize;

    public async Task<string> GetUploadToken()
    {
        try
        {
            // Clearing first keeps a repeated call from adding a second API-KEY value to the
            // shared headers.
            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Add("API-KEY", ApiKey);

            var response = await client.GetAsync($"{ServerUrl}/upload");
            response.EnsureSuccessStatusCode();

            var token = await response.Content.ReadAsStringAsync();
            return token;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, ex.Message);
            Logger.LogToRemote("ClipShare.GetUploadTokenError", ex.Message);
        }

        // Reached only after a failure, so callers should treat an empty token as an error.
        return string.Empty;
    }

    public string GetDownloadUrl(string token)
    {
        return $"{ServerUrl}/download/{token}";
    }

    public async Task<bool> Upload(string path, string token)
    {
        try
        {
            using var content = new MultipartFormDataContent();
            using var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);

            // The 4096-byte buffer sets how often progress fires: a 10,000-byte file reports
            // 0.4096, 0.8192 and then 1.0.
            var streamContent = new ProgressableStreamContent(fileStream, 4096, this.OnProgress!)
            {
                Headers = { ContentType = MediaTypeHeaderValue.Parse("video/mp4") }
            };

            content.Add(streamContent, "file", Path.GetFileName(path));

            var response = await client.PostAsync($"{ServerUrl}/upload/{token}", content);
            response.EnsureSuccessStatusCode();

            return true;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, ex.Message);
            Logger.LogToRemote("ClipShare.UploadError", ex.Message);
        }

        return false;
    }

    // 청크 업로드 기능 추가
    public async Task<bool> UploadInChunks(string path, string token, int chunkSize = 5 * 1024 * 1024)// 기본 5MB
    {
        try
        {
            byte[] buffer = new byte[chunkSize];
            int chunkNumber = 0;
            totalUploaded = 0; // 초기화
            // Read before the loop so every fraction has a fixed denominator; an empty file skips
            // the loop and returns true with no progress report.
            totalFileSize = new FileInfo(path).Length;

            using var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            int bytesRead;

            // Example with the 5 MB default and a 12 MB file: three posts named name.part0 to
            // name.part2, carrying 5, 5 and 2 MB and reporting about 0.42, 0.83 and 1.0.
            while ((bytesRead = await fileStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                // Takes only the first bytesRead bytes of the reused buffer, so a short last chunk
                // doesn't resend bytes left over from the previous read.
                using var chunkContent = new ByteArrayContent(buffer, 0, bytesRead);
                chunkContent.Headers.ContentType = MediaTypeHeaderValue.Parse("video/mp4");

                using var content = new MultipartFormDataContent
                {
                    { chunkContent, "chunk", $"{Path.GetFileName(path)}.part{chunkNumber++}" }
                };

                var response = await client.PostAsync($"{ServerUrl}/upload-chunk/{token}", content);
                // A failing chunk throws here and ends the loop; chunks already posted stay sent,
                // and totalUploaded keeps the count reached so far.
                response.EnsureSuccessStatusCode();

                // 업로드된 바이트 수 갱신
                totalUploaded += bytesRead;

                // 진행률 계산 및 이벤트 발생
                double progress = (double)totalUploaded / totalFileSize;
                OnProgress?.Invoke(progress);
            }

            return true;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, ex.Message);
            Logger.LogToRemote("ClipShare.UploadInChunksError", ex.Message);
        }

        return false;
    }
}

/// <summary>
/// Streams an HTTP body from another stream in fixed-size blocks and reports the fraction read
/// after each block.
/// </summary>
public class ProgressableStreamContent : HttpContent
{
    private const int DefaultBufferSize = 4096;
    private readonly Stream content;
    private readonly int bufferSize;
    private readonly Action<double> progress;

    public ProgressableStreamContent(Stream content, int bufferSize, Action<double> progress)
    {
        this.content = content;
        this.bufferSize = bufferSize > 0 ? bufferSize : DefaultBufferSize;
        this.progress = progress;
    }

    protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
    {
        byte[] buffer = new byte[bufferSize];
        // Length needs a seekable stream; TryComputeLength reports the same value, so the request
        // can carry a Content-Length.
        var size = content.Length;
        long uploaded = 0;

        // The source stream is disposed after this one pass, so the same content object can't be
        // serialized again.
        using (content)
        {
            while (true)
            {
                int length = await content.ReadAsync(buffer, 0, buffer.Length);

                if (length <= 0) break;

                uploaded += length;
                // Reported before the block is written, so 1.0 can arrive while the last block is
                // still being sent.
                progress?.Invoke(((double)uploaded / size));

                await stream.WriteAsync(buffer.AsMemory(0, length));
                await stream.FlushAsync();
            }
        }
    }

    protected override bool TryComputeLength(out long length)
    {
        length = content.Length;
        return true;
    }
}
