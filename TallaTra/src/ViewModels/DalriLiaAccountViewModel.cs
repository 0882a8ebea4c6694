/*
 * Wraps one account model as a node of a tree view. A fiduciary node holds its client accounts as
 * Children. Path, default state, icon, label and colours are all computed from the model and raise
 * no notifications of their own. For that reason the Path and IsCheckedDefault setters change the
 * model through TargetRootHelper.UpdateTargetRoot and then raise every dependent property by hand.
 */
using DrasaNia.Facade.Utils;
using DrasaNia.Models;
using Microsoft.Practices.Prism.Mvvm;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace TallaTra.ViewModels
{
	public class DalriLiaAccountViewModel : BindableBase
	{
		public DalriliaAccount _model;

		private readonly MainViewModel rootViewModel;

		private ObservableCollection<DalriLiaAccountViewModel> _children;
		
		 public DalriLiaAccountViewModel(DalriliaAccount _model, MainViewModel rootViewModel)
		{
			this._model = _model;

			this.rootViewModel = rootViewModel;
		}
		
		public string Name
		{
			get
			{
				return _model.Name;
			}
		}

		public string Path
		{
			get
			{
				// A client's path is TargetRoot joined with ClientCode, so "D:\Data" and "C01"
				// give "D:\Data\C01". A non-client shows TargetRoot alone.
				return _model.IsClient ? System.IO.Path.Combine(_model.TargetRoot, _model.ClientCode) : _model.TargetRoot;
			}
			set
			{
				TargetRootHelper.UpdateTargetRoot(_model, value);

				// When a fiduciary's path is edited, each child that uses the default takes this
				// account's validity flag.
				if (!_model.IsClient)
				{
					foreach (DalriLiaAccountViewModel child in Children)
					{
						if (child.IsCheckedDefault)
                            child._model.IsValidTargetRoot = _model.IsValidTargetRoot;


						// This call sits inside the loop, so it re-raises the bindings of all
						// children once for every child.
						RefreshChildren();
					}
				}

				OnPropertyChanged(() => Path);
				OnPropertyChanged(() => IsVisibleChooseDefault);
				OnPropertyChanged(() => IconSourcePath);
				OnPropertyChanged(() => IsCheckedDefault);
				OnPropertyChanged(() => ChooseParentPathLabel);
				OnPropertyChanged(() => ParentPath);

				OnPropertyChanged(() => ValidationForeGroundColor);
				OnPropertyChanged(() => ValidationBorderColor);
			}
		}
		
		public bool IsVisibleChooseDefault
		{
			get
			{
				// True only when the state is not "ask", a fiduciary is attached and a stored root
				// is present.
				return _model.TargetRootState != "ask" && _model.Fiduciary != null && !string.IsNullOrEmpty(_model.StoredTargetRoot);
			}
		}

		public bool IsCheckedDefault
		{
			get
			{
				// True for a client with no stored root, unless its state is "ask".
				return _model.IsClient && string.IsNullOrEmpty(_model.StoredTargetRoot) && _model.TargetRootState != "ask";
			}
			set
			{
				// Setting the value to false changes nothing. Setting it to true clears the target
				// root by passing an empty string.
				if(value)
				{
					TargetRootHelper.UpdateTargetRoot(_model, string.Empty);

					OnPropertyChanged(() => IsCheckedDefault);
					OnPropertyChanged(() => Path);
					OnPropertyChanged(() => IsVisibleChooseDefault);
					OnPropertyChanged(() => IconSourcePath);
					OnPropertyChanged(() => ParentPath);
					OnPropertyChanged(() => ValidationForeGroundColor);
					OnPropertyChanged(() => ValidationBorderColor);
				}
			}
		}

		public bool IsValidPath
		{
			get
			{
				return _model.IsValidTargetRoot;
			}
		}

		public bool IsNotValidPath
		{
			get
			{
				return !_model.IsValidTargetRoot;
			}
		}


		public string IconSourcePath
		{
			get
			{
				// The order of these checks matters: an account that uses the default shows the
				// neutral icon even when its path is invalid.
				if (this.IsCheckedDefault) return "/Resources/Icons/browseNeutral.ico";

				if (this.IsNotValidPath) return "/Resources/Icons/browseRed.ico";

				return "/Resources/Icons/browseGreen.ico";
			}
		}

		public ObservableCollection<DalriLiaAccountViewModel> Children
		{
			get { return _children; }
			set { SetProperty(ref _children, value, "Children"); }
		}

		public bool IsExpanded
		{
			get
			{
				// A node with children counts as expanded when any child path is invalid or its
				// own path is empty. No change notification is raised for this property.
				return Children != null && ((Children.Any(t => t.IsNotValidPath) || string.IsNullOrEmpty(this.Path)));
			}
		}

		public string ParentPath
		{
			get
			{
				return _model.Fiduciary != null ? _model.Fiduciary.TargetRoot : string.Empty;
			}
		}

		public string ChooseParentPathLabel
		{
			get
			{
				return _model.Fiduciary != null ? _model.Fiduciary.Name + "?": string.Empty;
			}
		}

		private void RefreshChildren()
		{
			if(Children != null)
			{
				foreach (DalriLiaAccountViewModel child in Children)
				{
					child.OnPropertyChanged(() => child.Path);
					child.OnPropertyChanged(() => child.ParentPath);
					child.OnPropertyChanged(() => child.IsVisibleChooseDefault);
					child.OnPropertyChanged(() => child.ChooseParentPathLabel);
					
					child.OnPropertyChanged(() => child.ValidationForeGroundColor);
					child.OnPropertyChanged(() => child.ValidationBorderColor);

					child.OnPropertyChanged(() => child.IconSourcePath);
				}
			}
		}

		public SolidColorBrush ValidationForeGroundColor
		{
			get
			{
				// Red is used only for an invalid path that does not follow the default.
				if(IsNotValidPath && !IsCheckedDefault)
				{
					return new SolidColorBrush(Colors.Red);
				}
				else
				{
					return new SolidColorBrush(Colors.Black);
				}
			}
		}

		
		public SolidColorBrush ValidationBorderColor
		{
			get
			{
				if(IsNotValidPath && !IsCheckedDefault)
				{
					return new SolidColorBrush(Colors.Red);
				}
				else
				{
					return new SolidColorBrush(Colors.Transparent);
				}
			}
		}
	}
}
