using System.Xml;
using System.Xml.Serialization;
using Once.VideoAnalyser.Database.db;

namespace Once.VideoAnalyser.DAL;

/// <summary>
/// Reads and writes one action configuration as one XML file (the repository names it {Id}.xml).
/// </summary>
public static class Configuration
{
    private static readonly XmlSerializer Serializer = new(typeof(DBActionConfiguration));

    /// <summary>
    /// With returnNullOnError a file that cannot be read gives null (logged); otherwise the error is thrown.
    /// </summary>
    public static DBActionConfiguration? LoadFromFile(string path, bool returnNullOnError)
    {
        try
        {
            using var stream = File.OpenRead(path);
            return (DBActionConfiguration?)Serializer.Deserialize(stream);
        }
        catch (Exception ex) when (returnNullOnError)
        {
            DatabaseContext.Log?.Invoke("Configuration.LoadFromFile '" + path + "' - FAILURE:\n" + ex.ToString());
            return null;
        }
    }

    /// <summary>
    /// Returns false (logged) if the file cannot be written.
    /// </summary>
    public static bool SaveToFile(string path, DBActionConfiguration configuration)
    {
        try
        {
            using var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, IndentChars = "\t" });
            Serializer.Serialize(writer, configuration);
            return true;
        }
        catch (Exception ex)
        {
            DatabaseContext.Log?.Invoke("Configuration.SaveToFile '" + path + "' - FAILURE:\n" + ex.ToString());
            return false;
        }
    }
}
