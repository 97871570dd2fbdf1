/*
 * Stand-in for the Stimulsoft report engine's export settings: the settings sscrep sets; the
 * stand-in's exports write the rendered text whatever they hold.
 */
namespace Stimulsoft.Report.Export
{
    public enum StiPdfAllowEditable { No, Yes }
    public enum StiExcel2007RestrictEditing { No, Yes }
    public enum StiWord2007RestrictEditing { No, Yes }

    public class StiExportSettings
    {
        public float ImageQuality = 0.75f;
        public float ImageResolution = 100;
    }

    public class StiPdfExportSettings : StiExportSettings
    {
        public bool ExportRtfTextAsImage;
        public StiPdfAllowEditable AllowEditable;
    }

    public class StiExcel2007ExportSettings : StiExportSettings
    {
        public bool UseOnePageHeaderAndFooter;
        public bool ExportEachPageToSheet;
        public bool ExportPageBreaks;
        public StiExcel2007RestrictEditing RestrictEditing;
    }

    public class StiWordExportSettings : StiExportSettings
    {
        public bool UsePageHeadersAndFooters;
        public bool RemoveEmptySpaceAtBottom;
        public StiWord2007RestrictEditing RestrictEditing;
    }

    public class StiPowerPointExportSettings : StiExportSettings
    {
    }

    public class StiXpsExportSettings : StiExportSettings
    {
        public bool ExportRtfTextAsImage;
    }
}
