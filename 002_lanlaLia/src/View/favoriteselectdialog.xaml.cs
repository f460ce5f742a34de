/*
 * Edits a copy of the favorite commands in exactly five slots and, on save, replaces the caller's
 * collection with the slots that are not empty. The constructor clones each command, so Close
 * leaves the original collection untouched, and Save moves the edited clones into it.
 */
using lanlaLia.ViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// Interaction logic for FavoriteSelectDialog.xaml
    /// </summary>
    public partial class FavoriteSelectDialog : Window
    {
        private ObservableCollection<FavoriteCommandVM> _favoriteCommandColle;
        private ObservableCollection<FavoriteCommandVM> _tempCommandColle;
        public FavoriteSelectDialog(ObservableCollection<FavoriteCommandVM> colle)
        {
            InitializeComponent();
            _favoriteCommandColle = colle;
            _tempCommandColle = new ObservableCollection<FavoriteCommandVM>();
            foreach (FavoriteCommandVM vm in _favoriteCommandColle)
            {
                _tempCommandColle.Add(vm.Clone());
            }
            // Pads with empty commands up to five slots and trims any extras. RemoveAt(4) drops
            // the fifth item each time, so from seven items the first four and the last are kept.
            while (_tempCommandColle.Count < 5)
            {
                _tempCommandColle.Add(new FavoriteCommandVM());
            }
            while (_tempCommandColle.Count > 5)
            {
                _tempCommandColle.RemoveAt(4);
            }
            IC_FavoriteList.ItemsSource = _tempCommandColle;
        }

        private void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void On_BTN_Save_Click(object sender, RoutedEventArgs e)
        {
            foreach (FavoriteCommandVM vm in _favoriteCommandColle)
            {
                // The old instances have CommandAction cleared before they are removed from the
                // collection.
                vm.CommandAction = null;
            }
            _favoriteCommandColle.Clear();
            foreach (FavoriteCommandVM vm in _tempCommandColle)
            {
                // Slots left Empty are not saved, so the collection holds only the chosen
                // commands, at most five.
                if (vm.FavoriteType != Interface.FavoriteEnum.Empty)
                {
                    _favoriteCommandColle.Add(vm);
                }
            }
            this.DialogResult = true;
        }
    }
}
