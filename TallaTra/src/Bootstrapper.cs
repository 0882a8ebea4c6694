/*
 * Sets up the Unity container and the shell window for the Prism application. ConfigureContainer
 * registers the services and view models first. The bootstrapper then resolves MainView as the
 * shell and makes it the application's main window. Only after that does the shared MainViewModel
 * start fetching files.
 */
using DrasaNia.Facade;
using DrasaNia.Infrastructure.Interfaces;
using DrasaNia.Log4netLoggerService;
using DrasaNia.ServiceAgents;
using DrasaNia.ServiceAgents.Contracts;
using DrasaNia.Windows.Classes;
using DrasaNia.Windows.ViewModels;
using TallaTra;
using TallaTra.Views;
using TallaTra.ViewModels;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Unity = Microsoft.Practices.Unity;

namespace TallaTra
{
	class Bootstrapper : UnityBootstrapper
	{
		protected override DependencyObject CreateShell()
		{
			MainView shell = ServiceLocator.Current.GetInstance<MainView>();

			return shell;
		}

		protected override void InitializeShell()
		{
			base.InitializeShell();

			// The shell is set as MainWindow before the file retrieval below starts.
			Application.Current.MainWindow = (Window)this.Shell;

			// MainViewModel is registered with a container-controlled lifetime, so this resolves
			// the same single instance the container hands out elsewhere.
			Container.Resolve<MainViewModel>().LaunchGetFile();
		}

		protected override void ConfigureContainer()
		{
			base.ConfigureContainer();

			// With a hierarchical lifetime, each container, including any child container, keeps
			// one instance of its own.
			Container.RegisterType<IWebClientService, RenlerixHttpClientService>(new Unity.HierarchicalLifetimeManager());
			// A single shell view model means that every ILoggerService resolved through the
			// factory below comes from this same object.
			Container.RegisterType<IShellViewModel, ShellViewModel>(new Unity.ContainerControlledLifetimeManager());
			// The service agent and the Facade log through the shell's logger.
			Container.RegisterType<ILoggerService>(new InjectionFactory(c => c.Resolve<IShellViewModel>().LoggerService));

			Container.RegisterType<IFilesManager, FilesManager>(new Unity.ContainerControlledLifetimeManager());
			Container.RegisterType<Facade>(new Unity.HierarchicalLifetimeManager());
			Container.RegisterType<MainViewModel>(new Unity.ContainerControlledLifetimeManager());
		}
	}
}
