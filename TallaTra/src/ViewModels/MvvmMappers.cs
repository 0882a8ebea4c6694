/*
 * Turns flat account lists into a two-level tree of view models. The top level holds the
 * fiduciaries sorted by name. Under each one are the client accounts whose Fiduciary matches it,
 * also sorted by name.
 */
using DrasaNia.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TallaTra.ViewModels
{
	public static class MvvmMappers
	{
		static DalriLiaAccountViewModel ToViewModel(this DalriliaAccount model, MainViewModel rootViewModel)
		{
			DalriLiaAccountViewModel viewModel = new DalriLiaAccountViewModel(model, rootViewModel);

			return viewModel;
		}

		static ObservableCollection<DalriLiaAccountViewModel> ToViewModel(this List<DalriliaAccount> models, MainViewModel rootViewModel)
		{
			ObservableCollection<DalriLiaAccountViewModel> lst = new ObservableCollection<DalriLiaAccountViewModel>();

			// A null list yields an empty collection instead of null.
			models?.ForEach(t => lst.Add(t.ToViewModel(rootViewModel)));

			return lst;
		}

		public static ObservableCollection<DalriLiaAccountViewModel> ToHierachicalViewModel(this List<DalriliaAccount> models, List<DalriliaAccount> fiduciaries, MainViewModel rootViewModel)
		{
			ObservableCollection<DalriLiaAccountViewModel> viewModels = new ObservableCollection<DalriLiaAccountViewModel>();


			// When fiduciaries is null the result is empty, even if models holds accounts.
			if (fiduciaries != null)
			{
				foreach (DalriliaAccount fiduciary in fiduciaries.OrderBy(t => t.Name))
				{
					DalriLiaAccountViewModel item = fiduciary.ToViewModel(rootViewModel);

					if(models != null)
						item.Children = models.Where(t => t.Fiduciary == fiduciary).OrderBy(t=>t.Name).ToList().ToViewModel(rootViewModel);

					viewModels.Add(item);
				}
			}

			return viewModels;
		}
	}
}
