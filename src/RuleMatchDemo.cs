/*
 * Console check that runs one HostRule against several variants of a single address, with and
 * without a scheme, with the default or another port, a different query value and an altered host,
 * and prints each Matches result.
 */
using System;

public sealed class RuleMatchDemo
{
    public static void RunDemo()
    {
        Console.WriteLine("Testing CSS Policy...");
        var hostRule = new HostRule()
        {
            Name = "Block Regex",  Pattern = @".*", IsEnabled = true, IsRegex = false
        };

        string[] urlsToTest = {
            "https://sbx.wsc.avast.com:443/api/v1/submit?utm_medium=update", // Exact match
            "sbx.wsc.avast.com:443/api/v1/submit?utm_medium=update",         // No protocol
            "https://sbx.wsc.avast.com/api/v1/submit?utm_medium=update",     // Default port (443)
            "https://sbx.wsc.avast.com:443/api/v1/submit?utm_medium=other",  // Different query
            "https://sbx.wsc.avast.com:444/api/v1/submit?utm_medium=update", // Different port
            "xsbx.wsc.avast.com:443/api/v1/submit?utm_medium=update"
        };

        Console.WriteLine($"Pattern => {hostRule.Pattern}");
        // Prints the pattern's UTF-8 bytes as dash-separated hex, so hidden or look-alike
        // characters in the pattern become visible.
        Console.WriteLine($"Pattern => {BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(hostRule.Pattern))}");
        Console.WriteLine();
        
        // Test each URL
        foreach (string url in urlsToTest)
        {
            var result = hostRule.Matches(url);
            Console.WriteLine($"Test: {url} => {result}");
        }

        Console.WriteLine();
        Console.WriteLine("Testing URL without path:");
        // A second case tests a pattern made of just a scheme and host, with no path, against an
        // identical input.
        var urlRule = new HostRule() { Name = "URL Test", Pattern = "https://example.com", IsEnabled = true, IsRegex = false };
        var urlResult = urlRule.Matches("https://example.com");
        Console.WriteLine($"URL Test => {urlResult}");
        Console.WriteLine("---------------");
    }
}
