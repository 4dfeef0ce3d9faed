/*
 * Gives a WPF window that runs the external mxfread.exe on one chosen MXF file, parses the XML it
 * prints, and fills labels with container, color, timing and per-track audio details. A file
 * arrives by drag and drop or through an open dialog. Both paths first call ClearValues and then
 * ExecuteMXFRead, which starts the process and reads its output. If the output holds an error
 * element, ExecuteMXFRead shuts the application down; otherwise it copies fields into labels and
 * calls GenAudioInfo for each track. DoComplianceCheck then compares the already filled label
 * texts and some XML values against fixed profiles, so it must run after the labels are set.
 * SavePDFReport later passes the shown file path and productVersion to PDFGenerator.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Win32;

namespace MXFReadGUI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the version shown in the title, in message box captions and in the PDF report. It
        /// stays "dev" when the entry assembly has no informational version attribute.
        /// </summary>
        private string productVersion = "dev";

        public MainWindow()
        {
            InitializeComponent();

            // Blanks every field before the window is shown, so the form starts in the same empty
            // state it returns to before each new file.
            ClearValues();

            try
            {
                // If the attribute is absent, the as-cast yields null and the next line throws;
                // the empty catch then keeps the default "dev" version.
                AssemblyInformationalVersionAttribute versionAttr = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute;
                productVersion = versionAttr.InformationalVersion;
            } catch { }

            Title = "MXFRead GUI " + productVersion + " - support@mxfread.example";

            // The relative path is resolved against the current working directory, not the
            // program's own folder, and ExecuteMXFRead starts the tool by this same path.
            if (!File.Exists(@".\mxfread.exe"))
            {
                MessageBox.Show("mxfread.exe not found in working directory!","MXFRead GUI " + productVersion);
                Application.Current.Shutdown();
            }
        }
        private void CloseProgram(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Enables one track's label and writes a one-line summary from the track element's
        /// attributes. The sample rate is divided by 1000, so samplerate 48000 shows as 48kHz. A
        /// track with more than one channel gets its channel count added to the text and sets the
        /// shared warning label. Later tracks never clear that warning, so it stays for the rest of
        /// the file. A missing attribute throws, and the caller's catch handles it.
        /// </summary>
        private void GenAudioInfo(Label label, Label info, XElement el)
        {
            label.IsEnabled = true;
            float rate = float.Parse(el.Attribute("samplerate").Value) / 1000.0f;
            string rateString = rate.ToString();

            if (int.Parse(el.Attribute("channels").Value) > 1)
            {
                warningLabel.Content = "WARNING: One or more Audiotracks have Multichannel Layout!";
                info.Content = el.Attribute("type").Value + " " + el.Attribute("layout").Value + " (" + el.Attribute("channels").Value + " ch) " + el.Attribute("bitdepth").Value + "bit " + rateString + "kHz";
            } else
            {
                info.Content = el.Attribute("type").Value + " " + el.Attribute("layout").Value + " " + el.Attribute("bitdepth").Value + "bit " + rateString + "kHz";
            }

            
        }

        /// <summary>
        /// Resets every output to its empty state: texts are cleared, all 16 audio track labels are
        /// disabled, and the compliance labels, logo and compliance box are hidden. The report
        /// button is also disabled. DoComplianceCheck depends on this reset, because it picks red
        /// or green by whether the green label is already visible.
        /// </summary>
        private void ClearValues()
        {
            MXFSourceTextBox.Text = "";

            
            warningLabel.Content = "";
            mxfInfoCompany.Content = "";
            mxfInfoApplication.Content = "";
            mxfInfoApplicationVersion.Content = "";
            mxfInfoVersion.Content = "";
            mxfInfoPlatform.Content = "";
            mxfToolkitVersion.Content = "";
            mxfDescriptorType.Content = "";
            mxfOP.Content = "";

            mxfInfoEssenceCodingLabel.Content = "";

            mxfInfoXAVCClass.Content = "";

            mxfColorInfoRange.Content = "";
            mxfColorInfoPrimaries.Content = "";
            mxfColorInfoTransfer.Content = "";
            mxfColorInfoMatrix.Content = "";

            miColorInfoRange.Content = "";
            miColorInfoPrimaries.Content = "";
            miColorInfoTransfer.Content = "";
            miColorInfoMatrix.Content = "";

            mxfInfoResolution.Content = "";
            mxfInfoScantype.Content = "";
            mxfInfoDuration.Content = "";
            mxfInfoEditRate.Content = "";
            mxfInfoTCStart.Content = "";

            audTrack01Label.IsEnabled = false;
            audTrack02Label.IsEnabled = false;
            audTrack03Label.IsEnabled = false;
            audTrack04Label.IsEnabled = false;
            audTrack05Label.IsEnabled = false;
            audTrack06Label.IsEnabled = false;
            audTrack07Label.IsEnabled = false;
            audTrack08Label.IsEnabled = false;
            audTrack09Label.IsEnabled = false;
            audTrack10Label.IsEnabled = false;
            audTrack11Label.IsEnabled = false;
            audTrack12Label.IsEnabled = false;
            audTrack13Label.IsEnabled = false;
            audTrack14Label.IsEnabled = false;
            audTrack15Label.IsEnabled = false;
            audTrack16Label.IsEnabled = false;

            audTrack01Info.Content = "";
            audTrack02Info.Content = "";
            audTrack03Info.Content = "";
            audTrack04Info.Content = "";
            audTrack05Info.Content = "";
            audTrack06Info.Content = "";
            audTrack07Info.Content = "";
            audTrack08Info.Content = "";
            audTrack09Info.Content = "";
            audTrack10Info.Content = "";
            audTrack11Info.Content = "";
            audTrack12Info.Content = "";
            audTrack13Info.Content = "";
            audTrack14Info.Content = "";
            audTrack15Info.Content = "";
            audTrack16Info.Content = "";

            jalrinoComplianceLabelGreen.Visibility = System.Windows.Visibility.Hidden;
            jalrinoComplianceLabelRed.Visibility = System.Windows.Visibility.Hidden;
            jalrinoCompliance01.Content = "";
            jalrinoCompliance02.Content = "";

            reportButton.IsEnabled = false;
            zdflogo.Visibility = System.Windows.Visibility.Hidden;
            jalrinoComplianceBox.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Handles files dropped on the window. Only the first path is used, and any further
        /// dropped files are ignored.
        /// </summary>
        private void ReadGUI_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] theFiles = (string[])e.Data.GetData(DataFormats.FileDrop);

                // The form is cleared before the extension check, so a rejected drop leaves it
                // blank.
                ClearValues();

                // ToLower makes the check case-insensitive, so a .MXF extension is accepted too.
                if (Path.GetExtension(theFiles[0]).ToLower() != ".mxf")
                {
                    MessageBox.Show("Only MXF Files supported!");
                    return;
                }

                // The open button stays disabled while the read runs and is enabled again once
                // ExecuteMXFRead returns.
                mxffilebutton.IsEnabled = false;
                MXFSourceTextBox.Text = theFiles[0];
                ExecuteMXFRead(theFiles[0]);

                mxffilebutton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Lets the user pick an MXF file through an open dialog and reads it the same way a drop
        /// does.
        /// </summary>
        private void LoadSourceFile(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "MXF Files (*.mxf)|*.mxf";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;

            // Clearing happens before the dialog is shown, so cancelling still leaves an empty
            // form.
            ClearValues();

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                try
                {
                    if (dlg.CheckFileExists)
                    {
                        mxffilebutton.IsEnabled = false;
                        MXFSourceTextBox.Text = dlg.FileName;
                        ExecuteMXFRead(dlg.FileName);
                    }
                    mxffilebutton.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    // Shows any exception that escapes ExecuteMXFRead, for example from starting
                    // the process.
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs mxfread.exe on one file, collects its whole standard output, and fills the form
        /// from it in two parse passes. The first pass only looks for an error element, and the
        /// second reads every field.
        /// </summary>
        private void ExecuteMXFRead(string filename)
        {
            string xmlinfo = "";

            Process mxfread = new Process();
            mxfread.StartInfo.FileName = @".\mxfread.exe";

            // The path is quoted so that a path with spaces reaches the tool as one argument,
            // followed by -xml.
            mxfread.StartInfo.Arguments = "\"" + filename + "\" -xml";

            mxfread.StartInfo.UseShellExecute = false;
            // Standard output is redirected so it can be read here, which requires UseShellExecute
            // to be false.
            mxfread.StartInfo.RedirectStandardOutput = true;

            mxfread.StartInfo.CreateNoWindow = true;

            mxfread.Start();
            // Output is read to the end before WaitForExit, so the tool cannot stall on a full
            // output pipe while this code waits for it to exit.
            xmlinfo = mxfread.StandardOutput.ReadToEnd();

            // With the debug box ticked, the raw output is shown before any parsing, including
            // output that later fails to parse.
            if(debugEnabled.IsChecked.Value == true)
            {
                MessageBox.Show("File to open:\n" + filename + "\n\n" + xmlinfo, "MXFRead GUI " + productVersion);
            }
            
            mxfread.WaitForExit();
            mxfread.Close();
            try
            {
                
                // This pass only tests for an error element. When the element is absent,
                // XPathSelectElement returns null and .Value throws, so the empty catch lets the
                // normal read go on. If the output is not XML at all, Parse throws here as well,
                // and the second pass reports it.
                XDocument xdoc = XDocument.Parse(xmlinfo);
                // The manager is empty and the paths use no prefixes, so elements are matched in
                // no namespace.
                XmlNamespaceManager nsManager = new XmlNamespaceManager(new NameTable());

                // When mxfread reports an error, its text is shown and the whole application shuts
                // down instead of returning to an empty form.
                MessageBox.Show(xdoc.XPathSelectElement("mxfread/error", nsManager).Value, "MXFRead GUI " + productVersion);

                Application.Current.Shutdown();
                return;
            }
            catch
            {
                //no error in MXFRead
            }

            try
            {
                XDocument xdoc = XDocument.Parse(xmlinfo);
                XmlNamespaceManager nsManager = new XmlNamespaceManager(new NameTable());

                // Each field below is required. A missing element throws and jumps to the final
                // catch, which leaves later fields blank and the logo, compliance box and report
                // button hidden.
                mxfInfoCompany.Content = xdoc.XPathSelectElement("mxfread/company", nsManager).Value;
                mxfInfoApplication.Content = xdoc.XPathSelectElement("mxfread/application", nsManager).Value;
                mxfInfoApplicationVersion.Content = xdoc.XPathSelectElement("mxfread/applicationversion", nsManager).Value;
                mxfInfoVersion.Content = xdoc.XPathSelectElement("mxfread/version", nsManager).Value;
                mxfInfoPlatform.Content = xdoc.XPathSelectElement("mxfread/platform", nsManager).Value;
                mxfToolkitVersion.Content = xdoc.XPathSelectElement("mxfread/toolkit", nsManager).Value;
                mxfDescriptorType.Content = xdoc.XPathSelectElement("mxfread/descriptortype", nsManager).Value;
                mxfOP.Content = xdoc.XPathSelectElement("mxfread/mxfop", nsManager).Value;

                mxfInfoEssenceCodingLabel.Content = xdoc.XPathSelectElement("mxfread/essencecoding", nsManager).Value;
                // The XAVC class is the one optional field. When it is absent, the value label
                // keeps the empty text from ClearValues and its caption is blanked, so
                // DoComplianceCheck sees an empty class.
                try
                {
                    mxfInfoXAVCClass.Content = xdoc.XPathSelectElement("mxfread/xavcclass", nsManager).Value;
                    mxfInfoXAVCTextLabel.Content = "XAVC Class:";
                } catch
                {
                    mxfInfoXAVCTextLabel.Content = "";
                }

                mxfColorInfoRange.Content = xdoc.XPathSelectElement("mxfread/mxfcolorrange", nsManager).Value;
                mxfColorInfoPrimaries.Content = xdoc.XPathSelectElement("mxfread/mxfcolorprimaries", nsManager).Value;
                mxfColorInfoTransfer.Content = xdoc.XPathSelectElement("mxfread/mxfcolortransfer", nsManager).Value;
                mxfColorInfoMatrix.Content = xdoc.XPathSelectElement("mxfread/mxfcolormatrix", nsManager).Value;

                miColorInfoRange.Content = xdoc.XPathSelectElement("mxfread/micolorrange", nsManager).Value;
                miColorInfoPrimaries.Content = xdoc.XPathSelectElement("mxfread/micolorprimaries", nsManager).Value;
                miColorInfoTransfer.Content = xdoc.XPathSelectElement("mxfread/micolortransfer", nsManager).Value;
                miColorInfoMatrix.Content = xdoc.XPathSelectElement("mxfread/micolormatrix", nsManager).Value;

                // Resolution and edit rate are each joined from two elements: 3840 and 2160 give
                // 3840x2160, and 50 and 1 give 50/1.
                mxfInfoResolution.Content = xdoc.XPathSelectElement("mxfread/displaywidth", nsManager).Value +"x"+ xdoc.XPathSelectElement("mxfread/displayheight", nsManager).Value;
                mxfInfoEditRate.Content = xdoc.XPathSelectElement("mxfread/editratenum", nsManager).Value +"/"+ xdoc.XPathSelectElement("mxfread/editrateden", nsManager).Value;
                mxfInfoScantype.Content = xdoc.XPathSelectElement("mxfread/scantype", nsManager).Value;
                mxfInfoDuration.Content = xdoc.XPathSelectElement("mxfread/duration", nsManager).Value;
                mxfInfoTCStart.Content = xdoc.XPathSelectElement("mxfread/tcstart", nsManager).Value;

                // Each track's nr attribute picks one of the 16 fixed label pairs. Numbers outside
                // 1 to 16 match no case and are skipped, while a missing nr throws into the outer
                // catch.
                foreach (XElement el in xdoc.XPathSelectElement("mxfread/audiotracks", nsManager).Elements("track"))
                {

                    switch (el.Attribute("nr").Value)
                    {
                        
                        case "1":
                            GenAudioInfo(audTrack01Label, audTrack01Info, el);
                            break;
                        case "2":
                            GenAudioInfo(audTrack02Label, audTrack02Info, el);
                            break;
                        case "3":
                            GenAudioInfo(audTrack03Label, audTrack03Info, el);
                            break;
                        case "4":
                            GenAudioInfo(audTrack04Label, audTrack04Info, el);
                            break;
                        case "5":
                            GenAudioInfo(audTrack05Label, audTrack05Info, el);
                            break;
                        case "6":
                            GenAudioInfo(audTrack06Label, audTrack06Info, el);
                            break;
                        case "7":
                            GenAudioInfo(audTrack07Label, audTrack07Info, el);
                            break;
                        case "8":
                            GenAudioInfo(audTrack08Label, audTrack08Info, el);
                            break;
                        case "9":
                            GenAudioInfo(audTrack09Label, audTrack09Info, el);
                            break;
                        case "10":
                            GenAudioInfo(audTrack10Label, audTrack10Info, el);
                            break;
                        case "11":
                            GenAudioInfo(audTrack11Label, audTrack11Info, el);
                            break;
                        case "12":
                            GenAudioInfo(audTrack12Label, audTrack12Info, el);
                            break;
                        case "13":
                            GenAudioInfo(audTrack13Label, audTrack13Info, el);
                            break;
                        case "14":
                            GenAudioInfo(audTrack14Label, audTrack14Info, el);
                            break;
                        case "15":
                            GenAudioInfo(audTrack15Label, audTrack15Info, el);
                            break;
                        case "16":
                            GenAudioInfo(audTrack16Label, audTrack16Info, el);
                            break;
                    }
                    
                }

                // Every value is read now, so the logo and the compliance box are shown, and the
                // compliance check runs and the PDF report is enabled. A read that threw above
                // leaves them hidden, as ClearValues set them.
                zdflogo.Visibility = System.Windows.Visibility.Visible;
                jalrinoComplianceBox.Visibility = System.Windows.Visibility.Visible;
                if(zdflogo.Visibility != System.Windows.Visibility.Hidden)
                {
                    // The check reads the label texts set above, so it has to come after them.
                    DoComplianceCheck(xdoc);
                    reportButton.IsEnabled = true;
                }
            }
            catch (Exception e)
            {
                // Reached for unparseable output or for any missing element or attribute above.
                // Fields already filled stay on screen.
                MessageBox.Show("MXFRead ouput not readable.\n"+ e.Message);
            }
            
        }
        /// <summary>
        /// Sets the green or red compliance label from fixed profiles. Both checks compare label
        /// texts filled by ExecuteMXFRead, plus the edit rate numerator and size read again from
        /// the XML. Every color value must match in both the mxf and the mi label sets.
        /// </summary>
        private void DoComplianceCheck(XDocument xdoc)
        {
            XmlNamespaceManager nsManager = new XmlNamespaceManager(new NameTable());

            //JALRINO Tehno Compliance for XAVC Intra VBR 4K
            if (mxfInfoXAVCClass.Content.ToString() == "XAVC Intra VBR Class 480" || mxfInfoXAVCClass.Content.ToString() == "XAVC Intra VBR Class 300")
            {
                if(xdoc.XPathSelectElement("mxfread/editratenum", nsManager).Value == "50" && xdoc.XPathSelectElement("mxfread/displaywidth", nsManager).Value == "3840" && xdoc.XPathSelectElement("mxfread/displayheight", nsManager).Value == "2160" &&
                    mxfColorInfoRange.Content.ToString() == "Legal"
                    && miColorInfoRange.Content.ToString() == "Legal"
                    && mxfColorInfoPrimaries.Content.ToString() == "BT.2020"
                    && miColorInfoPrimaries.Content.ToString() == "BT.2020"
                    && mxfColorInfoTransfer.Content.ToString() == "HLG"
                    && miColorInfoTransfer.Content.ToString() == "HLG"
                    && mxfColorInfoMatrix.Content.ToString() == "BT.2020 non-constant"
                    && miColorInfoMatrix.Content.ToString() == "BT.2020 non-constant"
                    && (mxfOP.Content.ToString() == "OP1A open/incomplete (FW)" || mxfOP.Content.ToString() == "OP1A closed/complete (FW)"))
                {
                    jalrinoComplianceLabelGreen.Visibility = System.Windows.Visibility.Visible;
                    // The outer check already limited the class to these two values, so exactly
                    // one of these branches runs.
                    if (mxfInfoXAVCClass.Content.ToString() == "XAVC Intra VBR Class 480")
                    {
                        jalrinoCompliance01.Content = "JALRINO QFHDIntra480VBR HDR";
                    }
                    else if(mxfInfoXAVCClass.Content.ToString() == "XAVC Intra VBR Class 300")
                    {
                        jalrinoCompliance01.Content = "JALRINO QFHDIntra300VBR HDR";
                    }

                }
            }

            //JALRINO Tehno Compliance for AVC Intra 1080
            if(mxfInfoEssenceCodingLabel.Content.ToString() == "AVCIntra Class 100 1080p" && xdoc.XPathSelectElement("mxfread/editratenum", nsManager).Value == "50" && xdoc.XPathSelectElement("mxfread/displaywidth", nsManager).Value == "1920" && xdoc.XPathSelectElement("mxfread/displayheight", nsManager).Value == "1080" &&
                    mxfColorInfoRange.Content.ToString() == "Legal"
                    && miColorInfoRange.Content.ToString() == "Legal"
                    && mxfColorInfoPrimaries.Content.ToString() == "BT.2020"
                    && miColorInfoPrimaries.Content.ToString() == "BT.2020"
                    && mxfColorInfoTransfer.Content.ToString() == "HLG"
                    && miColorInfoTransfer.Content.ToString() == "HLG"
                    && mxfColorInfoMatrix.Content.ToString() == "BT.2020 non-constant"
                    && miColorInfoMatrix.Content.ToString() == "BT.2020 non-constant"
                    && (mxfOP.Content.ToString() == "OP1A open/incomplete (FW)" || mxfOP.Content.ToString() == "OP1A closed/complete (FW)"))
            {
                // Second profile: the 1080p essence coding string with the same rate, color and OP
                // conditions as above. The XAVC class must also read exactly XAVC Intra CBG Class
                // 100, so a file with an empty class fails here.
                if (mxfInfoXAVCClass.Content.ToString() == "XAVC Intra CBG Class 100")
                {
                    jalrinoComplianceLabelGreen.Visibility = System.Windows.Visibility.Visible;
                    jalrinoCompliance01.Content = "JALRINO HDIntra100 HDR";
                }
            }

            // Green is visible only if one profile above set it, since ClearValues hid it before
            // this file. Otherwise the red label and the not-compliant text are shown.
            if(jalrinoComplianceLabelGreen.Visibility != System.Windows.Visibility.Visible)
            {
                jalrinoComplianceLabelRed.Visibility = System.Windows.Visibility.Visible;
                jalrinoCompliance01.Content = "Not HDR compliant";
            }

        }
        /// <summary>
        /// Saves a PDF report for the path shown in the source text box and opens the saved file.
        /// </summary>
        private void SavePDFReport(object sender, EventArgs e)
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // The current local time, formatted with the German culture, becomes part of the
            // default file name.
            DateTime daten = System.DateTime.Now;

            dlg.Filter = "PDF Files (*.pdf)|*.pdf";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.OverwritePrompt = true;

            // The default de-DE format is dd.MM.yyyy HH:mm:ss. Replacing the space with a dash and
            // dropping dots and colons gives ddMMyyyy-HHmmss, followed by the source name without
            // extension. A source named take1.mxf thus gives
            // MXFRead-Report-ddMMyyyy-HHmmss-take1.pdf.
            string outfilename = "MXFRead-Report-" + daten.ToString(new System.Globalization.CultureInfo("de-DE")).Replace(" ","-").Replace(".","").Replace(":", "") + "-" + Path.GetFileNameWithoutExtension(MXFSourceTextBox.Text) + ".pdf";

            dlg.FileName = outfilename;

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                try
                {
                    PDFGenerator reportgen = new PDFGenerator();
                    // GeneratePDFReport receives the version, the source path and the chosen
                    // target. A false result and a thrown exception both end in an error message,
                    // and only success opens the saved file through Process.Start.
                    if (reportgen.GeneratePDFReport(productVersion, MXFSourceTextBox.Text, dlg.FileName))
                    {
                        Process.Start(dlg.FileName);
                    } else
                    {
                        MessageBox.Show("Error: Could not generate Report.");
                    }
                    
                }
                catch (Exception exe)
                {
                    MessageBox.Show("Error: Could not generate Report. Original error: " + exe.Message);
                }
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
