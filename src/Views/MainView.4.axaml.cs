/*
 * Code-behind for the Open and Save menu items on an attachment card. Each handler takes the view
 * model from DataContext and the attachment from the clicked item's CommandParameter. It then
 * awaits the view model's file path for that attachment, and an empty path stops the action. Open
 * hands the path to the operating system, while Save copies that file to a place picked in a save
 * dialog and reports the outcome through the view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using EvroFen.ViewModels;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Avalonia.Interactivity;

namespace EvroFen.Views;

public partial class MainView : UserControl
{
    private async void OpenAttachment_Click(object? sender, RoutedEventArgs e)
    {
        // All three pattern checks must hold, otherwise the click is ignored without any message.
        if (DataContext is MainViewModel viewModel && 
            sender is MenuItem menuItem && 
            menuItem.CommandParameter is AttachmentFileInfo attachment)
        {
            string tempFile = await viewModel.GetAttachmentFilePath(attachment);
            if (!string.IsNullOrEmpty(tempFile))
            {
                // UseShellExecute set to true lets the operating system open the file with its
                // associated app instead of starting it as a program.
                new Process { StartInfo = new ProcessStartInfo(tempFile) { UseShellExecute = true } }.Start();
            }
        }
    }

    private async void SaveAttachment_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MainViewModel viewModel && 
            sender is MenuItem menuItem && 
            menuItem.CommandParameter is AttachmentFileInfo attachment)
        {
            string tempFile = await viewModel.GetAttachmentFilePath(attachment);
            if (!string.IsNullOrEmpty(tempFile))
            {
                var topLevel = TopLevel.GetTopLevel(this);
                // With no top level or storage provider, saving does nothing.
                if (topLevel?.StorageProvider is { } storageProvider)
                {
                    var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                    {
                        SuggestedFileName = attachment.Name,
                        Title = "Save Attachment"
                    });

                    // A null file means the user cancelled the picker.
                    if (file is not null)
                    {
                        try 
                        {
                            // Both streams are disposed when the block ends, before the success
                            // message is posted.
                            using (var stream = await file.OpenWriteAsync())
                            using (var fileStream = File.OpenRead(tempFile))
                            {
                                fileStream.CopyTo(stream);
                            }

                            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                            {
                                viewModel.ShowSuccessMessage("Attachment saved successfully");
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any failure opening either stream or copying is caught here and
                            // shown as an error, with the exception's message.
                            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                            {
                                viewModel.ShowErrorMessage($"Failed to save attachment: {ex.Message}");
                            });
                        }
                    }
                }
            }
        }
    }
}
