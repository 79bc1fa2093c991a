using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Serilog;

// Out of the build (see README): a response handler of another version of this view model, written
// against a session store and response model (SessionFlow, ResponseData, FindSession) that the
// program's proxy does not have. The handler the proxy calls is OnResponseReceivedAsync in
// CaptureViewModel.Proxy.cs. InitializeProxy, which nothing calls, attaches handlers to a host with
// Initialize and Subscribe; StartProxy in CaptureViewModel.Proxy.cs attaches them and starts the proxy.
public sealed partial class CaptureViewModel
{
    /// <summary>
    /// Initializes the network capture system by preparing the proxy service and attaching
    /// its request and response handlers.
    /// </summary>
    public void InitializeProxy()
    {
        // The service host is initialized and the interface capture is stopped before handlers are
        // attached. Started then shows the actual device state rather than an assumed one.
        GetServiceHost().Initialize();

        NetworkMonitor.StopCapture();
        NetworkMonitor.Started = NetworkMonitor.SelectedNetworkInterface.Device.Started;

        // Handlers are added on every call. Calling this method twice registers each handler
        // twice, unless AddResponseHandler ignores duplicates.
        GetServiceHost().AddResponseHandler(OnResponseReceivedAsync);
        GetServiceHost().AddRequestHandler(OnRequestReceivedAsync);
        GetServiceHost().Subscribe();

        navigationService.Refresh();
        StatusText = StringTable.Get(928547087);
        StatusMessage = string.Empty;
    }

    private async Task OnResponseReceivedAsync(object sender, SessionEventArgs e)
    {
        // Handle null responses gracefully (expired sessions)
        SessionFlow session = GetServiceHost().FindSession(e.HttpClient.Request.Url);
        if (e.HttpClient.Response == null)
        {
            Log.Debug("ResponseReceived: Session {Url} - Response is null (likely expired). Skipping.", e.HttpClient.Request.Url);
            return;
        }

        session.NetworkData.Response = new ResponseData
        {
            StatusCode = e.HttpClient.Response.Status.ToString(),
            HeaderCollection = e.HttpClient.Response.Headers.Select(h => $"{h.Name}: {h.Value}").ToList(),
            BodyCollection = new List<string> { e.HttpClient.Response.Body?.AsString ?? string.Empty }
        };

        // BodyLength is the character count of the raw body string, taken before any
        // decompression. It is null when the response has no body.
        session.NetworkData.Response.BodyLength = e.HttpClient.Response.Body?.AsString?.Length;

        // Add metadata for non-text content types (images, gzip, actual file size)
        try
        {
            var contentTypeHeader = e.HttpClient.Response.Headers?.FirstOrDefault(h =>
                h.Name.Equals(StringTable.Get(92298345), StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;

            bool isTextContent = IsTextContent(contentTypeHeader);

            // Check if body needs decompression first
            string processedBody = null;
            bool wasDecompressed = false;

            // Decompression is tried only for non-text content types. A failure is logged at debug
            // level and the raw body is used instead, so a bad stream never stops the response
            // from being recorded.
            if (!isTextContent && e.HttpClient.Response.Body != null)
            {
                try
                {
                    var decompressedResult = ContentFormatter.Decompress(e.HttpClient.Response.Body, contentTypeHeader);
                    if (decompressedResult.WasDecompressed && decompressedResult.DecompressedBody != null)
                    {
                        processedBody = decompressedResult.DecompressedBody;
                        wasDecompressed = true;
                        Log.Debug("Successfully decompressed response body for {Url}", e.HttpClient.Request.Url);
                    }
                }
                catch (Exception decompressionEx)
                {
                    Log.Debug(decompressionEx, "Failed to decompress response body for {Url}", e.HttpClient.Request.Url);
                }
            }

            // Store the processed body for later use
            if (wasDecompressed && processedBody != null)
            {
                // The compressed form is kept in BodyBeforeDecompression before BodyCollection is
                // replaced, so both forms stay on the response. This happens only when Decompress
                // reports success and returns a body.
                session.NetworkData.Response.BodyBeforeDecompression = session.NetworkData.Response.BodyCollection;
                session.NetworkData.Response.BodyCollection = new List<string> { processedBody };
            }

            var finalBody = processedBody ?? e.HttpClient.Response.Body?.AsString ?? string.Empty;
            double actualFileSize = MediaInspector.GetFileSizeKb(finalBody);
            var fileSizeDisplay = MediaInspector.GetFileSizeDisplay(finalBody);

            Log.Debug(StringTable.Get(92298360), actualFileSize);


            // Only non-text bodies above 100 kB, as measured on the decompressed body when there
            // is one, go through image detection. Smaller binary bodies still get the "Binary
            // content" line below, but never image format or dimensions.
            bool shouldProcessAsImage = !isTextContent && actualFileSize > 100;
            
            if (shouldProcessAsImage)
            {
                try
                {
                    // Detect image type and dimensions
                    var (imageDetected, imageFormat, width, height) = MediaInspector.DetectImage(finalBody);
                    
                    if (imageDetected)
                    {
                        session.NetworkData.Response.ImageFormat = imageFormat;
                        session.NetworkData.Response.ImageWidth = width;
                        session.NetworkData.Response.ImageHeight = height;
                        
                        // Debug log the file size
                        Log.Debug(StringTable.Get(92298355), 
                            actualFileSize, fileSizeDisplay, e.HttpClient.Response.Body?.AsString?.Length ?? 0, e.HttpClient.Request.Url);
                        
                        // Store actual file size in information field
                        session.NetworkData.Information = $"Image size: {fileSizeDisplay} kB, {imageFormat}, {width} x {height}";
                        
                        // Mark as blob type
                        session.NetworkData.Response.ResourceType = StringTable.Get(92211257);
                    }
                    else
                    {
                        session.NetworkData.Information = $"Binary content: {e.HttpClient.Response.ContentType}";
                    }
                }
                catch (Exception imageEx)
                {
                    Log.Debug(imageEx, StringTable.Get(92298370), e.HttpClient.Request.Url);
                    session.NetworkData.Information = $"Binary content: {e.HttpClient.Response.ContentType}";
                }
            }
            else if (!isTextContent)
            {
                session.NetworkData.Information = $"Binary content: {e.HttpClient.Response.ContentType}";
            }
        }
        catch (Exception ex)
        {
            Log.Debug(ex, StringTable.Get(92298402), 
                e.HttpClient.Request.Url);
        }
        
        // The detail panes are refreshed only when the session that just got its response is the
        // one on screen. Other sessions show their data when selected.
        if (SelectedSession == session)
        {
            TextBoxRequest = session.HeaderText;
            TextBoxResponse = session.HeaderText;
            if (session.ResponseBody != null)
            {
                try
                {
                    TextJsonResponse = ContentFormatter.FormatJson(session.ResponseBody);
                }
                catch (JsonException ex)
                {
                    Log.Error(ex, "Invalid JSON found in body.");
                    // If formatting fails, display the original content
                    TextJsonResponse = session.ResponseBody;
                }
            }
        }
    }
}
