/*
 * Result of the close Z-report call, read from the JSON-RPC result field: the applet version and
 * three unsigned report counters.
 */
namespace CaldaFen
{
    public class CloseZReportResultModel
    {
        public string AppletVersion { get; set; }

        public uint UnsentZReportsCount { get; set; }

        public uint ErrorsCount { get; set; }

        public uint AwaitingToSendZReportsCount { get; set; }
    }
}
