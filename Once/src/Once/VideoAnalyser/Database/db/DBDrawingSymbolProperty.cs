namespace Once.VideoAnalyser.Database.db;

/// <summary>
/// One property of a recent drawing element, stored as text with its data type name.
/// </summary>
public class DBDrawingSymbolProperty
{
    public string? Name { get; set; }
    public string? Value { get; set; }
    public string? DataType { get; set; }

    public override bool Equals(object? obj) =>
        obj is DBDrawingSymbolProperty other && Name == other.Name && Value == other.Value && DataType == other.DataType;

    public override int GetHashCode() => HashCode.Combine(Name, Value, DataType);
}
