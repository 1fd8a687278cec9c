/*
 * Wraps a readable stream so that every Read or ReadAsync adds its byte count to a running total
 * and hands the fraction done/total to the callback. Writing and resizing throw, while seeking and
 * the position go straight to the wrapped stream.
 */
namespace StorageInterfaces;

/// <summary>
/// A read-through stream that reports the share of <c>total</c> read so far (0..1) to <c>onProgress</c>.
/// </summary>
public class ProgressStream(Stream inner, long total, Action<double> onProgress) : Stream
{
    private long done;

    public override bool CanRead => inner.CanRead;
    public override bool CanSeek => inner.CanSeek;
    public override bool CanWrite => false;
    public override long Length => inner.Length;
    public override long Position { get => inner.Position; set => inner.Position = value; }
    public override void Flush() => inner.Flush();
    public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    public override int Read(byte[] buffer, int offset, int count) => Report(inner.Read(buffer, offset, count));

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default) => Report(await inner.ReadAsync(buffer, ct));

    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct) => Report(await inner.ReadAsync(buffer.AsMemory(offset, count), ct));

    private int Report(int read)
    {
        done += read;
        // A total of zero or less skips the report, which also avoids dividing by zero. Min caps
        // the fraction, so 1200 bytes read against a total of 1000 report 1.0.
        if (total > 0)
            onProgress?.Invoke(Math.Min(1.0, (double)done / total));
        return read;
    }
}
