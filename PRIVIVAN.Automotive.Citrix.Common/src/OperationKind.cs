namespace PRIVIVAN.Automotive.Citrix.Common
{
    /// <summary>
    /// The operation a channel buffer carries; its bytes start each buffer, before the XML of its
    /// parameters.
    /// </summary>
    public enum OperationKind
    {
        ListenToPort,
        OpenUrl,
        StopListening,
        HttpRequest,
        HttpResponse,
        OperationAck,
        SelectFolderPath,
        StartWebBrowser
    }
}
