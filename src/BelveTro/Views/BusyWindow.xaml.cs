/*
 * A WPF window that shows the given message and can be opened modally over an owner.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BelveTro.Views
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class BusyWindow : Window
    {
        public BusyWindow(string message)
        {
            InitializeComponent();

            titleTextBlock.Text = message;
        }

        /// <summary>
        /// Owner is set first so the modal window stays tied to that window.
        /// </summary>
        public void Show(Window owner)
        {
            Owner = owner;
            ShowDialog();
        }
    }
}
