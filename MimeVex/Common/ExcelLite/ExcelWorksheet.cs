using System;

namespace MimeVex.Common.ExcelLite {
    /// <summary>
    /// A worksheet, the parent of its ranges.
    /// </summary>
    public class ExcelWorksheet {
    }

    /// <summary>
    /// A cell comment.
    /// </summary>
    public class ExcelComment {
    }

    /// <summary>
    /// The style of a cell or range.
    /// </summary>
    public class CellStyle {
        public bool WrapText { get; set; }
    }

    [Flags]
    public enum MultipleBorders {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8
    }

    public enum LineStyle {
        None,
        Thin
    }
}
