using System;
using System.Windows.Forms;

using SybeRel.PtpInterface;

static class Program
{
	/// <summary>
	/// Connects to the device, starts the camera session and reports the camera.
	/// </summary>
	[STAThread]
	static void Main()
	{
		Application.EnableVisualStyles();

		if (!NetworkProbe.TryConnectToServer())
		{
			new MessageDialog("No device was found.", "Camera", MessageBoxIcon.Error).ShowDialog();
			return;
		}

		var support = PtpInterface.StartSession(true);
		PtpInterface.StartEventCheckLoop();

		string report = String.Format("Camera: {0}\nLens: {1}\nSupport: {2}",
			PtpInterface.GetCameraName(), PtpInterface.GetLensName(), support);
		new MessageDialog(report, "Camera").ShowDialog();
	}
}
