/*
 * Starts stubs/licence-server/licence_server.py with python3 on port 0 and takes the address it
 * prints; Dispose kills the process and waits for it.
 */
using System.Diagnostics;

namespace Once.Tests.UserBase;

/// <summary>
/// Runs the licence server stand-in (stubs/licence-server) on a free port of 127.0.0.1.
/// </summary>
public sealed class LicenceServerFixture : IDisposable
{
    private readonly Process server;
    public string Address { get; }

    public LicenceServerFixture()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test binaries' folder until the script is found; if no parent has it,
        // dir becomes null and the next dereference throws.
        while (!File.Exists(Path.Combine(dir!.FullName, "stubs", "licence-server", "licence_server.py")))
            dir = dir.Parent;
        server = Process.Start(new ProcessStartInfo("python3")
        {
            ArgumentList = { Path.Combine(dir.FullName, "stubs", "licence-server", "licence_server.py"), "--port", "0" },
            RedirectStandardOutput = true,
            UseShellExecute = false,
        })!;
        // First line: "listening on http://127.0.0.1:PORT"
        Address = server.StandardOutput.ReadLine()!.Split(' ').Last();
    }

    public void Dispose()
    {
        server.Kill();
        server.WaitForExit();
        server.Dispose();
    }
}
