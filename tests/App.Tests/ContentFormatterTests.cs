using Xunit;

public class ContentFormatterTests
{
    [Fact]
    public void IndentsJsonAndRejectsOtherBodies()
    {
        Assert.Equal("{\n  \"a\": [\n    1\n  ]\n}", ContentFormatter.FormatJson("{\"a\":[1]}").Replace("\r\n", "\n"));
        Assert.Equal(string.Empty, ContentFormatter.FormatJson(null));
        // The detail pane catches this exception type and shows the body as it is.
        Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => ContentFormatter.FormatJson("<html><body>page</body></html>"));
    }
}
