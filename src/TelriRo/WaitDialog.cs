/*
 * A modal WinForms dialog whose label shows the given title, which is set when the form loads.
 */
using System;
using System.Windows.Forms;

namespace TelriRo
{
	public partial class WaitDialog : Form
	{
		private string title;

		public WaitDialog(string title)
		{
			this.title = title;
			InitializeComponent();
		}

		private void WaitDialog_Load(object sender, EventArgs e)
		{
			lblMessage.Text = title;
		}
	}
}
