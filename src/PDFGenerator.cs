/*
 * Runs the external reader on one file, parses the XML it prints, and draws the values on a single
 * A4 PDF page. GeneratePDFReport does the whole sequence: it starts the process, reads all of its
 * output, parses it and stops on an error element, then lays out the title block and three
 * sections through Header and Line. Those helpers share gfx and y: gfx must be set before either
 * runs, and y is the baseline that each call moves down. y is set to 50 only when the object is
 * built, so a report starts at the top only on a new instance.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;
using System.Xml.XPath;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace MXFReadGUI
{
    /// <summary>
    /// Writes the one-page A4 report of an MXF file. It runs the reader again, as ExecuteMXFRead
    /// does, and prints the window's three sections under the window's own captions.
    /// </summary>
    public class PDFGenerator
    {
        /// <summary>
        /// Unicode encoding lets text outside the single-byte WinAnsi set, such as characters in
        /// file names, be drawn.
        /// </summary>
        private readonly XFont titleFont = new XFont("Arial", 18, XFontStyle.Bold, new XPdfFontOptions(PdfFontEncoding.Unicode));
        private readonly XFont headerFont = new XFont("Arial", 12, XFontStyle.Bold, new XPdfFontOptions(PdfFontEncoding.Unicode));
        private readonly XFont textFont = new XFont("Arial", 10, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
        private XGraphics gfx;
        private double y = 50;

        /// <summary>
        /// Returns false and writes nothing when the reader reports an error. Output that cannot be
        /// read, or that lacks a required element, throws.
        /// </summary>
        public bool GeneratePDFReport(string productVersion, string filename, string pdffilename)
        {
            Process mxfread = new Process();
            // Without ".\": Windows finds it in the working directory, and Mono cannot start a path
            // written with a backslash.
            mxfread.StartInfo.FileName = "mxfread.exe";
            // The quotes keep a path with spaces as one argument.
            mxfread.StartInfo.Arguments = "\"" + filename + "\" -xml";
            // Redirecting standard output requires UseShellExecute to be false.
            mxfread.StartInfo.UseShellExecute = false;
            mxfread.StartInfo.RedirectStandardOutput = true;
            mxfread.StartInfo.CreateNoWindow = true;
            mxfread.Start();
            // Reading to the end before WaitForExit keeps the reader from blocking on a full
            // output pipe.
            string xmlinfo = mxfread.StandardOutput.ReadToEnd();
            mxfread.WaitForExit();
            mxfread.Close();

            // Empty or non-XML output makes Parse throw an XmlException.
            XDocument xdoc = XDocument.Parse(xmlinfo);
            // Returning here, before any PdfDocument exists, means no file is written.
            if (xdoc.XPathSelectElement("mxfread/error") != null)
            {
                return false;
            }
            // A missing element gives null and .Value then throws, so each name passed here must
            // be present; xavcclass alone is checked first.
            string Value(string name) => xdoc.XPathSelectElement("mxfread/" + name).Value;

            PdfDocument document = new PdfDocument();
            PdfPage page = document.AddPage();
            page.Size = PdfSharpCore.PageSize.A4;
            // Header and Line draw through gfx, so it is assigned before their first call.
            gfx = XGraphics.FromPdfPage(page);

            gfx.DrawString("MXFRead Report", titleFont, XBrushes.Black, 40, y);
            y += 24;
            Line("MXFRead GUI " + productVersion, "");
            // Local time, formatted by the current culture.
            Line("Date:", DateTime.Now.ToString());
            Line("File:", filename);

            Header("MXF Info");
            Line("Company:", Value("company"));
            Line("Application:", Value("application"));
            Line("Application Version:", Value("applicationversion"));
            Line("Version:", Value("version"));
            Line("Platform:", Value("platform"));
            Line("Toolkit:", Value("toolkit"));
            Line("Descriptor Type:", Value("descriptortype"));
            Line("Operational Pattern:", Value("mxfop"));
            Line("Resolution:", Value("displaywidth") + "x" + Value("displayheight"));
            Line("Edit Rate:", Value("editratenum") + "/" + Value("editrateden"));
            Line("Scan Type:", Value("scantype"));
            Line("TC Start:", Value("tcstart"));
            Line("Duration:", Value("duration"));
            Line("Essence Coding:", Value("essencecoding"));
            if (xdoc.XPathSelectElement("mxfread/xavcclass") != null)
            {
                Line("XAVC Class:", Value("xavcclass"));
            }

            Header("Color Info");
            Line("", "MXF", "MI");
            Line("Range:", Value("mxfcolorrange"), Value("micolorrange"));
            Line("Primaries:", Value("mxfcolorprimaries"), Value("micolorprimaries"));
            Line("Transfer:", Value("mxfcolortransfer"), Value("micolortransfer"));
            Line("Matrix:", Value("mxfcolormatrix"), Value("micolormatrix"));

            Header("Audio Tracks");
            foreach (XElement el in xdoc.XPathSelectElement("mxfread/audiotracks").Elements("track"))
            {
                // Example: nr 2, type PCM, an empty layout, 2 channels, bit depth 24 and a sample
                // rate of 48000 give "PCM  (2 ch) 24bit 48kHz", while 44100 prints as 44.1.
                // Parsing and printing follow the current culture, and a missing attribute throws.
                Line("Track " + el.Attribute("nr").Value + ":", el.Attribute("type").Value + " " + el.Attribute("layout").Value
                    + " (" + el.Attribute("channels").Value + " ch) " + el.Attribute("bitdepth").Value + "bit "
                    + (float.Parse(el.Attribute("samplerate").Value) / 1000.0f) + "kHz");
            }

            document.Save(pdffilename);
            return true;
        }

        private void Header(string text)
        {
            // Leaves 12 points of space above the heading and 18 points below it before the next
            // line.
            y += 12;
            gfx.DrawString(text, headerFont, XBrushes.Black, 40, y);
            y += 18;
        }

        /// <summary>
        /// Draws up to three columns at x 40, 170 and 350, then moves down 14 points; second
        /// defaults to empty for two-column lines.
        /// </summary>
        private void Line(string caption, string value, string second = "")
        {
            gfx.DrawString(caption, textFont, XBrushes.Black, 40, y);
            gfx.DrawString(value, textFont, XBrushes.Black, 170, y);
            gfx.DrawString(second, textFont, XBrushes.Black, 350, y);
            y += 14;
        }
    }
}
