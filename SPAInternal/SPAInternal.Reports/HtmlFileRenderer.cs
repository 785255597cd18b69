/*
 * Renders a report as an HTML page and writes it to a chosen folder. The folder comes from the
 * settings dictionary, filled by the default settings or the small settings dialog, and is taken
 * in Initialize. RenderOutput builds the tables through the base, keeps the page text in a field
 * and names the output file. DoOutputFile then writes that page and tries to open it, so it writes
 * the page from the latest successful RenderOutput whatever output it is given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SPACommon;
using SPACommon.Objects;

namespace SPAInternal.Reports
{
    /// <summary>
    /// Writes the report as an HTML file in the output folder and opens it.
    /// </summary>
    public class HtmlFileRenderer : RendererBase
    {
        public const string RendererId = "6A1C9F3E-2B7D-4E58-9C0A-3F1E7D5B8A21";

        /// <summary>
        /// The settings key of the output folder.
        /// </summary>
        public const string OutputFolderKey = "OutputFolder";

        /// <summary>
        /// Starts at the default, so a renderer that is never initialized still has a folder.
        /// </summary>
        private string outputFolder = DefaultFolder;

        /// <summary>
        /// The page text built by RenderOutput; null until the first successful render.
        /// </summary>
        private string html;

        public override string Id
        {
            get { return RendererId; }
        }

        public override string RendererName
        {
            get { return "HTML File"; }
        }

        public override string SmallImageFileName
        {
            get { return "htmlfile.png"; }
        }

        public override bool HasCustomSettings
        {
            get { return true; }
        }

        public override bool HasDefaultSettings
        {
            get { return true; }
        }

        /// <summary>
        /// The Reports folder under the program's data folder.
        /// </summary>
        public static string DefaultFolder
        {
            get { return Path.Combine(Globals.AppDataPath, "Reports"); }
        }

        public override Dictionary<string, string> GetDefaultSettings(string reportTypeId)
        {
            return new Dictionary<string, string> { { OutputFolderKey, DefaultFolder } };
        }

        /// <summary>
        /// Asks for the output folder in a small dialog; true when the user chose OK.
        /// </summary>
        public override bool ShowCustomSettingsForm(ref Dictionary<string, string> settings)
        {
            string folder;
            // A missing or empty entry shows the default folder in the box.
            if (!settings.TryGetValue(OutputFolderKey, out folder) || string.IsNullOrEmpty(folder))
            {
                folder = DefaultFolder;
            }

            TextBox box = new TextBox { Text = folder, Width = 380, Margin = new Thickness(0, 4, 0, 10) };
            Button ok = new Button { Content = "OK", Width = 75, IsDefault = true };
            Button cancel = new Button { Content = "Cancel", Width = 75, IsCancel = true, Margin = new Thickness(6, 0, 0, 0) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "Folder the HTML files are written to:" });
            panel.Children.Add(box);
            panel.Children.Add(buttons);
            Window window = new Window
            {
                Title = RendererName + " Settings",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = panel
            };
            // Setting DialogResult closes the dialog; Cancel closes it through IsCancel with a
            // false result.
            ok.Click += (sender, e) => window.DialogResult = true;

            // Any result other than true, including closing the window, leaves the settings
            // unchanged.
            if (window.ShowDialog() != true)
            {
                return false;
            }
            // The trimmed text is stored as is; an empty value is turned into the default later by
            // Initialize.
            settings[OutputFolderKey] = box.Text.Trim();
            return true;
        }

        /// <summary>
        /// Takes the output folder; an empty one means the default.
        /// </summary>
        public override void Initialize(Dictionary<string, string> settings)
        {
            string folder;
            // A null dictionary, a missing key or an empty value all give DefaultFolder.
            outputFolder = settings != null && settings.TryGetValue(OutputFolderKey, out folder) && !string.IsNullOrEmpty(folder) ? folder : DefaultFolder;
        }

        /// <summary>
        /// Builds the HTML page; its file name is the output's OutputFileName.
        /// </summary>
        public override bool RenderOutput(ReportOutput report, FinalReportOutputInformation information)
        {
            if (!base.RenderOutput(report, information))
            {
                return false;
            }

            // The page depends only on the Report and Tables that the base call has just set.
            html = BuildHtml();
            // Only the first 8 characters of the report item id are used, so an id of abcdef123456
            // gives _abcdef12. A shorter id is kept whole, and a null or empty one adds nothing.
            string itemId = string.IsNullOrEmpty(report.ReportItemId) ? "" : "_" + report.ReportItemId.Substring(0, Math.Min(8, report.ReportItemId.Length));
            // Characters not allowed in file names become underscores, so Score/Q1 gives Score_Q1;
            // a null name becomes Report.
            string name = new string((report.ReportName ?? "Report").Select(p => Path.GetInvalidFileNameChars().Contains(p) ? '_' : p).ToArray());
            OutputDefinition output = FinalOutputs[0];
            // Example: Overall Score_abcdef12_ followed by the run's yyyyMMdd-HHmmss stamp and
            // .html.
            output.OutputFileName = name + itemId + "_" + report.RunDate.ToString("yyyyMMdd-HHmmss") + ".html";
            output.HasOutputFile = true;
            // The full path is reported before the file exists; DoOutputFile writes it later.
            information.OutputFiles.Add(Path.Combine(outputFolder, output.OutputFileName));
            return true;
        }

        /// <summary>
        /// Writes the page to the output folder and opens it. The default folder is made when
        /// missing; any other missing or unwritable folder is an error. A file that cannot be
        /// opened (no program for .html, or no shell as under test on Linux) is only logged: the
        /// output is written.
        /// </summary>
        public override bool DoOutputFile(OutputDefinition output)
        {
            if (html == null)
            {
                LastError = "The output " + output.DisplayName + " has not been rendered";
                return false;
            }
            if (!Directory.Exists(outputFolder))
            {
                // Compares the path text, so a folder is created only when it is exactly the
                // DefaultFolder string.
                if (outputFolder != DefaultFolder)
                {
                    LastError = "The output folder does not exist: " + outputFolder;
                    Log.WriteLogLine(LogType.Error, LastError);
                    return false;
                }
                Directory.CreateDirectory(outputFolder);
            }

            // The output supplies only the file name; the content is the last rendered page.
            string path = Path.Combine(outputFolder, output.OutputFileName);
            try
            {
                // WriteAllText replaces any existing file of the same name.
                File.WriteAllText(path, html, Encoding.UTF8);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LastError = "Cannot write " + path + ": " + ex.Message;
                Log.WriteLogLine(LogType.Error, LastError);
                return false;
            }
            Log.WriteLogLine(LogType.Info, "Wrote " + path);

            try
            {
                // Only Win32Exception is caught here; other exceptions from Process.Start
                // propagate.
                Process.Start(path);
            }
            catch (Win32Exception ex)
            {
                Log.WriteLogLine(LogType.Error, "Cannot open " + path + ": " + ex.Message);
            }
            return true;
        }

        private string BuildHtml()
        {
            StringBuilder page = new StringBuilder();
            page.AppendLine("<!DOCTYPE html>");
            page.AppendLine("<html><head><meta charset=\"utf-8\"><title>" + Encode(Report.ReportName) + "</title>");
            // Adds one CSS rule per grade colour, of the form td.<colour>{background:<code>}. A
            // cell whose Color matches one of these classes gets that background, and other cells
            // get none.
            page.AppendLine("<style>body{font-family:Segoe UI,Arial,sans-serif}table{border-collapse:collapse;margin-bottom:16px}th,td{border:1px solid #999;padding:3px 8px}th{background:#eee}"
                + string.Concat(new[] { ScorecardColors.Green, ScorecardColors.Yellow, ScorecardColors.Red }.Select(p => "td." + p + "{background:" + ReportCell.ColorCode(p) + "}"))
                + "</style></head><body>");
            page.AppendLine("<h1>" + Encode(Report.ReportName) + "</h1>");
            page.AppendLine("<p>" + Encode(ReportTable.Describe(Report)) + "</p>");
            foreach (ReportTable table in Tables)
            {
                page.AppendLine("<h2>" + Encode(table.Title) + "</h2>");
                page.Append("<table><tr>");
                table.Columns.ForEach(p => page.Append("<th>" + Encode(p) + "</th>"));
                page.AppendLine("</tr>");
                foreach (ReportRow row in table.Rows)
                {
                    // Each row starts with its header as a th cell, which sits under the first
                    // column header.
                    page.Append("<tr><th>" + Encode(row.Header) + "</th>");
                    foreach (ReportCell cell in row.Cells)
                    {
                        // A cell note becomes the title attribute, which browsers show as a
                        // tooltip.
                        string note = string.IsNullOrEmpty(cell.Note) ? "" : " title=\"" + Encode(cell.Note) + "\"";
                        page.Append("<td class=\"" + cell.Color + "\"" + note + ">" + Encode(cell.Text) + "</td>");
                    }
                    page.AppendLine("</tr>");
                }
                page.AppendLine("</table>");
            }
            page.AppendLine("</body></html>");
            return page.ToString();
        }

        private static string Encode(string text)
        {
            // Null text becomes empty, and HtmlEncode escapes markup characters so that names and
            // values cannot break the page.
            return WebUtility.HtmlEncode(text ?? "");
        }
    }
}
