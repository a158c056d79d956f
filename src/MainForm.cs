/*
 * Builds a window that compares the installed software with a program list and shows the outcome
 * in a read-only grid. Clicking "Aktualisieren" starts a BackgroundWorker that resolves the
 * manifest URL and calls Checker.Build away from the UI thread. The completion handler runs back
 * on the UI thread, re-enables the button and passes the ScanResult to Render. Render sorts the
 * tools, adds one row per tool with its ToolItem in the row's Tag, and writes summaries into the
 * two labels. The button-column indexes captured when the grid is built let a cell click open that
 * tool's page or download URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NorteZo
{
    internal sealed class MainForm : Form
    {
        private readonly DataGridView grid;
        private readonly Label lblInfo;
        private readonly Label lblStatus;
        private readonly Button btnScan;
        /// <summary>
        /// Null until the first scan. It is replaced on every scan, and StartScan checks IsBusy on
        /// it to ignore clicks while a scan is still running.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// Positions of the two button columns, filled by CreateGrid through out parameters, so
        /// OnCellContentClick can tell which button was pressed.
        /// </summary>
        private readonly int colPageIdx;
        private readonly int colDlIdx;

        public MainForm()
        {
            Text = "downloadportal.example-Checker";
            ClientSize = new Size(960, 580);
            MinimumSize = new Size(780, 480);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9f);

            lblInfo = new Label
            {
                Dock = DockStyle.Top,
                AutoEllipsis = true,
                Height = 40,
                Padding = new Padding(14, 12, 14, 6),
                Text = "downloadportal.example-Checker – Abgleich der lokalen Software mit der Open-Source-Sammlung von downloadportal.example."
            };

            var top = new Panel
            {
                Dock = DockStyle.Top,
                Height = 46,
                Padding = new Padding(14, 8, 14, 6)
            };

            btnScan = new Button
            {
                Text = "Aktualisieren",
                Size = new Size(140, 30),
                Dock = DockStyle.Left
            };
            btnScan.Click += (s, e) => StartScan();

            lblStatus = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(10, 0, 0, 0),
                Text = "Noch kein Abgleich durchgeführt. Klicken Sie auf „Aktualisieren“."
            };

            var tip = new ToolTip();
            tip.SetToolTip(lblStatus, "Aktualisieren liest die installierten Programme aus der Registrierung und lädt die aktuelle Programmliste von downloadportal.example.");

            // The Fill label is added before the Left-docked button because the control added last
            // is docked first. The button therefore claims the left edge and the label takes the
            // remaining space.
            top.Controls.Add(lblStatus);
            top.Controls.Add(btnScan);

            var info = new Label
            {
                Dock = DockStyle.Bottom,
                AutoEllipsis = true,
                ForeColor = Color.Gray,
                Height = 40,
                Padding = new Padding(14, 6, 14, 12),
                Text = "Alle Abgleiche laufen lokal auf Ihrem Rechner – es werden keine Daten an downloadportal.example übertragen. Nur die Links zu den Download-Seiten werden bei Klick im Browser geöffnet."
            };

            // The grid is added to Controls before the edge controls so that it fills whatever
            // space is left. lblInfo is added last, so it docks to the top above the button panel.
            grid = CreateGrid(out colPageIdx, out colDlIdx);
            grid.CellContentClick += OnCellContentClick;
            Controls.Add(grid);
            Controls.Add(info);
            Controls.Add(top);
            Controls.Add(lblInfo);
        }

        /// <summary>
        /// The column order fixed here must match the object array built in Render: status, name,
        /// category, installed version and portal version. The two button columns show their column
        /// text and need no cell value.
        /// </summary>
        private static DataGridView CreateGrid(out int pageCol, out int dlCol)
        {
            var g = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToOrderColumns = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None,
                AutoGenerateColumns = false,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                DefaultCellStyle = { Padding = new Padding(4, 2, 4, 2) }
            };

            var colStatus = new DataGridViewTextBoxColumn { HeaderText = "Status", Width = 140 };
            var colName = new DataGridViewTextBoxColumn { HeaderText = "Programmname", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
            var colCat = new DataGridViewTextBoxColumn { HeaderText = "Kategorie", Width = 160 };
            var colLocal = new DataGridViewTextBoxColumn { HeaderText = "Installierte Version", Width = 130 };
            var colPortal = new DataGridViewTextBoxColumn { HeaderText = "Portal-Version", Width = 110 };
            var colPage = new DataGridViewButtonColumn { HeaderText = "", Text = "Zur Seite", UseColumnTextForButtonValue = true, Width = 90 };
            var colDl = new DataGridViewButtonColumn { HeaderText = "", Text = "Download", UseColumnTextForButtonValue = true, Width = 90 };

            g.Columns.Add(colStatus);
            g.Columns.Add(colName);
            g.Columns.Add(colCat);
            g.Columns.Add(colLocal);
            g.Columns.Add(colPortal);
            g.Columns.Add(colPage);
            g.Columns.Add(colDl);

            pageCol = g.Columns.IndexOf(colPage);
            dlCol = g.Columns.IndexOf(colDl);

            return g;
        }

        private void StartScan()
        {
            // Returning early here keeps a second worker from starting and overwriting the grid
            // while the first scan is still running.
            if (worker != null && worker.IsBusy) return;

            btnScan.Enabled = false;
            lblStatus.Text = "Programmliste wird geladen und installierte Software wird geprüft …";
            lblInfo.Text = "downloadportal.example-Checker – Abgleich läuft …";
            // Rows are cleared at once so that stale ToolItem tags cannot be clicked while the new
            // scan runs.
            grid.Rows.Clear();

            worker = new BackgroundWorker();
            // Runs on a worker thread, so no control is touched here. Any exception thrown reaches
            // OnScanCompleted through e.Error.
            worker.DoWork += (s, e) =>
            {
                string manifestUrl = Config.ResolveManifestUrl();
                e.Result = Checker.Build(manifestUrl);
            };
            worker.RunWorkerCompleted += OnScanCompleted;
            worker.RunWorkerAsync();
        }

        private void OnScanCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The button is re-enabled before any other check, so every outcome, including a
            // failure, allows another attempt.
            btnScan.Enabled = true;

            // Error is tested first because reading Result after a failed DoWork throws. The ||
            // operator short-circuits before Result is read.
            if (e.Error != null || e.Result == null)
            {
                lblStatus.Text = "Abgleich fehlgeschlagen. Bitte noch einmal versuchen.";
                return;
            }

            // A failed cast or rendering error appears in the status label instead of propagating
            // out of the event handler.
            try
            {
                var res = (ScanResult)e.Result;
                Render(res);
            }
            catch (Exception ex)
            {
                lblStatus.Text = "Fehler beim Anzeigen: " + ex.Message;
            }
        }

        private void Render(ScanResult res)
        {
            Manifest manifest = res.Manifest;
            // An empty tool list is treated like a failed load. The result's own Message is shown
            // if it is non-empty.
            if (manifest == null || manifest.Tools.Count == 0)
            {
                lblStatus.Text = res.Message != "" ? res.Message
                    : "Die Programmliste konnte nicht geladen werden.";
                return;
            }

            // The tools are sorted in a copy, so the order of manifest.Tools stays unchanged.
            var items = new List<ToolItem>(manifest.Tools);
            // Installed tools come first, then names compare ordinally. For example, an installed
            // "Zip" precedes an uninstalled "Audio", and "Zed" precedes "apple" because uppercase
            // letters sort before lowercase ones.
            items.Sort((a, b) =>
            {
                if (a.Installed != b.Installed) return a.Installed ? -1 : 1;
                return string.Compare(a.Name, b.Name, StringComparison.Ordinal);
            });

            grid.Rows.Clear();

            int installedCount = 0;
            foreach (var t in items)
            {
                string status = t.Installed
                    ? "✔ Installiert"
                    : "✖ Nicht installiert";

                // Shows a dash when the tool is not installed or no local version was found.
                string localDisplay = t.Installed && t.LocalVersion != "" ? t.LocalVersion : "–";

                int rowIndex = grid.Rows.Add(new object[]
                {
                    status,
                    t.Name,
                    t.Category,
                    localDisplay,
                    t.Version,
                });

                // The Tag holds the ToolItem that OnCellContentClick reads to find the URLs.
                grid.Rows[rowIndex].Tag = t;

                if (t.Installed) installedCount++;
            }

            // With ManifestVersion "3" and an empty Generated value, this yields the prefix
            // followed by "Programmliste v3" and no "Stand" suffix.
            lblInfo.Text = "downloadportal.example-Checker – " +
                (manifest.ManifestVersion != "" ? "Programmliste v" + manifest.ManifestVersion : "Programmliste") +
                (manifest.Generated != "" ? " (Stand " + manifest.Generated + ")" : "");

            // Live takes precedence over FellBack. The third text applies only when neither flag
            // is set.
            string source = res.Live
                ? "live von downloadportal.example geladen"
                : (res.FellBack ? "aus der eingebetteten Programmliste (offline)" : "elektronisch geladen");

            // For example, 12 tools with 5 installed give "5 von 12 Programmen sind installiert, 7
            // werden empfohlen."
            lblStatus.Text = installedCount + " von " + items.Count +
                " Programmen sind installiert, " + (items.Count - installedCount) + " werden empfohlen. " +
                "Programmliste " + source + ".";
            lblStatus.Text += " Registrierungseinträge gefunden: " + res.ProgramCount + ".";
        }

        private static void OpenUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            try { System.Diagnostics.Process.Start(url); }
            catch { /* noop */ }
        }

        private void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on the header row give RowIndex -1 and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var tool = grid.Rows[e.RowIndex].Tag as ToolItem;
            if (tool == null) return;

            // Clicks on the text columns match neither index and do nothing.
            if (e.ColumnIndex == colPageIdx)
            {
                OpenUrl(tool.PageUrl);
            }
            else if (e.ColumnIndex == colDlIdx)
            {
                OpenUrl(tool.DownloadUrl);
            }
        }
    }
}
