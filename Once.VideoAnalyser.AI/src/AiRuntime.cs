/*
 * Checks once per process whether ONNX Runtime's native library can be loaded and initialised, and
 * records any failure text in LastError. PreloadAsync starts a single shared background probe, and
 * EnsureAvailable blocks on that same task with a timeout. PinSystemCrt loads the Windows C++
 * runtime DLLs from the system directory, and the probe never calls it, so a caller must run it
 * first for it to affect native loading. All messages go through an optional log callback.
 */
using System.Runtime.InteropServices;
using Microsoft.ML.OnnxRuntime;

namespace Once.VideoAnalyser.AI;

// Loading ONNX Runtime is slow, so it is probed only on demand and only once
// per process.
public static class AiRuntime
{
    /// <summary>
    /// Set to 1 by the first PinSystemCrt call through Interlocked.Exchange, so concurrent first
    /// calls still pin at most once.
    /// </summary>
    static int crtPinned;
    static readonly Lock preloadLock = new();
    /// <summary>
    /// Null until the first PreloadAsync and never replaced, so a probe that failed is not retried
    /// in this process.
    /// </summary>
    static Task<bool>? preload;

    // C++ runtime modules loaded from the system directory before anything
    // native is touched.
    static readonly string[] SystemCrtModules =
    {
        "vcruntime140.dll", "vcruntime140_1.dll",
        "msvcp140.dll", "msvcp140_1.dll", "msvcp140_2.dll",
        "msvcp140_atomic_wait.dll", "concrt140.dll",
    };

    /// <summary>
    /// Empty after a successful probe and the full exception text after a failed one; it is written
    /// from the probe's background thread.
    /// </summary>
    public static string LastError { get; private set; } = string.Empty;

    // Runs once; later calls return at once.
    public static void PinSystemCrt(Action<string>? log = null)
    {
        // The flag is set before the Windows check, so on other systems every later call also
        // returns at once.
        if (Interlocked.Exchange(ref crtPinned, 1) != 0)
            return;

        // The modules exist only on Windows.
        if (!OperatingSystem.IsWindows())
            return;

        var loaded = new List<string>();
        var absent = new List<string>();
        foreach (var name in SystemCrtModules)
        {
            // Each module is loaded by full path and its handle is discarded without being freed,
            // so the module stays loaded for the process.
            if (NativeLibrary.TryLoad(
                    System.IO.Path.Combine(Environment.SystemDirectory, name), out _))
                loaded.Add(name);
            else
                absent.Add(name);
        }
        Report(log, "[AiRuntime] Pinned C++ runtime from " + Environment.SystemDirectory + ": " +
                    string.Join(", ", loaded) +
                    (absent.Count > 0 ? " (not present: " + string.Join(", ", absent) + ")" : string.Empty));
    }

    // Starts the probe on a background task the first time; later calls share
    // the same task.
    public static Task<bool> PreloadAsync(Action<string>? log = null)
    {
        lock (preloadLock)
        {
            // Only the first caller's log is captured; log arguments from later callers are
            // ignored, and EnsureAvailable passes none.
            preload ??= Task.Run(() => Probe(log));
            return preload;
        }
    }

    // Waits for the probe, starting it if needed, and gives up after a minute
    // with false.
    public static bool EnsureAvailable()
    {
        var t = PreloadAsync();
        // On timeout the probe keeps running, so a later call can still get true once it finishes.
        if (!t.Wait(TimeSpan.FromMinutes(1)))
            return false;
        return t.Result;
    }

    static bool Probe(Action<string>? log)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            // Touching the environment singleton and creating SessionOptions both force native
            // calls, so a missing or mismatched library shows up as an exception here rather than
            // later.
            _ = OrtEnv.Instance();
            using var so = new SessionOptions();
            LastError = string.Empty;
            Report(log, $"[AiRuntime] ONNX Runtime loaded in {sw.ElapsedMilliseconds} ms. {DescribeNativeModules()}");
            return true;
        }
        catch (Exception ex)
        {
            LastError = ex.ToString();
            Report(log, $"[AiRuntime] ONNX Runtime unavailable after {sw.ElapsedMilliseconds} ms:\n{LastError}\n{DescribeNativeModules()}");
            return false;
        }
    }

    /// <summary>
    /// Lists the full paths of loaded modules whose names start with the C++ runtime, ONNX Runtime
    /// or DirectML prefixes, sorted case-insensitively; if enumeration throws, it returns a message
    /// instead.
    /// </summary>
    public static string DescribeNativeModules()
    {
        try
        {
            var files = new List<string>();
            using var process = System.Diagnostics.Process.GetCurrentProcess();
            foreach (System.Diagnostics.ProcessModule module in process.Modules)
            {
                var name = module.ModuleName ?? string.Empty;
                if (name.StartsWith("vcruntime", StringComparison.OrdinalIgnoreCase) ||
                    name.StartsWith("msvcp", StringComparison.OrdinalIgnoreCase) ||
                    name.StartsWith("concrt", StringComparison.OrdinalIgnoreCase) ||
                    name.StartsWith("onnxruntime", StringComparison.OrdinalIgnoreCase) ||
                    name.StartsWith("libonnxruntime", StringComparison.OrdinalIgnoreCase) ||
                    name.StartsWith("directml", StringComparison.OrdinalIgnoreCase))
                    files.Add(module.FileName ?? name);
            }
            files.Sort(StringComparer.OrdinalIgnoreCase);
            return "Native AI modules:\n  " + string.Join("\n  ", files);
        }
        catch (Exception ex)
        {
            return "Native AI modules: unavailable (" + ex.Message + ")";
        }
    }

    static void Report(Action<string>? log, string message)
    {
        // Exceptions from the callback are swallowed so that logging cannot turn a successful
        // probe into a failure.
        try { log?.Invoke(message); } catch { }
    }
}
