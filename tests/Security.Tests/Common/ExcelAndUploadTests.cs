/*
 * Exercises spreadsheet record parsing, formula tokens, a range's wrap-text check and the upload
 * location provider base, all in memory. The private Range and Provider subclasses give the
 * abstract members inert bodies so the base-class logic can be called directly.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using MimeVex.Common;
using MimeVex.Common.Configuration;
using MimeVex.Common.ExcelLite;
using Xunit;

namespace Security.Tests.Common
{
    public class ExcelAndUploadTests
    {
        [Fact]
        public void RecordsAreReadUntilNoWholeRecordIsLeftAndWrittenBack()
        {
            // The records a full parse keeps; they are expected at offsets 0, 6 and 10, and Write
            // must return exactly these bytes.
            byte[] records = { 0x09, 0x08, 2, 0, 0x00, 0x06, 0x42, 0x00, 0, 0, 0x0A, 0x00, 1, 0, 7 };
            // Appended bytes that do not make a whole record, so reading stops before them and
            // they never reach the output.
            byte[] partial = { 0x0A, 0x00, 9, 0, 1 };
            var list = new AbsXLSRecords();
            list.Read(new BinaryReader(new MemoryStream(records.Concat(partial).ToArray())), new IoOperationInfo());
            list.SetRecordAddresses();
            Assert.Equal(new[] { 0, 6, 10 }, list.Cast<AbsXLSRec>().Select(r => r.Address));
            var output = new MemoryStream();
            list.Write(new BinaryWriter(output));
            Assert.Equal(records, output.ToArray());
        }

        [Fact]
        public void FormulaTokensReadAndWriteTheirBytes()
        {
            var array = new ArrayFormulaToken(FormulaTokenCode.Array);
            // Reading starts at offset 1, past the leading byte: the next byte is the column count
            // and the two after it, low byte first, the row count, so 0x02, 0x01 gives 0x0102.
            array.Read(new byte[] { 0x20, 3, 0x02, 0x01 }, 1);
            Assert.Equal(3, array.ColumnsAmount);
            Assert.Equal(0x0102, array.RowsAmount);
            // Only the leading byte is written back, followed by seven zeros, so the counts read
            // above are not serialized.
            Assert.Equal(new byte[] { 0x20, 0, 0, 0, 0, 0, 0, 0 }, array.ConvertToBytes());
            Assert.Equal("#REF", new AreaErr3dFormulaToken(FormulaTokenCode.AreaErr3d).ToString());
        }

        private class Range : AbstractRange
        {
            public Range() : base(new ExcelWorksheet()) { Style = new CellStyle(); }
            public override void SetBorders(MultipleBorders multipleBorders, Color lineColor, LineStyle lineStyle) { }
            public override ExcelComment Comment { get; set; }
            public override string Formula { get; set; }
            public override bool IsStyleDefault { get { return false; } }
            public override CellStyle Style { get; set; }
            public override object Value { get; set; }
        }

        [Fact]
        public void OnlyALineBreakTurnsWrappingOn()
        {
            var range = new Range();
            // A lone '\r' leaves wrapping off and only '\n' turns it on; a later single-line value
            // leaves it on rather than clearing it.
            range.CheckMultiline("one line\r");
            Assert.False(range.Style.WrapText);
            range.CheckMultiline("two\nlines");
            Assert.True(range.Style.WrapText);
            range.CheckMultiline("one line");
            Assert.True(range.Style.WrapText);
        }

        private class Provider : UploadLocationProviderBase
        {
            public Provider(UploadLocationProviderConfiguration configuration) : base(configuration) { }
            public override IUploadLocation GetLocation(UploadedFile file) { return null; }
        }

        [Fact]
        public void TheProviderKeepsItsConfigurationAndResolvesTypeReferences()
        {
            var configuration = new UploadLocationProviderConfiguration();
            Assert.Same(configuration, new Provider(configuration).Configuration);
            // Spaces around the type and assembly names are tolerated, and null, empty or unknown
            // references give null rather than throwing.
            Assert.Equal(typeof(UploadedFile), UploadLocationProviderBase.GetTypeFromReference(" MimeVex.Common.UploadedFile , MimeVex"));
            Assert.Null(UploadLocationProviderBase.GetTypeFromReference(null));
            Assert.Null(UploadLocationProviderBase.GetTypeFromReference(""));
            Assert.Null(UploadLocationProviderBase.GetTypeFromReference("MimeVex.Common.Missing, MimeVex"));
        }
    }
}
