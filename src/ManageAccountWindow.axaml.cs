/*
 * Code-behind for an account-management window. It opens an add-account dialog and adds an
 * account, asks for confirmation before removing one, and records which account was opened before
 * the window closes. Add and remove work only when the DataContext is a ManageAccountsViewModel
 * and do nothing otherwise. Callers read SelectedAccount after the window closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using EvroFen.Helpers;
using EvroFen.Services;
using EvroFen.ViewModels;

namespace EvroFen
{
    public partial class ManageAccountWindow : Window
    {
        public bool IsValidationMode { get; set; } = false;
        public Account SelectedAccount { get; set; } = null; 

        public ManageAccountWindow()
        {
            InitializeComponent();
        }

        private void Border_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Pressing the border starts a window drag, so the window can be moved by that area.
            BeginMoveDrag(e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
       
        private async void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ManageAccountsViewModel viewModel)
            {
                var addPopup = new Views.AddEmailAccountWindow(viewModel._settingsService, true);
                await addPopup.ShowDialog(this);

                if (addPopup.Result == Enums.DialogResult.Ok)
                {
                    // The new account's fields are read from the shared App.ImapClient after the
                    // dialog returns Ok, so the dialog must have left that client holding the
                    // added login.
                    var acc = new Services.Account()
                    {
                        Username = App.ImapClient.Username,
                        Host = App.ImapClient.Host,
                        Port = App.ImapClient.Port
                    };
                    await viewModel.AddNewAccount(acc);
                }
            }
        }

        private async void RemoveAccountButton_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its Account in Tag, so a click with no Account in Tag does
            // nothing.
            if (sender is Button button && button.Tag is Account account)
            {
                var result = await Views.MessageBox.ShowAsync(this, $"Do you want to remove account '{account.Username}'?", "Confirm Remove", true, "Ok");

                if (result == Views.MessageBox.MessageBoxResult.Ok)
                {
                    if (DataContext is ManageAccountsViewModel viewModel)
                    {
                        await viewModel.RemoveRowAsync(account);
                    }
                }
            }
        }

        private async void OpenAccountButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.Tag is Account account)
            {
                SelectedAccount = account;
            }
            
            // The window closes even when no Account was found, and SelectedAccount then keeps its
            // earlier value, which is null by default.
            Close();    
        }
    }
}
