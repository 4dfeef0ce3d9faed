/*
 * Runs GeneratePDFReport end to end with the reader: an MXF sample must yield a one-page PDF
 * holding the expected values, and a file that is not MXF must give false and no PDF.
 */
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using Xunit;

namespace MXFReadGUI.Tests
{
    public class PDFGeneratorTests
    {
        [Fact]
        public void ReportHoldsWhatTheReaderFound()
        {
            string mxf = Path.GetFullPath("Prüfbild.mxf");
            string pdf = Path.GetTempFileName();

            Assert.True(new PDFGenerator().GeneratePDFReport("1.0", mxf, pdf));

            using (PdfDocument document = PdfDocument.Open(pdf))
            {
                // Words are joined with single spaces, so any double space in a drawn line, such
                // as one left by an empty layout, does not affect the match.
                string text = string.Join(" ", document.GetPages().Single().GetWords().Select(w => w.Text));
                Assert.Contains("Prüfbild.mxf", text);
                Assert.Contains("FFmpeg", text);
                Assert.Contains("160x90", text);
                Assert.Contains("25/1", text);
                Assert.Contains("BT.2020", text);
                Assert.Contains("Track 2: PCM (2 ch) 24bit 48kHz", text);
            }
        }

        [Fact]
        public void NoReportForAFileThatIsNotMXF()
        {
            string pdf = Path.Combine(Path.GetTempPath(), "not-mxf-report.pdf");
            // Deleting first makes the later Exists check reflect only this run.
            File.Delete(pdf);

            Assert.False(new PDFGenerator().GeneratePDFReport("1.0", Path.GetFullPath("MXFReadGUI.Tests.dll"), pdf));
            Assert.False(File.Exists(pdf));
        }
    }
}
