/*
 * Shows movement log entries from the database in a grid, newest first. The entries can be
 * filtered by an optional start date, a case-insensitive text search over action and product info,
 * and a level picked in a combo box. Construction, every filter event and the reset button all
 * lead to LoadLogs, which rebuilds the query from the current control values in a fresh database
 * context. Export writes whatever list the grid currently holds to an .xlsx file, so the file
 * matches the active filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JallaRel.Services;

namespace JallaRel.Views
{
    /// <summary>
    /// LogsWindow.xaml behaviour
    /// </summary>
    public partial class LogsWindow : Window
    {
        /// <summary>
        /// Set only after InitializeComponent returns, so a filter event raised while the controls
        /// are still being built reaches LoadLogs and returns early.
        /// </summary>
        private bool _isInitialized = false; // Flag to ensure components are ready

        public LogsWindow()
        {
            InitializeComponent();
            _isInitialized = true; // UI is loaded
            LoadLogs(); // Now it is safe to call Load because DateStart exists
        }

        private void LoadLogs()
        {
            // Extra safety: If UI isn't fully loaded, don't crash
            if (!_isInitialized || GridLogs == null) return;

            try
            {
                using var db = new Data.AppDbContext();
                // Protection: If TxtSearch is null (e.g. during loading), use empty string
                var startDate = DateStart?.SelectedDate;
                // Both the search text and the compared columns are lowercased, so "ABC" matches
                // an action containing "Abc".
                var search = TxtSearch?.Text?.ToLower() ?? "";
                // The filter uses the selected item's text as the level value. With no selection,
                // or a selected item that is not a ComboBoxItem, it falls back to "All", which
                // applies no level filter.
                var levelFilter = (ComboLevel?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "All";

                var query = db.Logs.AsQueryable();

                // Keeps entries at or after the picked date, so a date picked without a time keeps
                // everything from the start of that day.
                if (startDate.HasValue) query = query.Where(l => l.Timestamp >= startDate.Value);
                if (!string.IsNullOrWhiteSpace(search)) query = query.Where(l => l.Action.ToLower().Contains(search) || l.ProductInfo.ToLower().Contains(search));
                if (levelFilter != "All") query = query.Where(l => l.Level == levelFilter);

                // Materialised as a List because export casts ItemsSource back to
                // List<MovementLog> and finds nothing for any other type.
                var logs = query.OrderByDescending(l => l.Timestamp).ToList();

                GridLogs.ItemsSource = logs;
                if (TxtInfoCounter != null) TxtInfoCounter.Text = Translator.Get($"Afișare {logs.Count} înregistrări", $"Showing {logs.Count} records", $"Affichage de {logs.Count} enregistrements");
            }
            catch (Exception ex)
            {
                // On failure the grid keeps its previous items and the counter keeps its previous
                // text.
                MessageBox.Show(Translator.Get("Eroare la încărcare log-uri", "Error loading logs", "Erreur lors du chargement des logs") + ": " + ex.Message);
            }
        }

        // Event triggered when ANY filter changes
        private void Filter_Changed(object sender, EventArgs e)
        {
            LoadLogs();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            DateStart.SelectedDate = null; // Reset DatePicker
            TxtSearch.Text = "";           // Reset Search Text
            ComboLevel.SelectedIndex = 0;  // Reset Level to "All"
            LoadLogs();                    // Reload list
        }

        private void BtnExportLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The default file name carries a timestamp to the minute, so two exports in the
                // same minute propose the same name.
                var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "Excel Files (*.xlsx)|*.xlsx", FileName = $"Istoric_Logs_{DateTime.Now:yyyyMMdd_HHmm}.xlsx" };

                if (dialog.ShowDialog() == true)
                {
                    var logs = GridLogs.ItemsSource as List<Models.MovementLog>;
                    // If the grid is empty, the dialog was already confirmed but nothing is
                    // written and no message is shown.
                    if (logs == null || logs.Count == 0) return;

                    // Mapare date
                    var exportData = logs.Select(l => new
                    {
                        Nivel = l.Level,
                        Utilizator = l.Username,
                        Actiune = l.Action,
                        Produs = l.ProductInfo,
                        Data = l.Timestamp.ToString("dd.MM.yyyy HH:mm:ss")
                    }).ToList();

                    // The anonymous property names above become the header row.
                    MiniExcelLibs.MiniExcel.SaveAs(dialog.FileName, exportData, printHeader: true, sheetName: "Sheet1", excelType: MiniExcelLibs.ExcelType.UNKNOWN);

                    Translator.Msg("Export log-uri reușit!", "Log export successful!", "Exportation des logs réussie!", "Sistem", "System", "Système", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex) { MessageBox.Show("Export failed: " + ex.Message); }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
    }
}
