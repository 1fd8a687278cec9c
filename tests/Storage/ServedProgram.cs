using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Once.Tests.Storage;

/// <summary>
/// A server program started by the tests on 127.0.0.1, stopped on Dispose. It is given port 0, so the
/// system picks a free port, and it is ready once it prints the address it serves on.
/// </summary>
public class ServedProgram : IDisposable
{
    private readonly Process process;

    public int Port { get; }
    public string Url => $"http://127.0.0.1:{Port}";

    /// <param name="arguments">arguments; "{port}" is replaced by 0</param>
    public ServedProgram(string fileName, params string[] arguments)
    {
        var info = new ProcessStartInfo(fileName) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in arguments)
            info.ArgumentList.Add(a.Replace("{port}", "0"));
        var served = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        void Read(object _, DataReceivedEventArgs e)
        {
            var m = Regex.Match(e.Data ?? "", @"http://127\.0\.0\.1:(\d+)");
            if (m.Success)
                served.TrySetResult(int.Parse(m.Groups[1].Value));
        }
        process = new Process { StartInfo = info, EnableRaisingEvents = true };
        process.OutputDataReceived += Read;
        process.ErrorDataReceived += Read;
        process.Exited += (_, _) => served.TrySetException(new InvalidOperationException($"{fileName} exited"));
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!served.Task.Wait(TimeSpan.FromSeconds(30)))
        {
            Dispose();
            throw new TimeoutException($"{fileName} did not start");
        }
        Port = served.Task.Result;
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill(true);
            process.WaitForExit(5000);
        }
        process.Dispose();
    }
}

/// <summary>
/// S3 endpoint: moto_server with one bucket "once". The SDK is kept off the instance-metadata address while it lives.
/// </summary>
public sealed class S3Server : IDisposable
{
    public const string Bucket = "once";
    private readonly string? metadataDisabled = Environment.GetEnvironmentVariable("AWS_EC2_METADATA_DISABLED");
    private readonly ServedProgram server = new("moto_server", "-H", "127.0.0.1", "-p", "{port}");
    public string Url => server.Url;

    public S3Server()
    {
        Environment.SetEnvironmentVariable("AWS_EC2_METADATA_DISABLED", "true");
        using var http = new HttpClient();
        http.PutAsync($"{Url}/{Bucket}", null).Result.EnsureSuccessStatusCode();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("AWS_EC2_METADATA_DISABLED", metadataDisabled);
        server.Dispose();
    }
}

/// <summary>WebDAV endpoint: rclone serve webdav over a temporary folder, Basic auth user "coach".</summary>
public sealed class WebDavServer : IDisposable
{
    public const string User = "coach";
    public const string Password = "secret";
    public string Root { get; } = Directory.CreateTempSubdirectory("once-dav-").FullName;
    private readonly ServedProgram server;
    public string Url => server.Url;

    public WebDavServer()
    {
        server = new ServedProgram("rclone", "serve", "webdav", "--addr", "127.0.0.1:{port}", "--user", User, "--pass", Password, Root);
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(Root, true);
    }
}
