/*
 * Checks that recent elements are equal when their type and property set match, whatever the
 * property order, interaction count or pin state.
 */
using Once.VideoAnalyser.Database.db;
using Xunit;

namespace Once.Tests.Database;

public class RecentElementTests
{
    /// <summary>
    /// Every property gets DataType "String", so only names and values differ between elements.
    /// </summary>
    private static DBRecentElement Element(string type, int count, bool pinned, params (string name, string value)[] props) => new()
    {
        Type = type,
        InteractionCount = count,
        IsPinned = pinned,
        Properties = props.Select(p => new DBDrawingSymbolProperty { Name = p.name, Value = p.value, DataType = "String" }).ToList(),
    };

    [Fact]
    public void Recent_elements_are_equal_by_type_and_properties_not_by_count_or_pin()
    {
        var a = Element("Arrow", 3, false, ("Color", "red"), ("Width", "2"));

        // The properties are swapped and the count and pin differ, yet the elements stay equal.
        Assert.Equal(a, Element("Arrow", 9, true, ("Width", "2"), ("Color", "red")));
        Assert.NotEqual(a, Element("Line", 3, false, ("Color", "red"), ("Width", "2")));
        Assert.NotEqual(a, Element("Arrow", 3, false, ("Color", "blue"), ("Width", "2")));
        // A subset and a superset of the properties both compare unequal, so matching runs both
        // ways, not by containment.
        Assert.NotEqual(a, Element("Arrow", 3, false, ("Color", "red")));
        Assert.NotEqual(a, Element("Arrow", 3, false, ("Color", "red"), ("Width", "2"), ("Dash", "1")));
    }
}
