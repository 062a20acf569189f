/*
 * Dialog that lists every shelf from the database with a checkbox and pre-checks the ids passed
 * in. Apply and Clear set DialogResult to true and expose the chosen ids through SelectedShelfIds.
 * Closing the window any other way leaves that property as the empty list it was created with.
 */
using Microsoft.EntityFrameworkCore;
using JallaRel.Data;
using JallaRel.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JallaRel.Views
{
    public partial class ShelfFilterWindow : Window
    {
        // Proprietate pentru a returna selecția către fereastra principală
        public List<int> SelectedShelfIds { get; private set; } = new List<int>();

        /// <summary>
        /// Bound as the list's ItemsSource. Each row raises PropertyChanged, so Select All and
        /// Deselect All update the checkboxes without rebinding.
        /// </summary>
        private ObservableCollection<ShelfFilterViewModel> _shelfItems = new ObservableCollection<ShelfFilterViewModel>();

        public ShelfFilterWindow(List<int> initialSelectedIds)
        {
            InitializeComponent();
            LoadShelves(initialSelectedIds);
        }

        private void LoadShelves(List<int> initialSelectedIds)
        {
            // The context is disposed right after loading. The rows copy only Id and Name, so
            // nothing depends on it later.
            using (var context = new AppDbContext())
            {
                // Preluăm toate rafturile din baza de date
                var dbShelves = context.Shelves.ToList();

                foreach (var s in dbShelves)
                {
                    _shelfItems.Add(new ShelfFilterViewModel
                    {
                        Id = s.Id,
                        Name = s.Name,
                        // Verificăm dacă acest raft era deja selectat înainte
                        IsSelected = initialSelectedIds.Contains(s.Id)
                    });
                }
            }
            ListShelves.ItemsSource = _shelfItems;
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in _shelfItems)
            {
                item.IsSelected = true;
            }
        }

        private void BtnDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in _shelfItems)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Reports an empty selection as an accepted result, so a cleared filter differs from a
        /// cancelled dialog.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            SelectedShelfIds = new List<int>();
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Ids keep the order in which the shelves were loaded. Checking nothing gives the same
        /// empty list as Clear.
        /// </summary>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Colectăm doar ID-urile rafturilor bifate
            SelectedShelfIds = _shelfItems.Where(x => x.IsSelected).Select(x => x.Id).ToList();
            DialogResult = true;
            Close();
        }
    }

    // O clasă ViewModel mică pentru rândurile din ListBox
    public class ShelfFilterViewModel : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
