/*
 * Runs the Prism bootstrapper only when no other process with this process's name is running in
 * the current user session. Otherwise it shuts the application down at once.
 */
using TallaTra.ViewModels;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace TallaTra
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			if (!IsApplicationAlreadyRunning())
			{
				Bootstrapper bootstrapper = new Bootstrapper();
				bootstrapper.Run();
			}
			else
			{
				Current.Shutdown();
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
		}

		bool IsApplicationAlreadyRunning()
		{
			int curSessionId = Process.GetCurrentProcess().SessionId;

			Process curProcess = Process.GetCurrentProcess();
			Process[] procByName = Process.GetProcessesByName(curProcess.ProcessName);

			int nbOtherProc = 0;
			foreach (Process p in procByName)
			{
				// This process itself is not counted, nor are same-named processes in other
				// sessions such as other logged-on users.
				if ((p.SessionId == curSessionId) && (p.Id != curProcess.Id))
				{
					nbOtherProc = nbOtherProc + 1;
				}
			}
			return (nbOtherProc > 0);
		}

	}

}
