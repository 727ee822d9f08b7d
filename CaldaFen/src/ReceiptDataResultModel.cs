/*
 * Base receipt result; DateTime is kept as a string and is not parsed.
 */
namespace CaldaFen
{
    public class ReceiptDataResultModel
    {
        public string TerminalID { get; set; }
        
        public string DateTime { get; set; }

        public string AppletVersion { get; set; }
    }
}
