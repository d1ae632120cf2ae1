/*
 * Runs the main window's lifetime: the constructor loads the email library license from an
 * embedded resource and creates the licensing interface, the Opened handler fits the window to the
 * Windows work area and checks the license, and the Closing handler asks before quitting. Exit is
 * the shared state between them: code that closes the window on purpose sets it before calling
 * Close, so the Closing handler lets that close through. The license result sets the title and is
 * copied into the view model and App as the demo flag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;
using Avalonia.Threading;
using Aspose.Email;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using TreeksLicensingLibrary2.EasyIntegration;
using Avalonia.Controls.Platform;
using EvroFen.Helpers;
using static EvroFen.Helpers.Enums;
using EvroFen.ViewModels;
using License = Aspose.Email.License;

namespace EvroFen.Views;


public partial class MainWindow : Window
{
    /// <summary>
    /// Created in the constructor and read in Opened, where a null MyLicense starts online
    /// activation.
    /// </summary>
    public TLLInterface tlli;
    /// <summary>
    /// While false, Window_Closing cancels every close and asks the user to confirm.
    /// </summary>
    public bool Exit;
    /// <summary>
    /// Starts true and is cleared only when a non-demo license is found.
    /// </summary>
    public bool IsDemo = true;

    public MainWindow()
    {
        InitializeComponent();
      // The license check runs on Opened rather than here, because ShowDialog needs this window as
      // its owner.
      Opened +=  MainWindow_Opened;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            UseNativeTitleBar();
        }
      
        // Set Aspose License
        using Stream asposeLic = ResourceHelper.GetResourceStream("Assets/Aspose.Email.NET.lic");
        // The using declaration keeps the resource stream open until the constructor ends, after
        // SetLicense has read it.
        License ASpose55License = new License();
        ASpose55License.SetLicense(asposeLic);


       // Set License Manager
       tlli = new TLLInterface(TLLIntegrationHelper.InitChunk, TLLIntegrationHelper.PublicKey);
    }
   

    private async void MainWindow_Opened(object sender, EventArgs e)
    {
        // Adjust the window size to ensure it doesn't overlap the taskbar
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            AdjustWindowSizeForTaskbar();
        }
        
        if (tlli.MyLicense == null)
        {
            // request license info from the user and perform online activation
            var OnlineLicenseDialog = new OnlineLicenseWindow(tlli);
            await OnlineLicenseDialog.ShowDialog(this);

            // The warning appears only for a non-Ok result, but the window closes in both cases
            // below.
            if (OnlineLicenseDialog.Result != DialogResult.Ok)
            {
                await MessageBox.ShowAsync(this, "This application can't run without valid license.", "Message",showCancel: false);
            }
            // Set before Close so Window_Closing skips its confirmation prompt.
            Exit = true;
            Close();
        }
        else
        {
            if (tlli.MyLicense.IsDemo)
            {
                Title = "NordeLix IMAP Backup Tool v3.2 - Demo Version";
            
            }
            else
            {
                IsDemo = false;
                // Business is checked first, so a license listing both features is titled
                // Business, and one listing neither is titled Personal.
                var isBusinessMode = tlli.MyLicense.AllowedFeatures.Contains("Business");
                var isEnterprizeMode = tlli.MyLicense.AllowedFeatures.Contains("Enterprize");
                   Title = "NordeLix IMAP Backup Tool v3.2" + (isBusinessMode
                    ? " - Business License"
                    : isEnterprizeMode ? " - Enterprize License" : " - Personal License");
            }

            // The flag reaches the view model and App only when DataContext is a
            // MainWindowViewModel.
            if (DataContext is MainWindowViewModel vm)
            {
                vm.IsDemo = IsDemo;
                App.IsDemo = IsDemo;
            }
        }
    }

    private void AdjustWindowSizeForTaskbar()
    {
        // Get the working area of the screen (excluding the taskbar)
        RECT workArea = new RECT();
        var platformHandle = TryGetPlatformHandle();
        if (platformHandle != null)
        {
            RECT currentWindowPos;
            GetWindowRect(platformHandle.Handle, out currentWindowPos);
            // Fills workArea with the desktop area not covered by the taskbar, in screen
            // coordinates.
            SystemParametersInfo(SPI_GETWORKAREA, 0, ref workArea, 0);

            int screenWidth = workArea.Right - workArea.Left;
            // For a work area of Left 0, Top 0, Right 1920, Bottom 1040, the window becomes 1920
            // by 1039 at position (0, 0).
            int screenHeight = workArea.Bottom - workArea.Top-1;
            int startX = workArea.Left; // Start at the left of the screen
            int startY = workArea.Top;  // Start at the top of the screen
            // Resize and move the window to fit within the screen's working area
            SetWindowPos(platformHandle.Handle, IntPtr.Zero,
                startX, startY, screenWidth, screenHeight,
                SWP_NOZORDER | SWP_NOACTIVATE);
        }
    }

    [DllImport("user32.dll")]
    private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref RECT pvParam, uint fWinIni);

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
        int X, int Y, int cx, int cy, uint uFlags);


    private const int SPI_GETWORKAREA = 48;
    /// <summary>
    /// Combined, these flags keep the window's Z order and stop the resize from activating it.
    /// </summary>
    private const int SWP_NOZORDER = 0x0004;
    private const int SWP_NOACTIVATE = 0x0010;

    private void TitleBar_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            // Only a left-button press starts the drag.
            BeginMoveDrag(e);
        }
    }

    /// <summary>
    /// Field order follows the Win32 RECT layout, so the struct can be passed by reference to the
    /// user32 calls.
    /// </summary>
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    // Call this method in your MainWindow constructor to enable platform-specific window settings
    private void UseNativeTitleBar()
    {
        ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.SystemChrome;
        // A hint of -1 leaves the title bar height to the platform default.
        ExtendClientAreaTitleBarHeightHint = -1;
        ExtendClientAreaToDecorationsHint =false;
    }

    private async void Window_Closing(object? sender, WindowClosingEventArgs e)
    {
        if (!Exit)
        {
            // The close must be cancelled before the first await, because the closing event is
            // decided when the handler yields; if the user confirms, the close is issued again
            // with Exit set.
            e.Cancel = true;

            var result =
                await MessageBox.ShowAsync(this, "Are you sure you want to close this application?", "Confirm", true, "Yes");
            if(result == MessageBox.MessageBoxResult.Ok)
            {
                Exit = true;
                Close();
            
            }
        }
    }
}
