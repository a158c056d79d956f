/*
 * Drives MainForm the way a user would: it shows the form, clicks its only button and pumps
 * messages until the grid fills. It then checks the row order, the cell values, the summary labels
 * and both link columns. A WindowsFormsSynchronizationContext is installed on the test thread so
 * that work posted to it runs during Application.DoEvents. The previous context is restored in
 * finally.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace NorteZo.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Walks the control tree depth-first, so controls inside nested containers are found too;
        /// callers use Single() to require exactly one.
        /// </summary>
        private static T[] All<T>(Control parent) where T : Control
        {
            return parent.Controls.Cast<Control>()
                .SelectMany(c => (c is T ? new[] { (T)c } : new T[0]).Concat(All<T>(c))).ToArray();
        }

        [Fact]
        public void OfflineScanFillsGridWithEmbeddedListInstalledFirst()
        {
            // Saved so later tests on this thread do not inherit the Windows Forms context.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                using (var reg = new UninstallEntries())
                using (var form = new MainForm())
                {
                    // Added before the click so the scan finds Zotero, with local version 10.0.0
                    // against the list's 10.0.1.
                    reg.Add(Registry.CurrentUser, "zotero", "Zotero", "10.0.0");
                    form.Show();
                    Assert.Equal("downloadportal.example-Checker", form.Text);
                    Button button = All<Button>(form).Single();
                    DataGridView grid = All<DataGridView>(form).Single();
                    Assert.Equal("Aktualisieren", button.Text);
                    Assert.Equal(0, grid.Rows.Count);

                    button.PerformClick();
                    var clock = Stopwatch.StartNew();
                    // Rows can appear before the button is re-enabled, so both are awaited. The
                    // 60-second limit stops a stuck scan from hanging the run; the asserts below
                    // then fail.
                    while ((grid.Rows.Count == 0 || !button.Enabled) && clock.Elapsed < TimeSpan.FromSeconds(60))
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }

                    // 109 matches the embedded list, and installed rows are expected first, so
                    // Zotero is row 0. The five cells are status, name, category, local version
                    // and list version.
                    Assert.Equal(109, grid.Rows.Count);
                    DataGridViewRow first = grid.Rows[0];
                    Assert.Equal(new object[] { "✔ Installiert", "Zotero", "Text & Notizen", "10.0.0", "10.0.1" },
                        first.Cells.Cast<DataGridViewCell>().Take(5).Select(c => c.Value).ToArray());
                    Assert.Equal("✖ Nicht installiert", grid.Rows[1].Cells[0].Value);
                    Label[] labels = All<Label>(form);
                    // The registry count depends on the machine, so only digits are required
                    // there.
                    Assert.Contains(labels, l => System.Text.RegularExpressions.Regex.IsMatch(l.Text,
                        @"^1 von 109 Programmen sind installiert, 108 werden empfohlen\. Programmliste aus der eingebetteten Programmliste \(offline\)\. Registrierungseinträge gefunden: \d+\.$"));
                    Assert.Contains(labels, l => l.Text == "downloadportal.example-Checker – Programmliste v1 (Stand 2026-08-28)");

                    // Both buttons hand the row's links on; Mono cannot open a browser here, which
                    // the form swallows.
                    var tool = (ToolItem)first.Tag;
                    Assert.Equal("https://www.softlist.example/software/zotero/", tool.PageUrl);
                    Assert.Equal("https://www.softlist.example/track.php?tool=zotero", tool.DownloadUrl);
                    // OnCellContentClick is protected, so reflection is used. Columns 5 and 6 are
                    // the two link buttons, and the test only requires that no exception escapes.
                    MethodInfo click = typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance);
                    click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(5, 0) });
                    click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(6, 0) });
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
