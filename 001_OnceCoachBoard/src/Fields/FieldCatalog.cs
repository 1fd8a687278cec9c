namespace Once.CoachBoard.Fields;

public static class FieldCatalog
{
    /// <summary>
    /// Always returns false with a null definition; callers must handle no catalog entry.
    /// </summary>
    public static bool TryGet(string sportIndex, string sportField, out FieldDefinition definition)
    {
        definition = null;
        return false;
    }
}
