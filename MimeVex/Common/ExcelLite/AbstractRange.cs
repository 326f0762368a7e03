/*
 * Shared base for worksheet ranges: subclasses supply borders, comment, formula, value and style,
 * while the base holds the owning worksheet and turns on wrapping for multiline text.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace MimeVex.Common.ExcelLite {
    public abstract class AbstractRange {

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected AbstractRange(ExcelWorksheet parent) {
            this.parent = parent;
        }

        public abstract void SetBorders(MultipleBorders multipleBorders, Color lineColor, LineStyle lineStyle);
        public abstract ExcelComment Comment { get; set; }        

        public abstract string Formula { get; set; }

        public abstract bool IsStyleDefault { get; }        

        public abstract CellStyle Style { get; set; }

        public abstract object Value { get; set; }

        internal void CheckMultiline(object val) {
            
            string sVal = val as string;
            // Only a string containing a line feed sets WrapText; null and non-string values leave
            // the style alone, and wrapping is never cleared here.
            if(sVal != null && sVal.IndexOf('\n') != -1) {
                Style.WrapText = true;
            }
        }

        private ExcelWorksheet parent;

        internal ExcelWorksheet Parent {
            get { return parent; }
        }
    }
}
