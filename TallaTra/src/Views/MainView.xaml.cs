using System.ComponentModel;
using System.Windows;
using TallaTra.ViewModels;

namespace TallaTra.Views
{
    /// <summary>
    /// The shell window; the container hands it the single MainViewModel.
    /// </summary>
    public partial class MainView : Window
    {
        private readonly MainViewModel viewModel;

        public MainView(MainViewModel viewModel)
        {
            this.viewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Closing the window hides it, as Save does; the tray icon's Close ends the program.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            viewModel.HideMainViewCommand.Execute();
        }
    }
}
