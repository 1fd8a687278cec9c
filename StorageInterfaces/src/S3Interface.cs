/*
 * Maps a file-style storage interface onto an S3-compatible bucket through the AWS SDK, treating
 * object keys as paths and key prefixes ending in "/" as folders. Connect must run first because
 * it creates the shared client; the error-returning operations check for it and report a message
 * when it is missing. Most public operations join the caller's path to the optional base prefix
 * and then pass it through SanitizeKey. Listings strip the base prefix again, so their keys can be
 * passed back into Move, Delete and the other operations. Failures and cancellation come back as
 * an error string (null means success) instead of as exceptions, except in the public upload
 * helpers and the upload presigned-URL method.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace StorageInterfaces
{
    public class S3Interface : StorageInterface
    {
        private readonly string Name;
        private readonly string Url;
        private readonly string BucketName;
        /// <summary>
        /// Sanitized once at construction; AddBasePrefix and RemoveBasePrefix add a "/" between it
        /// and the key when it lacks one, so "data" and "data/" give the same keys.
        /// </summary>
        private readonly string BasePrefix;
        private readonly string AccessKey;
        private readonly string SecretKey;
        /// <summary>
        /// Optional trace sink; every call goes through "?.", so operations work the same whether
        /// or not SetLog was called.
        /// </summary>
        private Action<string>? Log;

        /// <summary>
        /// Stays null until Connect runs; ListObjectsWithPrefix, the two upload helpers and
        /// GenerateUploadPresignedUrl use it without checking.
        /// </summary>
        private AmazonS3Client S3Client;

        /// <summary>
        /// Only stores settings and makes no network call; the client is built later by Connect.
        /// </summary>
        public S3Interface(string name, string url, string bucket, string prefix, string accessKey, string secretKey)
        {
            Name = name;
            Url = url;
            BucketName = bucket;
            BasePrefix = SanitizeKey(prefix);
            AccessKey = accessKey;
            SecretKey = secretKey;
            // A prefix of only "/" would otherwise put a leading slash on every key, so it is
            // cleared and keys sit at the bucket root.
            if (BasePrefix == "/") { BasePrefix = ""; }
        }

        public override string GetName() { return Name; }

        public override string InfoToShow()
        {
            return $"S3 / {Url} / {BucketName} / {BasePrefix} / {AccessKey}";
        }

        public override void SetLog(Action<string> logfn)
        {
            Log = logfn;
        }

        /// <summary>
        /// Returns null on success, CANCELLED on cancellation, or the exception text, so callers
        /// can show the result directly.
        /// </summary>
        public override async Task<string?> Connect(CancellationToken ct = default)
        {
            Log?.Invoke("call Connect");
            try
            {
                // Path-style addressing puts the bucket in the URL path instead of the host name,
                // so a custom endpoint URL works without per-bucket DNS names.
                var config = new AmazonS3Config { ServiceURL = Url, ForcePathStyle = true };
                // When either key is missing, the client is built without explicit credentials and
                // the SDK resolves them itself.
                if (!string.IsNullOrEmpty(AccessKey) && !string.IsNullOrEmpty(SecretKey))
                {
                    S3Client = new AmazonS3Client(
                        new BasicAWSCredentials(AccessKey, SecretKey),
                        config
                    );
                }
                else
                {
                    S3Client = new AmazonS3Client(config);
                }
                Log?.Invoke("Connect: AmazonS3Client created");

                // A listing under a prefix that matches nothing sends one authenticated request.
                // It checks the endpoint, bucket and credentials without transferring any objects;
                // any failure surfaces as an exception below.
                await ListObjectsWithPrefix("_key-does-not-exist_", ct);
                Log?.Invoke("Connect: success");
                return null;
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Connect: cancelled");
                return CANCELLED;
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Connect: exception - {ex}");
                return ex.ToString();
            }
        }

        /// <summary>
        /// Returns (found, error); a 404 is a plain "not found" with no error, and any other
        /// failure gives false with its text, so callers must check the error before trusting
        /// false.
        /// </summary>
        public override async Task<(bool, string?)> Exists(string? path, CancellationToken ct = default)
        {
            path = SanitizeKey(AddBasePrefix(path));
            Log?.Invoke($"call Exists for '{path}'");

            if (S3Client is null)
            {
                var message = "S3Handler is null";
                Log?.Invoke(message);
                return (false, message);
            }

            try
            {
                // Only the metadata request is sent (no body), so the cost does not depend on
                // object size. A folder counts as existing only if its "/"-ending marker key
                // exists.
                var request = new GetObjectMetadataRequest { BucketName = BucketName, Key = path };
                await S3Client.GetObjectMetadataAsync(request, ct);
                Log?.Invoke("Exists: true");
                return (true, null);
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Exists: cancelled");
                return (false, CANCELLED);
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                Log?.Invoke("Exists: false");
                return (false, null);
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Exists: exception - {ex}");
                return (false, ex.ToString());
            }
        }

        /// <summary>
        /// Returns object properties as strings; a missing object gives the message "File not
        /// found" instead of the raw exception.
        /// </summary>
        public override async Task<(Dictionary<string, string>?, string?)> Propfind(string? path, CancellationToken ct = default)
        {
            Log?.Invoke($"call GetMetaData for '{path}'");
            path = SanitizeKey(AddBasePrefix(path));
            Log?.Invoke($"GetMetaData: sanitize key - '{path}'");

            if (S3Client is null)
            {
                var message = "S3Handler is null";
                Log?.Invoke(message);
                return (null, message);
            }

            try
            {
                var request = new GetObjectMetadataRequest { BucketName = BucketName, Key = path };
                var response = await S3Client.GetObjectMetadataAsync(request, ct);
                // Some values can be null (ETag, checksums, storage class) when the server does
                // not send them; ExpiresAt is "Never" when no expiration is reported.
                var properties = new Dictionary<string, string>
                {
                    { "Name", Path.GetFileName(path) },
                    { "Size", response.ContentLength.ToString() },
                    { "ModifiedAt", response.LastModified.ToString() },
                    { "ContentType", response.Headers.ContentType ?? "application/octet-stream" },
                    { "ETag", response.ETag?.Trim('"') },
                    { "SHA1", response.ChecksumSHA1 },
                    { "SHA256", response.ChecksumSHA256 },
                    { "ExpiresAt", (response.Expiration != null) ? response.Expiration.ExpiryDate.ToUniversalTime().ToString() : "Never" },
                    { "StorageClass", response.StorageClass?.Value },
                };

                // Custom metadata is merged after the built-in entries, so a metadata key with the
                // same name replaces the built-in value.
                foreach (var key in response.Metadata.Keys)
                    properties[key] = response.Metadata[key];

                Log?.Invoke("GetMetaData: success");
                return (properties, null);
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("GetMetaData: cancelled");
                return (null, CANCELLED);
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                Log?.Invoke("GetMetaData: object not found");
                return (null, "File not found");
            }
            catch (Exception ex)
            {
                Log?.Invoke($"GetMetaData: exception - {ex}");
                return (null, ex.ToString());
            }
        }

        /// <summary>
        /// Returns one entry per immediate child of the prefix as (object count, name, size, last
        /// modified). Files have a count of 0, and folders are aggregated from every object below
        /// them.
        /// </summary>
        public override async Task<(List<(int, string, ulong, DateTime)>?, string?)> List(string? prefix, CancellationToken ct = default)
        {
            Log?.Invoke($"call List for '{prefix}'");

            if (S3Client is null)
            {
                string message = "S3Handler is null";
                Log?.Invoke(message);
                return (null, message);
            }

            try
            {
                // A trailing slash keeps "a" from also matching "ab/..."; the root (an empty or
                // null prefix) is listed with no prefix.
                if (string.IsNullOrEmpty(prefix))
                    prefix = "";
                else if (!prefix.EndsWith('/'))
                    prefix += "/";

                // The prefix is relative to the base prefix; returned keys come back relative too,
                // which is why the StartsWith check below can strip the list prefix from them.
                var objects = await ListObjectsWithPrefix(prefix, ct);
                var directoryEntries = new Dictionary<string, (int numFiles, ulong size, DateTime lastModified)>();

                // Example: prefix "docs/" with "docs/a.txt" (10 bytes), "docs/sub/b" (5) and
                // "docs/sub/c" (7) gives (0, "a.txt", 10, t) and (2, "sub", 12, latest of the two
                // times).
                foreach (var (key, size, lastModified) in objects)
                {
                    var key2 = key;
                    if (key2.StartsWith(prefix))
                        key2 = key2[prefix.Length..];
                    // The folder's own marker key ("docs/" in the example) reduces to an empty
                    // name and is skipped.
                    if (string.IsNullOrEmpty(key2))
                        continue;

                    if (!key2.Contains('/'))
                    {
                        directoryEntries[key2] = (0, size, lastModified);
                    }
                    else
                    {
                        // Only the first segment is kept, so objects nested deeper than one level
                        // still count toward their top-level folder under this prefix.
                        var directoryName = key2.Split('/')[0];

                        if (directoryEntries.TryGetValue(directoryName, out var val))
                            directoryEntries[directoryName] = (val.numFiles + 1, val.size + size, lastModified > val.lastModified ? lastModified : val.lastModified);
                        else
                            directoryEntries[directoryName] = (1, size, lastModified);
                    }
                }

                // Order follows the dictionary enumeration, not key order.
                var entries = directoryEntries.Select(kvp => (kvp.Value.numFiles, kvp.Key, kvp.Value.size, kvp.Value.lastModified)).ToList();
                Log?.Invoke("List: success");
                return (entries, null);
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("List: cancelled");
                return (null, CANCELLED);
            }
            catch (Exception ex)
            {
                Log?.Invoke($"List: exception - {ex}");
                return (null, ex.ToString());
            }
        }

        /// <summary>
        /// Pages through every object whose full key starts with base prefix + prefix and returns
        /// keys with the base prefix removed. The prefix is not sanitized here.
        /// </summary>
        public async Task<List<(string, ulong, DateTime)>> ListObjectsWithPrefix(string? prefix, CancellationToken ct = default)
        {
            var objects = new List<(string, ulong, DateTime)>();
            // A null or empty prefix lists everything under the base prefix.
            string? fullPrefix = AddBasePrefix(prefix);

            var request = new ListObjectsV2Request
            {
                BucketName = BucketName,
                Prefix = fullPrefix
            };

            ListObjectsV2Response response;
            do
            {
                response = await S3Client.ListObjectsV2Async(request, ct);
                // AWSSDK 4 leaves S3Objects null when a page has no keys.
                foreach (var obj in response.S3Objects ?? [])
                {
                    var key = RemoveBasePrefix(obj.Key);
                    // An object whose key equals the base prefix with its slash reduces to "" and
                    // is dropped, so the root marker never appears as an entry.
                    if (key.Length > 0)
                        objects.Add((key, (ulong)obj.Size!.Value, obj.LastModified!.Value));
                }
                // Each response carries the token for the next page; the loop ends once a page
                // reports that it is not truncated.
                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated == true);

            return objects;
        }

        /// <summary>
        /// Moves either a single object or everything under a folder prefix. Progress goes from 0
        /// to 1.0, and the result is null, CANCELLED or an error text.
        /// </summary>
        public override async Task<string?> Move(string src, string dst, Action<double> onProgress, CancellationToken ct = default)
        {
            Log?.Invoke($"call Move '{src}' -> '{dst}'");
            src = SanitizeKey(AddBasePrefix(src));
            dst = SanitizeKey(AddBasePrefix(dst));
            Log?.Invoke($"Move: sanitized keys - '{src}' -> '{dst}'");
            // Names that sanitize to the same key already name the destination: copying the
            // object onto itself and deleting the source would lose it.
            if (src == dst)
            {
                onProgress(1.0);
                return null;
            }

            if (S3Client is null)
            {
                var message = "S3Handler is null";
                Log?.Invoke(message);
                return message;
            }

            try
            {
                // A folder is only a key prefix, so each object below it is moved on its own.
                string srcDir = RemoveBasePrefix(src) + "/", dstDir = RemoveBasePrefix(dst) + "/";
                var below = await ListObjectsWithPrefix(srcDir, ct);
                foreach (var (key, _, _) in below)
                {
                    var err = await Move(key, dstDir + key[srcDir.Length..], _ => { }, ct);
                    // The first failure stops the loop; objects already moved stay at the
                    // destination.
                    if (err != null)
                        return err;
                }
                // If nothing lay below the prefix, src is treated as a single object and the
                // multipart copy below runs.
                if (below.Count > 0)
                {
                    onProgress(1.0);
                    return null;
                }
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

            // The server-side copy uses a multipart upload so that objects larger than a single
            // copy request allows can still be moved; no data passes through this process.
            string uploadId;
            try
            {
                var initiateRequest = new InitiateMultipartUploadRequest { BucketName = BucketName, Key = dst };
                var initResponse = await S3Client.InitiateMultipartUploadAsync(initiateRequest, ct);
                uploadId = initResponse.UploadId;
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
            Log?.Invoke("Move: InitiateMultipartUploadRequest completed");

            try
            {
                var metadataResponse = await S3Client.GetObjectMetadataAsync(BucketName, src, ct);
                long objectSize = metadataResponse.ContentLength;
                var partETags = new List<PartETag>();
                Log?.Invoke($"Move: src object size - {objectSize}");

                // 512 MiB ranges. Example: a 1.2 GiB object gives three parts, [0, 512Mi-1],
                // [512Mi, 1Gi-1] and [1Gi, size-1]. Progress is reported before each part as 0,
                // about 0.42 and about 0.83, then 1.0 at the end.
                long chunkSize = 512L * 1024 * 1024;
                for (long position = 0; position < objectSize; position += chunkSize)
                {
                    onProgress(1.0 * position / objectSize);
                    var copyRequest = new CopyPartRequest
                    {
                        DestinationBucket = BucketName,
                        DestinationKey = dst,
                        SourceBucket = BucketName,
                        SourceKey = src,
                        UploadId = uploadId,
                        FirstByte = position,
                        LastByte = Math.Min(position + chunkSize - 1, objectSize - 1),
                        PartNumber = partETags.Count + 1
                    };
                    var copyResponse = await S3Client.CopyPartAsync(copyRequest, ct);
                    // Parts are numbered from 1 in the order copied, and the completion request
                    // needs each number paired with its ETag.
                    partETags.Add(new PartETag(copyResponse.PartNumber!.Value, copyResponse.ETag));
                }

                var completeRequest = new CompleteMultipartUploadRequest
                {
                    BucketName = BucketName,
                    Key = dst,
                    UploadId = uploadId,
                    PartETags = partETags
                };

                Log?.Invoke($"Move: call CompleteMultipartUploadAsync for {partETags.Count} parts");
                if (partETags.Count == 0)
                {
                    // An empty object gives no part, and a multipart upload cannot complete without one.
                    await S3Client.AbortMultipartUploadAsync(BucketName, dst, uploadId, ct);
                    await S3Client.CopyObjectAsync(BucketName, src, BucketName, dst, ct);
                }
                else
                    await S3Client.CompleteMultipartUploadAsync(completeRequest, ct);
                Log?.Invoke("Move: CompleteMultipartUploadAsync completed");

                Log?.Invoke($"Move: call delete source object");
                // The source is deleted only after the destination is complete, so a failure
                // before this point leaves the source intact.
                await S3Client.DeleteObjectAsync(BucketName, src, ct);

                onProgress(1.0);
                Log?.Invoke("Move: success");
                return null;
            }
            catch (Exception ex)
            {
                var message = ex is OperationCanceledException ? CANCELLED : ex.ToString();
                try
                {
                    // No cancellation token is passed, so the abort still runs after a
                    // cancellation and the partial upload's parts are discarded. An abort failure
                    // is appended to the message instead of hiding the first error.
                    await S3Client.AbortMultipartUploadAsync(BucketName, dst, uploadId);
                    Log?.Invoke("Move: AbortMultipartUploadAsync");
                }
                catch (Exception ex2)
                {
                    message += "\n\nFailure with AbortMultipartUploadAsync: " + ex2.ToString();
                }
                Log?.Invoke("Move: exception - " + message);
                return message;
            }
        }

        /// <summary>
        /// Uploads a local stream to dst; the stream must report a Length, which picks between a
        /// single request and a multipart upload.
        /// </summary>
        public override async Task<string?> Copy(Stream localSrc, string dst, Action<double> onProgress, CancellationToken ct = default)
        {
            Log?.Invoke("call Copy");

            if (S3Client is null)
            {
                var message = "S3Handler is null";
                Log?.Invoke(message);
                return message;
            }

            try
            {
                // 5242880 bytes is 5 MiB. A stream of exactly 5 MiB or less goes in one PutObject;
                // anything larger goes in 5 MiB parts.
                if (localSrc.Length > 5242880)
                {
                    // the value of partSize must be between 5 MiB to 5GiB
                    await MultipartUploadFile(localSrc, dst, onProgress, 5242880, ct);
                }
                else
                {
                    // dst is passed unsanitized here; the helper joins the base prefix and
                    // sanitizes it.
                    await SinglepartUploadFile(localSrc, dst, onProgress, ct);
                }
                Log?.Invoke("Copy: success");
                return null;
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Copy: cancelled");
                return CANCELLED;
            }
            catch (Exception ex)
            {
                Log?.Invoke("Copy: exception - " + ex.ToString());
                return ex.ToString();
            }
        }

        /// <summary>
        /// Sends the whole stream in one PutObject request; exceptions propagate to the caller
        /// instead of becoming an error string.
        /// </summary>
        public async Task SinglepartUploadFile(Stream localSrc, string objectKey, Action<double>? onProgress = null, CancellationToken ct = default)
        {
            Log?.Invoke($"SinglepartUploadFile: {localSrc} -> {objectKey}");
            string key = SanitizeKey(AddBasePrefix(objectKey));
            Log?.Invoke($"SinglepartUploadFile: sanitized keys - {localSrc} -> {objectKey}");
            var request = new PutObjectRequest { BucketName = BucketName, Key = key, InputStream = localSrc };
            if (onProgress != null)
            {
                // The SDK raises transfer events while sending, and each one is turned into a
                // fraction of the total bytes.
                request.StreamTransferProgress += (_, args) =>
                {
                    double progress = (double)args.TransferredBytes / args.TotalBytes;
                    onProgress(progress);
                };
            }
            await S3Client.PutObjectAsync(request, ct);
            Log?.Invoke("SinglepartUploadFile: success");
        }

        /// <summary>
        /// Uploads the stream as numbered parts and completes the upload. On any failure it aborts
        /// the upload and rethrows, so the caller sees the original exception.
        /// </summary>
        public async Task MultipartUploadFile(Stream localSrc, string objectKey, Action<double>? onProgress = null, int partSize = 5 * 1024 * 1024, CancellationToken ct = default)
        {
            Log?.Invoke($"MultipartUploadFile: {localSrc} -> {objectKey}");
            string fullKey = SanitizeKey(AddBasePrefix(objectKey));
            Log?.Invoke($"MultipartUploadFile: sanitize key - {localSrc} -> {objectKey}");

            string uploadId;
            try
            {
                var initiateRequest = new InitiateMultipartUploadRequest { BucketName = BucketName, Key = fullKey };
                InitiateMultipartUploadResponse initResponse = await S3Client.InitiateMultipartUploadAsync(initiateRequest, ct);
                uploadId = initResponse.UploadId;
            }
            catch
            {
                throw;
            }
            Log?.Invoke("MultipartUploadFile: UploadId - " + uploadId);

            try
            {
                // upload parts
                var partETags = new List<PartETag>();
                int partNumber = 1;
                long totalBytesRead = 0;
                // One buffer is reused for every part. This works because each part upload is
                // awaited before the next read overwrites the buffer.
                byte[] buffer = new byte[partSize];

                int bytesRead;
                // Each read's bytes become one part. Example: a 12 MiB stream read in full 5 MiB
                // chunks gives parts of 5, 5 and 2 MiB, with progress about 0.42, 0.83 and 1.0.
                while ((bytesRead = await localSrc.ReadAsync(buffer.AsMemory(0, partSize), ct)) > 0)
                {
                    var uploadRequest = new UploadPartRequest
                    {
                        BucketName = BucketName,
                        Key = fullKey,
                        UploadId = uploadId,
                        PartNumber = partNumber,
                        InputStream = new MemoryStream(buffer, 0, bytesRead),
                        PartSize = bytesRead
                    };

                    UploadPartResponse uploadResponse = await S3Client.UploadPartAsync(uploadRequest, ct);
                    partETags.Add(new PartETag(partNumber, uploadResponse.ETag));

                    totalBytesRead += bytesRead;
                    onProgress?.Invoke((double)totalBytesRead / localSrc.Length);
                    partNumber++;
                }
                Log?.Invoke($"MultipartUploadFile: {partETags.Count} parts uploaded");

                var compRequest = new CompleteMultipartUploadRequest
                {
                    BucketName = BucketName,
                    Key = fullKey,
                    UploadId = uploadId,
                    PartETags = partETags
                };

                Log?.Invoke($"MultipartUploadFile: call CompleteMultipartUploadAsync");
                await S3Client.CompleteMultipartUploadAsync(compRequest, ct);
                Log?.Invoke($"MultipartUploadFile: CompleteMultipartUploadAsync completed");
            }
            catch
            {
                Log?.Invoke($"MultipartUploadFile: call AbortMultipartUploadAsync due to exception");
                // No cancellation token is passed, so the abort still runs when the upload was
                // cancelled.
                await S3Client.AbortMultipartUploadAsync(BucketName, fullKey, uploadId);
                Log?.Invoke("MultipartUploadFile: AbortMultipartUploadAsync completed");
                throw;
            }
        }

        /// <summary>
        /// Downloads an object into a caller-owned stream, which is written but neither flushed nor
        /// disposed here.
        /// </summary>
        public override async Task<string?> Copy(string objectKey, Stream localDst, Action<double>? onProgress = null, CancellationToken ct = default)
        {
            Log?.Invoke($"call Copy: {objectKey} -> {localDst}");
            var key = AddBasePrefix(SanitizeKey(objectKey));
            Log?.Invoke($"Copy: sanitize key - {key} -> {localDst}");

            if (S3Client is null)
            {
                var message = "S3Handler is null";
                Log?.Invoke(message);
                return message;
            }

            try
            {
                var request = new GetObjectRequest { BucketName = BucketName, Key = key };
                Log?.Invoke("Download: call GetObjectAsync");
                // The response and its stream are disposed when the method returns, releasing the
                // connection.
                using var response = await S3Client.GetObjectAsync(request, ct);
                Log?.Invoke("Download: GetObjectAsync completed");
                long totalBytes = response.ContentLength;
                long transferredBytes = 0L;
                Log?.Invoke($"Download: proceeding to read {totalBytes} bytes from GetObjectResponse.ResponseStream");
                using var responseStream = response.ResponseStream;

                // Copies in 1 MiB chunks, so memory use does not grow with object size.
                var buffer = new byte[1048576]; // 1 MB
                int bytesRead;
                while ((bytesRead = await responseStream.ReadAsync(buffer, ct)) > 0)
                {
                    await localDst.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
                    transferredBytes += bytesRead;
                    // Progress is skipped when the reported length is 0, which avoids dividing by
                    // zero for empty objects.
                    if (onProgress is not null && totalBytes > 0)
                    {
                        double progress = (double)transferredBytes / totalBytes;
                        onProgress(progress);
                    }
                }
                Log?.Invoke($"Copy: success ({totalBytes} bytes transferred)");
                return null;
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
        /// Builds a time-limited download URL by signing the request locally. It returns (url,
        /// null) or (null, error).
        /// </summary>
        public override (string?, string?) GetLink(string objectKey, TimeSpan duration)
        {
            if (S3Client is null)
            {
                var message = "S3Handler is null";
                Log?.Invoke(message);
                return (null, message);
            }

            Log?.Invoke("call GetLink: " + objectKey);
            var path = AddBasePrefix(SanitizeKey(objectKey));
            Log?.Invoke("GetLink: sanitize - " + path);

            try
            {
                var request = new GetPreSignedUrlRequest
                {
                    BucketName = BucketName,
                    Key = path,
                    Expires = DateTime.UtcNow.Add(duration),
                    Verb = HttpVerb.GET,
                    // The SDK writes https unless told, even for an http:// endpoint.
                    Protocol = Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? Protocol.HTTP : Protocol.HTTPS,
                };
                var url = S3Client.GetPreSignedURL(request);
                Log?.Invoke("GetLink: url - " + url);
                return (url, null);
            }
            catch (Exception ex)
            {
                Log?.Invoke($"GetLink: exception - {ex}");
                return (null, ex.ToString());
            }
        }

        /// <summary>
        /// Builds a presigned PUT URL through which the object at key can be uploaded until the
        /// expiry; exceptions propagate to the caller.
        /// </summary>
        public string GenerateUploadPresignedUrl(string objectKey, TimeSpan duration)
        {
            var key = AddBasePrefix(SanitizeKey(objectKey));

            var request = new GetPreSignedUrlRequest
            {
                BucketName = BucketName,
                Key = key,
                Expires = DateTime.UtcNow.Add(duration),
                Verb = HttpVerb.PUT,
            };
            return S3Client.GetPreSignedURL(request);
        }

        /// <summary>
        /// Deletes one object. An empty collection succeeds with no request; more than one path
        /// returns a message and deletes nothing.
        /// </summary>
        public override async Task<string?> Delete(ICollection<string> paths, CancellationToken ct = default)
        {
            if (S3Client is null)
            {
                string message = "S3Handler is null";
                Log?.Invoke(message);
                return message;
            }

            Log?.Invoke($"call Delete for {paths.Count} paths");

            try
            {
                if (paths.Count == 0)
                {
                    Log?.Invoke("Delete: success");
                    return null;
                }
                if (paths.Count > 1)
                {
                    string message = $"S3Handler.Delete not implemented for paths.Count > 1";
                    Log?.Invoke("Delete: " + message);
                    return message;
                }

                // Only the first element is used, given the count checks above.
                var path = AddBasePrefix(SanitizeKey(paths.First()));
                var request = new DeleteObjectRequest
                {
                    BucketName = BucketName,
                    Key = path
                };

                await S3Client.DeleteObjectAsync(request, ct);
                Log?.Invoke("Delete: success");
                return null;
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Delete: cancelled");
                return CANCELLED;
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Delete: exception {ex}");
                return ex.ToString();
            }
        }

        /// <summary>
        /// Creates a folder as an empty object whose key ends in "/", with a directory content
        /// type. Nothing is written when the marker already exists.
        /// </summary>
        public override async Task<string?> CreateDirectory(string path, CancellationToken ct = default)
        {
            Log?.Invoke($"call CreateDirectory for '{path}'");
            path = AddBasePrefix(path);
            path = SanitizeKey(path);
            Log?.Invoke($"CreateDirectory: sanitized key - '{path}'");

            if (S3Client is null)
            {
                var message = "S3Handler is not connected";
                Log?.Invoke(message);
                return message;
            }

            try
            {
                // Example: base prefix "data", path "docs" → "data/docs/"; Exists then gets
                // "docs/" and adds the base prefix back. Sanitizing again leaves the key
                // unchanged.
                if (!path.EndsWith('/'))
                    path += "/";

                bool exists;
                string? error;
                (exists, error) = await Exists(RemoveBasePrefix(path), ct);
                // A failed existence check is returned as is, and no marker is written.
                if (!string.IsNullOrEmpty(error))
                {
                    Log?.Invoke($"CreateDirectory: exists check failed - {error}");
                    return error;
                }
                if (exists)
                {
                    Log?.Invoke($"CreateDirectory: directory already exists");
                    return null;
                }

                var putRequest = new PutObjectRequest
                {
                    BucketName = BucketName,
                    Key = path,
                    ContentBody = string.Empty,
                    ContentType = "application/x-directory"
                };
                await S3Client.PutObjectAsync(putRequest, ct);
                Log?.Invoke("CreateDirectory: success");
                return null;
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
        /// Removes every object whose key starts with the folder prefix, including nested objects
        /// and the folder's own marker.
        /// </summary>
        public override async Task<string?> DeleteDirectory(string path, CancellationToken ct = default)
        {
            Log?.Invoke($"call DeleteDirectory for '{path}'");
            path = AddBasePrefix(path);
            path = SanitizeKey(path);
            Log?.Invoke($"DeleteDirectory: sanitized key - '{path}'");

            if (S3Client is null)
            {
                var message = "S3Handler is not connected";
                Log?.Invoke(message);
                return message;
            }

            try
            {
                // Without the trailing slash, a folder "a" would also match keys under "ab/".
                if (!path.EndsWith('/'))
                    path += "/";

                var objects = await ListObjectsWithPrefix(RemoveBasePrefix(path), ct);
                // Delete takes one path at a time.
                foreach (var o in objects)
                {
                    // Stops at the first failure; objects already deleted stay deleted. A folder
                    // with no objects succeeds with nothing to do.
                    var err = await Delete(new List<string>([o.Item1]), ct);
                    if (err != null)
                        return err;
                }
                Log?.Invoke("DeleteDirectory: success");
                return null;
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
        /// Joins the base prefix and a relative key with one "/". Example: "data" + "x/y" →
        /// "data/x/y". A null or empty key gives just the prefix, with no slash; with no base
        /// prefix the key is returned unchanged, or "" for null.
        /// </summary>
        private string AddBasePrefix(string? key)
        {
            string prefix = BasePrefix;
            if (string.IsNullOrEmpty(prefix))
                return key ?? "";
            if (string.IsNullOrEmpty(key))
                return prefix;
            if (!prefix.EndsWith('/'))
                prefix += "/";
            return prefix + key;
        }

        /// <summary>
        /// Strips base prefix + "/" when present; keys outside the base prefix, or equal to it
        /// without the slash, are returned unchanged.
        /// </summary>
        private string RemoveBasePrefix(string fullKey)
        {
            string prefix = BasePrefix;
            if (string.IsNullOrEmpty(prefix))
                return fullKey;
            if (!prefix.EndsWith('/')) prefix += "/";
            if (fullKey.StartsWith(prefix))
                return fullKey[prefix.Length..];
            return fullKey;
        }

        /// <summary>
        /// Null and empty keys are returned as given. Replacement is per UTF-16 unit, so a
        /// character outside the basic plane becomes two underscores.
        /// </summary>
        public static string? SanitizeKey(string? objectKey)
        {
            if (string.IsNullOrEmpty(objectKey))
                return objectKey;

            // Replace any character that is not allowed with an underscore
            string pattern = @"[^a-zA-Z0-9\-_\./]";
            // After replacement every character is ASCII, so the UTF-8 byte count equals the
            // character count and the 1024-byte cut keeps the first 1024 characters.
            string sanitizedKey = Regex.Replace(objectKey, pattern, "_");

            // Truncate the sanitized key if it exceeds 1024 bytes
            var byteCount = System.Text.Encoding.UTF8.GetBytes(sanitizedKey).Length;
            if (byteCount > 1024)
                sanitizedKey = TruncateToByteLength(sanitizedKey, 1024);

            return sanitizedKey;
        }

        /// <summary>
        /// Cuts a string to at most maxBytes of UTF-8 without leaving a split multibyte character
        /// at the end.
        /// </summary>
        private static string TruncateToByteLength(string input, int maxBytes)
        {
            var bytes = Encoding.UTF8.GetBytes(input);
            if (bytes.Length <= maxBytes)
                return input;

            var truncatedBytes = new byte[maxBytes];
            Array.Copy(bytes, truncatedBytes, maxBytes);

            // Decode back to a string to ensure valid UTF-8 truncation
            var truncated = Encoding.UTF8.GetString(truncatedBytes);

            // If truncation cuts off inside a multibyte character, adjust to the last complete character
            while (truncated.EndsWith('\uFFFD')) // Unicode replacement character indicates broken UTF-8
            {
                // A trailing partial sequence decodes to one or more U+FFFD characters, which are
                // dropped one at a time until the string ends on a whole character.
                truncated = truncated.Substring(0, truncated.Length - 1);
            }

            return truncated;
        }
    }
}
