namespace Once.CoachBoard.Fields;

public static class FieldCatalog
{
    /// <summary>
    /// Football ("0") with the full-pitch lines ("00") gives <see cref="FootballField.FullPitch"/>;
    /// every other sport or line variant has no catalog entry and returns false with a null definition.
    /// </summary>
    public static bool TryGet(string sportIndex, string sportField, out FieldDefinition definition)
    {
        definition = sportIndex == "0" && sportField == "00" ? FootballField.FullPitch() : null;
        return definition != null;
    }
}
