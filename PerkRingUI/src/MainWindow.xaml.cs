/*
 * Main window that, once loaded, creates the view model and runs its initialization behind a modal
 * loading window, then lets the user load, save or reset a build. Load and save errors are shown
 * in message boxes, while an initialization error closes the window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using PerkRingUI.ViewModel;

namespace PerkRingUI;

/// <summary>
/// Логика взаимодействия для MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// The cast throws if DataContext is not a MainVM, which Init assigns.
    /// </summary>
    private MainVM ViewModel => (MainVM)DataContext;

    public MainWindow()
    {
        InitializeComponent();
        Loaded += MainWindow_Loaded;
    }

    private void Init()
    {
        LoadWindow loadingWindow = new LoadWindow()
        {
            Owner = this
        };

        MainVM mainVM = new MainVM();
        // The task queues ShowDialog on the UI dispatcher at Normal priority, then blocks on
        // Invoke at the lower Background priority. Initialize therefore runs on the UI thread
        // inside the dialog's modal loop, and Close ends that loop.
        Task.Run(() =>
        {
            loadingWindow.Dispatcher.BeginInvoke(() => { loadingWindow.ShowDialog(); });
            Exception? error = null;
            loadingWindow.Dispatcher.Invoke(() =>
            {
                try
                {
                    mainVM.Initialize();
                    loadingWindow.Close();
                }
                catch (Exception ex)
                {
                    // The exception is captured rather than rethrown; Invoke blocks until the
                    // delegate finishes, so error is already set when it is checked below.
                    error = ex;
                }
            }, DispatcherPriority.Background);

            if (error != null)
                loadingWindow.Dispatcher.Invoke(() =>
                {
                    loadingWindow.Close();
                    MessageBox.Show(this, error.Message, "Error");
                    Close();
                }, DispatcherPriority.Normal);
        });

        // Task.Run returns at once, so the view model is bound before Initialize has run.
        DataContext = mainVM;
    }

    private void LoadSavedBuild()
    {
        // Ensures InitialDirectory names an existing folder.
        App.CreateDefaultDirectories();
        var openFileDialog = new OpenFileDialog
        {
            DefaultExt = App.BuildFileExtension,
            ShowReadOnly = true,
            CheckFileExists = true,
            Multiselect = false,
            Title = "Загрузка",
            Filter = App.FileFilter,
            InitialDirectory = App.DefaultBuildDirectory,
        };
        // Cancelling the dialog leaves the current build unchanged.
        if (openFileDialog.ShowDialog(this) != true) return;
        try
        {
            ViewModel.LoadBuildFromFile(openFileDialog.FileName);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message ?? "", "Error");
        }
    }

    private void SaveBuild()
    {
        // Without a build there is nothing to save, so no dialog is shown.
        if (ViewModel.SkillTreeBuild == null)
            return;
        App.CreateDefaultDirectories();
        var saveFileDialog = new SaveFileDialog
        {
            DefaultExt = App.BuildFileExtension,
            CheckPathExists = true,
            Title = "Сохранение",
            Filter = App.FileFilter,
            InitialDirectory = App.DefaultBuildDirectory,
        };
        if (saveFileDialog.ShowDialog(this) != true) return;
        try
        {
            ViewModel.SaveBuildToFile(saveFileDialog.FileName);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message ?? "", "Error");
        }
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        Init();
    }

    private void ThisWindow_KeyUp(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter:
                PerkRingControl.Reset();
                break;
            default:
                return;
        }

        // Only Enter is marked handled; other keys return early and keep routing.
        e.Handled = true;
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        SaveBuild();
    }

    private void LoadButton_Click(object sender, RoutedEventArgs e)
    {
        LoadSavedBuild();
    }

    private void PerkRingControl_BuildChanged(object sender, EventArgs e)
    {
        // The level is recomputed each time the ring control reports a build change.
        ViewModel.UpdateLevel();
    }

    private void ResetButton_Click(object sender, RoutedEventArgs e)
    {
        PerkRingControl.Reset();
    }
}
