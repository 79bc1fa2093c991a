using System.Collections.Generic;

/// <summary>
/// The list filters kept in AppSettings: for each field of a captured entry, the patterns it may
/// match. FilterMatcher ANDs the fields and ORs the patterns of one field; an empty list places no
/// restriction on its field.
/// </summary>
public sealed class FilterExpression
{
    public List<string> Port { get; set; } = new List<string>();

    public List<string> Host { get; set; } = new List<string>();

    public List<string> Type { get; set; } = new List<string>();

    public List<string> FullURL { get; set; } = new List<string>();

    public List<string> Protocol { get; set; } = new List<string>();
}
