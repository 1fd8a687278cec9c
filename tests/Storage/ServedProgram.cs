using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Once.Tests.Storage;

/// <summary>
/// A server program started by the tests on 127.0.0.1 at a free port, stopped on Dispose.
/// </summary>
public class ServedProgram : IDisposable
{
    private readonly Process process;

    public int Port { get; }
    public string Url => $"http://127.0.0.1:{Port}";

    /// <param name="arguments">arguments; "{port}" is replaced by the chosen port</param>
    public ServedProgram(string fileName, params string[] arguments)
    {
        Port = FreePort();
        var info = new ProcessStartInfo(fileName) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in arguments)
            info.ArgumentList.Add(a.Replace("{port}", Port.ToString()));
        process = Process.Start(info)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        var until = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            if (process.HasExited)
                throw new InvalidOperationException($"{fileName} exited with {process.ExitCode}");
            try
            {
                using var probe = new TcpClient();
                probe.Connect(IPAddress.Loopback, Port);
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < until)
            {
                Thread.Sleep(100);
            }
        }
    }

    private static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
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
