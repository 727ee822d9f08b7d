/*
 * Result of the open Z-report call; it carries only the applet version.
 */
namespace CaldaFen
{
    public class OpenZReportResultModel
    {
        public string AppletVersion { get; set; }
    }
}
