/*
 * An abstract observable model holding one network exchange: address parts, status, HTTP version,
 * header dictionaries, content type, size and description. Subclasses fill and clear it through
 * Initialize and Reset. Only Id raises change notifications; every other property writes straight
 * to its backing field without raising PropertyChanged. ToString renders a labelled multi-line
 * summary of the scalar fields.
 */
using System.Collections.Generic;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;

public abstract partial class NetworkData : ObservableObject
{
    /// <summary>
    /// The toolkit's source generator turns this field into a public Id property that raises
    /// PropertyChanged when the value changes, which is why the class is partial.
    /// </summary>
    [ObservableProperty]
    private int _id;

    /// <summary>
    /// Neither Initialize nor Reset is called by this class, so callers decide when each runs.
    /// </summary>
    public abstract void Initialize();

    public abstract void Reset();

    private string _url = string.Empty;
    public string Url
    {
        get => _url;
        set => _url = value;
    }

    private string _host = string.Empty;
    public string Host
    {
        get => _host;
        set => _host = value;
    }

    private int _port;
    public int Port
    {
        get => _port;
        set => _port = value;
    }

    private string _statusCode = string.Empty;
    public string StatusCode
    {
        get => _statusCode;
        set => _statusCode = value;
    }

    private string _httpVersion = string.Empty;
    public string HttpVersion
    {
        get => _httpVersion;
        set => _httpVersion = value;
    }

    /// <summary>
    /// Overview and both header dictionaries start null, so readers must null-check them before
    /// enumerating.
    /// </summary>
    private IDictionary<string, string>? _overview;
    public IDictionary<string, string>? Overview
    {
        get => _overview;
        set => _overview = value;
    }

    private IDictionary<string, string>? _requestHeaders;
    public IDictionary<string, string>? RequestHeaders
    {
        get => _requestHeaders;
        set => _requestHeaders = value;
    }

    private IDictionary<string, string>? _responseHeaders;
    public IDictionary<string, string>? ResponseHeaders
    {
        get => _responseHeaders;
        set => _responseHeaders = value;
    }

    private string _headerText = string.Empty;
    public string HeaderText
    {
        get => _headerText;
        set => _headerText = value;
    }

    private string _protocol = string.Empty;
    public string Protocol
    {
        get => _protocol;
        set => _protocol = value;
    }
    
    /// <summary>
    /// ContentType defaults to HTML in UTF-8 rather than empty, so a fresh instance already reports
    /// that type.
    /// </summary>
    private string _contentType = "text/html; charset=utf-8";
    public string ContentType
    {
        get => _contentType;
        set => _contentType = value;
    }

    private string _path = string.Empty;
    public string Path
    {
        get => _path;
        set => _path = value;
    }

    private long _size;
    public long Size
    {
        get => _size;
        set => _size = value;
    }

    private string _description = string.Empty;
    public string Description
    {
        get => _description;
        set => _description = value;
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        
        // Only the status line is skipped when empty; the other lines always print, e.g. an unset
        // Port shows "Port:  0". Id, HttpVersion, HeaderText and the dictionaries never appear.
        if (!string.IsNullOrEmpty(StatusCode)) 
            sb.AppendLine($"{StatusCode}");
        
        sb.AppendLine($"URL:  {Url}");
        sb.AppendLine($"Host:  {Host}");
        sb.AppendLine($"Port:  {Port}");
        sb.AppendLine($"Protocol:  {Protocol}");
        sb.AppendLine($"Path:  {Path}");
        sb.AppendLine($"ContentType:  {ContentType}");
        sb.AppendLine($"Size:  {Size}");
        sb.AppendLine($"Description:  {Description}");
        
        return sb.ToString();
    }
}
