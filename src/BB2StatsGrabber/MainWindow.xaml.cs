/*
 * Main window that lives in the tray. Minimising hides it, double-clicking the tray icon brings it
 * back, and an auto-started run starts hidden. Closing asks for confirmation before it releases
 * the single-instance hold and the icon.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace BB2StatsGrabber
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainWindowViewModel _model;

        public MainWindow()
        {
            this.InitializeComponent();

            // created after the window exists: the view model hands Application.Current.MainWindow to SingleInstance
            _model = new MainWindowViewModel();
            this.DataContext = _model;

            _model.NotifyIcon.Visible = true;
            _model.NotifyIcon.DoubleClick += (s, e) =>
            {
                // Show undoes the Hide, and setting Normal moves the window out of Minimized so
                // that OnStateChanged does not hide it again.
                Show();
                WindowState = WindowState.Normal;
                Activate();
            };

            if (_model.IsAutoStarted)
            {
                // Hidden on Loaded, not here, so the window is fully created before it goes to the
                // tray.
                Loaded += (s, e) => Hide();
            }
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // minimised to the tray
            if (WindowState == WindowState.Minimized)
            {
                Hide();
            }
            base.OnStateChanged(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.Warning_ReallQuit, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                // Any answer but Yes cancels the close and skips the cleanup below.
                e.Cancel = true;
                return;
            }
            SingleInstance.Free();
            _model.NotifyIcon.Visible = false;
            _model.NotifyIcon.Dispose();
            base.OnClosing(e);
        }
    }
}
