/*
 * Holds a field type and its dimensions together with a TemporalPointMapper of learned
 * correspondences. It serializes to type, width, height and mapper text joined by Separator.
 * Changing either dimension clears the mapper.
 */
using System.Globalization;

namespace Once.VideoAnalyser.AI;

public class FieldMapper
{
    public const string Separator = " ;;fm;; ";

    /// <summary>
    /// Both constructors assign through the properties, so passing 105 by 68 leaves the fresh
    /// mapper alone, while other sizes call RemoveAll on it.
    /// </summary>
    double width = 105;
    double height = 68;

    public string Type = "Football";

    public FieldMapper(string t, double w, double h)
    {
        this.Type = t;
        this.Width = w;
        this.Height = h;
    }

    public FieldMapper(double w, double h)
    {
        this.Width = w;
        this.Height = h;
    }

    public TemporalPointMapper TemporalPointMapper { get; private set; } = new();

    // Changing dimensions drops the learned correspondences; keeping them
    // would project against a size that no longer exists.
    public double Width
    {
        get => width;
        set { if (value != width) { width = value; TemporalPointMapper.RemoveAll(); } }
    }

    public double Height
    {
        get => height;
        set { if (value != height) { height = value; TemporalPointMapper.RemoveAll(); } }
    }

    public string Serialize()
    {
        // The "R" format with the invariant culture writes round-trippable numbers with a dot
        // decimal separator.
        return $"{Type}{Separator}{Width.ToString("R", CultureInfo.InvariantCulture)}{Separator}{Height.ToString("R", CultureInfo.InvariantCulture)}{Separator}{TemporalPointMapper.Serialize()}";
    }

    public IEnumerable<(double xSrc, double ySrc, double xDst, double yDst)> GetPairedPoints(double t)
    {
        return TemporalPointMapper.GetPairedPoints(t);
    }

    /// <summary>
    /// Returns null on any exception, for example fewer than three parts or an unparsable number.
    /// With exactly three parts, the new instance keeps its empty mapper.
    /// </summary>
    public static FieldMapper? Deserialize(string def)
    {
        try
        {
            var parts = def.Split(Separator);
            // Accept dimensions written with a comma decimal separator.
            var w = def.Split(Separator)[1].Replace(",", ".");
            var h = def.Split(Separator)[2].Replace(",", ".");
            var mapper = new FieldMapper(parts[0],
                double.Parse(w, CultureInfo.InvariantCulture),
                double.Parse(h, CultureInfo.InvariantCulture));
            if (parts.Length >= 4)
                mapper.TemporalPointMapper = TemporalPointMapper.Deserialize(def.Split(Separator)[3]);
            return mapper;
        }
        catch
        {
            return null;
        }
    }
}
