/*
 * One printer: a row of Form1's grid and an entry of printers.json. A toner level that was never
 * read is -1, which the grid shows as "N/A".
 */
namespace PrinterTonerMonitor
{
    public class Printer
    {
        public bool Select { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        public string MAC { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public int BlackLevel { get; set; } = -1;
        public int CyanLevel { get; set; } = -1;
        public int MagentaLevel { get; set; } = -1;
        public int YellowLevel { get; set; } = -1;
        public int LastLevel { get; set; } = -1;
        public DateTime? DateInstalled { get; set; }
        public int WasteTonerLevel { get; set; } = -1;
        public int MonoPageCount { get; set; }
        public int ColorPageCount { get; set; }
    }
}
