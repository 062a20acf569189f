/*
 * Writes and restores ZIP backups of the app's SQLite database file and its img picture folder,
 * both in the application's base directory. Backup takes a consistent copy of the database through
 * SQLite's online backup and archives it at the root under the fixed name ifdeposit_v2.db. It then
 * adds each picture under img/. Restore reads only entries with that exact name or that prefix, so
 * both handlers must keep the same names. A restore ends by shutting the app down.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using Microsoft.Win32;
using Microsoft.Data.Sqlite;
using JallaRel.Services;

namespace JallaRel.Views
{
    public partial class BackupWindow : Window
    {
        public BackupWindow()
        {
            InitializeComponent();
        }

        private void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // These are the same two paths that the restore handler writes back to.
                string dbPath = Path.Combine(AppContext.BaseDirectory, "ifdeposit_v2.db");
                string imgFolder = Path.Combine(AppContext.BaseDirectory, "img");

                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Backup ZIP file (*.zip)|*.zip";
                // The default name carries the date and the time to the minute, so two backups
                // made in the same minute propose the same name.
                dialog.FileName = $"ifdeposit_backup_{DateTime.Now:yyyyMMdd_HHmm}.zip";

                if (dialog.ShowDialog() == true)
                {
                    // An existing file at the chosen path is replaced, never added to.
                    if (File.Exists(dialog.FileName))
                        File.Delete(dialog.FileName);

                    using (FileStream zipToOpen = new FileStream(dialog.FileName, FileMode.Create))
                    {
                        using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                        {
                            // Adăugăm DB SQlite
                            if (File.Exists(dbPath))
                            {
                                // SQLite's online backup copies every committed page, also those
                                // still held in the side files, into a snapshot that is archived.
                                string snapshot = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
                                // Pooling=False makes disposing these connections really close
                                // them, so the snapshot file is no longer held open when it is
                                // archived and deleted.
                                using (var live = new SqliteConnection($"Data Source={dbPath};Pooling=False"))
                                using (var copy = new SqliteConnection($"Data Source={snapshot};Pooling=False"))
                                {
                                    live.Open();
                                    live.BackupDatabase(copy);
                                }
                                // Restore looks for exactly this entry name at the archive root.
                                archive.CreateEntryFromFile(snapshot, "ifdeposit_v2.db");
                                File.Delete(snapshot);
                            }

                            // Adăugăm folderul cu imagini
                            if (Directory.Exists(imgFolder))
                            {
                                // Only files directly in img are taken; subfolders are left out.
                                var files = Directory.GetFiles(imgFolder);
                                foreach (var f in files)
                                {
                                    archive.CreateEntryFromFile(f, "img/" + Path.GetFileName(f));
                                }
                            }
                        }
                    }
                    // This is reached only after the archive is closed. Any exception above skips
                    // the log and the success message and shows a Romanian error text with the
                    // exception message.
                    LogService.Log("Backup Creat", "Backup Created", "Sauvegarde Créée", Path.GetFileName(dialog.FileName), "Info");
                    Translator.Msg("Backup complet (DB + Imagini) salvat cu succes!", "Full Backup (DB + Images) successfully saved!", "Sauvegarde complète réussie!", "Succes", "Success", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Eroare la backup: " + ex.Message);
            }
        }

        private void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string dbPath = Path.Combine(AppContext.BaseDirectory, "ifdeposit_v2.db");
                string imgFolder = Path.Combine(AppContext.BaseDirectory, "img");

                // Declining this warning, or cancelling the file dialog, leaves everything
                // untouched.
                if (MessageBox.Show(Translator.Get("Atenție! Restore-ul va suprascrie datele și imaginile curente. Aplicația se va închide după restore. Continui?", "Warning! Restore overwrites current data and images. The app will close after. Continue?", "Attention! La restauration écrasera les données actuelles. L'application se fermera. Continuer?"), "Restore", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.Filter = "Backup ZIP file (*.zip)|*.zip";

                    if (dialog.ShowDialog() == true)
                    {
                        // Entries are applied in archive order and each overwrites its target;
                        // current pictures missing from the archive stay in place. The database is
                        // extracted beside the live file and put in its place only once every
                        // entry is out, so a failed extraction leaves the current data as it was.
                        string restoredDb = dbPath + ".restore";
                        // This clears a leftover from an earlier run, so an archive without a
                        // database entry cannot bring in a stale copy. File.Delete does nothing
                        // when the file is absent.
                        File.Delete(restoredDb);
                        using (ZipArchive archive = ZipFile.OpenRead(dialog.FileName))
                        {
                            if (!Directory.Exists(imgFolder))
                                Directory.CreateDirectory(imgFolder);
                            
                            // Any entry that is neither the database nor a file under img/ is
                            // ignored; the empty Name test skips folder entries.
                            foreach (var entry in archive.Entries)
                            {
                                if (entry.FullName == "ifdeposit_v2.db")
                                {
                                    entry.ExtractToFile(restoredDb, true);
                                }
                                else if (entry.FullName.StartsWith("img/") && entry.Name != "")
                                {
                                    // Only the last path segment is used, so a file nested deeper
                                    // under img/ still lands directly in img.
                                    string destPath = Path.Combine(imgFolder, entry.Name);
                                    entry.ExtractToFile(destPath, true);
                                }
                            }
                        }
                        if (File.Exists(restoredDb))
                        {
                            // The live database file is overwritten while the app is running, which
                            // is why the app shuts down right after; its side files belong to the old
                            // data and would be applied to the restored file, so they go first.
                            File.Delete(dbPath + "-wal");
                            File.Delete(dbPath + "-shm");
                            // Move with overwrite set replaces the live file in one step.
                            File.Move(restoredDb, dbPath, true);
                        }
                        
                        // If the archive held no database, the images are still restored and the
                        // app still closes.
                        LogService.Log("Restaurare Date (Restore)", "Data Restore", "Restauration de données", Path.GetFileName(dialog.FileName), "Info");
                        Translator.Msg("Restore realizat! Aplicația se va închide acum pentru a aplica datele.", "Restore completed! App will close now to apply data.", "Restauration terminée! L'app va se fermer.", "Succes", "Success", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Eroare la restore: " + ex.Message);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
