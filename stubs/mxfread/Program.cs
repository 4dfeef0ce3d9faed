// Stand-in for mxfread.exe, the external MXF reader that MXFRead GUI runs and this repository does
// not have. It hands the reading on to MediaInfo ("mediainfo --Output=XML", Debian's package
// mediainfo, or the MediaInfo command line on PATH) and prints, for "mxfread.exe <file> -xml", the
// XML that the GUI reads: <mxfread> with one element a value, or <mxfread><error>...</error></mxfread>.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MXFRead
{
    public static class Program
    {
        private static readonly XNamespace mi = "https://mediaarea.net/mediainfo";

        public static void Main(string[] args)
        {
            string filename = args.Length > 0 ? args[0] : "";
            XDocument info = new XDocument(new XElement(mi + "MediaInfo"));
            if (File.Exists(filename))
            {
                Process mediainfo = new Process();
                mediainfo.StartInfo.FileName = "mediainfo";
                mediainfo.StartInfo.Arguments = "--Output=XML \"" + filename + "\"";
                mediainfo.StartInfo.UseShellExecute = false;
                mediainfo.StartInfo.RedirectStandardOutput = true;
                mediainfo.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                mediainfo.Start();
                info = XDocument.Parse(mediainfo.StandardOutput.ReadToEnd());
                mediainfo.WaitForExit();
            }

            XElement general = Track(info, "General");
            if (Field(general, "Format") != "MXF")
            {
                Console.WriteLine(new XElement("mxfread", new XElement("error", "No MXF file found at " + filename)));
                return;
            }

            XElement video = Track(info, "Video");
            string commercial = Field(video, "Format_Commercial_IfAny");
            Console.WriteLine(new XElement("mxfread",
                new XElement("company", Field(general, "Encoded_Application_CompanyName")),
                new XElement("application", Field(general, "Encoded_Application_Name")),
                new XElement("applicationversion", Field(general, "Encoded_Application_Version")),
                new XElement("version", Field(general, "Format_Version")),
                new XElement("platform", Field(general, "Encoded_Library_Name")),
                new XElement("toolkit", Field(general, "Encoded_Library_Version")),
                new XElement("descriptortype", ""),
                new XElement("mxfop", Field(general, "Format_Profile").Replace("-", "").ToUpper() + " "
                    + Field(general, "Format_Settings").ToLower().Replace(" / ", "/")
                    + (Field(video, "Format_Settings_Wrapping").StartsWith("Frame") ? " (FW)" : "")),
                new XElement("essencecoding", commercial != "" ? commercial : Field(video, "Format")),
                Colour(video, "colorrange", "colour_range"),
                Colour(video, "colorprimaries", "colour_primaries"),
                Colour(video, "colortransfer", "transfer_characteristics"),
                Colour(video, "colormatrix", "matrix_coefficients"),
                new XElement("displaywidth", Field(video, "Width")),
                new XElement("displayheight", Field(video, "Height")),
                new XElement("editratenum", Field(video, "FrameRate_Num")),
                new XElement("editrateden", Field(video, "FrameRate_Den")),
                new XElement("scantype", Field(video, "ScanType")),
                new XElement("duration", Field(video, "FrameCount")),
                new XElement("tcstart", (string)info.Descendants(mi + "TimeCode_FirstFrame").FirstOrDefault() ?? ""),
                new XElement("audiotracks", info.Descendants(mi + "track").Where(t => (string)t.Attribute("type") == "Audio")
                    .Select((t, i) => new XElement("track",
                        new XAttribute("nr", i + 1),
                        new XAttribute("samplerate", Field(t, "SamplingRate")),
                        new XAttribute("channels", Field(t, "Channels")),
                        new XAttribute("type", Field(t, "Format")),
                        new XAttribute("layout", Field(t, "ChannelLayout")),
                        new XAttribute("bitdepth", Field(t, "BitDepth")))))));
        }

        private static XElement Track(XDocument info, string type)
        {
            return info.Descendants(mi + "track").FirstOrDefault(t => (string)t.Attribute("type") == type);
        }

        // A field that MediaInfo leaves out reads as empty.
        private static string Field(XElement track, string name)
        {
            return (string)track?.Element(mi + name) ?? "";
        }

        // The mxf... element takes the container's value, which MediaInfo gives as _Original where it
        // differs from the stream's; the mi... element takes the value MediaInfo shows.
        private static XElement[] Colour(XElement video, string name, string field)
        {
            string shown = Field(video, field);
            string original = Field(video, field + "_Original");
            return new[]
            {
                new XElement("mxf" + name, Legal(original != "" ? original : shown)),
                new XElement("mi" + name, Legal(shown))
            };
        }

        private static string Legal(string range)
        {
            return range == "Limited" ? "Legal" : range;
        }
    }
}
