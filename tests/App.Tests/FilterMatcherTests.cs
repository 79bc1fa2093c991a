using Xunit;

// Whether a pattern matches a value rests on hidden strings (FilterMatcher.ToRegexPattern builds
// the regex from StringTable ids), so only the branches before any pattern is used are tested.
public class FilterMatcherTests
{
    sealed class Record : NetworkData
    {
        public override void Initialize() { }

        public override void Reset() { }
    }

    [Fact]
    public void EmptyListsPassAndAFilledListRejectsAMissingValue()
    {
        var data = new Record { Host = "a.example", Port = 443, Url = "https://a.example/x", Protocol = "https" };

        Assert.True(FilterMatcher.MatchesRequest(data, new FilterExpression()));

        data.ContentType = null;
        Assert.False(FilterMatcher.MatchesRequest(data, new FilterExpression { Type = { "video" } }));
        Assert.False(FilterMatcher.MatchesRequest(data, null));
    }
}
