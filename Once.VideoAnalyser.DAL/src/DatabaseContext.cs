using System.Globalization;
using System.Text.Json;
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Infrastructure.Resources;

namespace Once.VideoAnalyser.DAL;

/// <summary>
/// Shared helpers of the analyser's database: where its folders are, the lock around file writes,
/// the log, and the number and list conversions used by the XML files.
/// </summary>
public static class DatabaseContext
{
    /// <summary>
    /// Writes to the console until the program sets its own log.
    /// </summary>
    public static Action<string>? Log { get; set; } = Console.WriteLine;

    /// <summary>
    /// Serializes reads and writes of the local database files.
    /// </summary>
    public static readonly SemaphoreSlim Lock = new(1, 1);

    /// <summary>
    /// en-US numbers with an empty group separator, so 1234.5 is written as "1234.5" on every machine.
    /// </summary>
    private static readonly NumberFormatInfo NumberFormatInfo = CreateNumberFormatInfo();

    private static NumberFormatInfo CreateNumberFormatInfo()
    {
        var numberFormatInfo = new CultureInfo("en-US").NumberFormat;
        numberFormatInfo.NumberGroupSeparator = "";
        numberFormatInfo.NumberDecimalSeparator = ".";
        return numberFormatInfo;
    }

    /// <summary>
    /// Creates the database directory, so the repositories can make their folders under it.
    /// </summary>
    public static void GlobalInit()
    {
        Directory.CreateDirectory(GetDefaultDatabaseDirectoryPath());
    }

    /// <summary>
    /// The folder "Database" in the data directory; projects, configurations and recentelements hang under it.
    /// </summary>
    public static string GetDefaultDatabaseDirectoryPath()
    {
        return Path.Combine(new ResourceManager().GetDataDirectory(), "Database");
    }

    /// <summary>
    /// The folder of the program, which holds the seed workbooks under Database/&lt;Sport&gt;/.
    /// </summary>
    public static string GetApplicationDirectory()
    {
        return ResourceManager.GetAppDirectory();
    }

    /// <summary>
    /// Is the file locked by another writer? A missing file is not locked.
    /// </summary>
    public static bool IsFileLocked(FileInfo fileInfo)
    {
        if (!fileInfo.Exists)
        {
            return false;
        }

        try
        {
            using FileStream stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            stream.Close();
        }
        catch (IOException ex)
        {
            Log?.Invoke("The file is unavailable because it is still being written to, or being processed by another thread. Error: " + ex.Message);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Written as a JSON array, so any text (commas, spaces, quotes) comes back unchanged from StringToStringList.
    /// </summary>
    public static string StringListToString(List<string> list)
    {
        return JsonSerializer.Serialize(list);
    }

    public static IEnumerable<string> StringToStringList(string value)
    {
        return JsonSerializer.Deserialize<List<string>>(value) ?? [];
    }

    /// <summary>
    /// Converts the nullable double to a string (en-US numbers); null stays null.
    /// </summary>
    public static string? ConvertToString(double? value)
    {
        if (value == null) return null;

        return value.GetValueOrDefault().ToString(NumberFormatInfo);
    }

    /// <summary>
    /// Converts the double array to a string (en-US numbers), the values joined with the delimiter.
    /// </summary>
    public static string ConvertToString(double[] value, string delimiter = " ")
    {
        return string.Join(delimiter, value.Select(a => a.ToString(NumberFormatInfo)));
    }

    /// <summary>
    /// Converts one double to a string (en-US numbers); a single value has nothing to delimit.
    /// </summary>
    public static string ConvertToString(double value, string delimiter)
    {
        return value.ToString(NumberFormatInfo);
    }

    /// <summary>
    /// Reads an analysis file of an older version into the current model: the whole analysis is
    /// loaded, and the loader migrates the legacy drawing types. Returns null if the file is no
    /// analysis or cannot be read.
    /// </summary>
    public static DBVideoAnalysis? ConvertVideoAnalysis(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            var analysis = AnalysisRW.AnalysisRW.Load(stream, true);
            if (analysis != null)
                analysis.FilePath = path;
            return analysis;
        }
        catch (Exception ex)
        {
            Log?.Invoke("DatabaseContext.ConvertVideoAnalysis '" + path + "' - FAILURE:\n" + ex.ToString());
            return null;
        }
    }
}
