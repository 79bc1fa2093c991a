/*
 * Holds a ResponseCode kind and an optional label. Two factories build responses of kind Active or
 * Inactive, each with a null label.
 */
#nullable enable
public sealed class ProxyResponse {
    private ResponseCode kind;
    private string? label;
    public ResponseCode GetKind() {
        return kind;
    }
    public void SetKind(ResponseCode value) {
        kind = value;
    }
    public string? GetLabel() {
        return label;
    }
    public void SetLabel(string? value) {
        label = value;
    }
    /// <summary>
    /// Each call returns a new instance, so a caller may change its kind or label without affecting
    /// any other response.
    /// </summary>
    public static ProxyResponse CreateActive() {
        ProxyResponse response = new ProxyResponse();
        response.SetKind(ResponseCode.Active);
        response.SetLabel(null);
        return response;
    }
    public static ProxyResponse CreateInactive() {
        ProxyResponse response = new ProxyResponse();
        response.SetKind(ResponseCode.Inactive);
        response.SetLabel(null);
        return response;
    }
}
