/*
 * Maps the system_config table onto properties through its Column attributes. An instance not
 * loaded from the table keeps the initializer values: mg/dL, US dates, A4 portrait paper, a
 * SmartGlyc header, an empty footer and a USB printer.
 */
using SQLite;

namespace TalvoDor.SmartGlyc.Models.Database
{
    /// <summary>
    /// The system_config row as the printable export reads it, with the print settings.
    /// </summary>
    [Table("system_config")]
    public class SystemConfigData
    {
        [PrimaryKey, AutoIncrement, Indexed]
        [Column("id")]
        public int Id { get; set; }
        [Column("unit")]
        public string Unit { get; set; } = "mg/dL";
        [Column("date_format")]
        public string DateFormat { get; set; } = "US";
        [Column("default_paper_size")]
        public string DefaultPaperSize { get; set; } = "A4_PORTRAIT";
        [Column("print_top")]
        public string PrintTop { get; set; } = "SmartGlyc";
        [Column("print_bottom")]
        public string PrintBottom { get; set; } = "";
        [Column("printer_conn_type")]
        public string PrinterConnType { get; set; } = "usb";
    }
}
