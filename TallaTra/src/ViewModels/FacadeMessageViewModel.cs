using DrasaNia.Facade;
using Microsoft.Practices.Prism.Mvvm;
using System;
using System.ComponentModel;
using Hardcodet.Wpf.TaskbarNotification;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;

namespace TallaTra.ViewModels
{
	public class FacadeMessageViewModel : BindableBase
	{
		private FacadeMessage message;
		/// <summary>
		/// Resource keys take the form "DrasaNia.Windows:Messages:" followed by the message code.
		/// </summary>
		private const string RESOURCE = "DrasaNia.Windows:Messages:";

		public FacadeMessageViewModel(FacadeMessage message)
		{
			this.message = message;

			// Any change on the localization dictionary, culture included, raises Message again so
			// the text follows the current language. The handler is weak, so the dictionary does not
			// keep this view model alive.
			PropertyChangedEventManager.AddHandler(LocalizeDictionary.Instance, LocalizeDictionary_PropertyChanged, string.Empty);
		}

		private void LocalizeDictionary_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(() => Message);
		}

		public string MessageTimeStamp { get => message.MessageTimeStamp; }
		public string Message
		{
			get
			{
				string resource = RESOURCE + message.MessageCode.ToString();
				
				string msg = LocExtension.GetLocalizedValue<string>(resource);

				// When no translation exists, the text already formatted by the facade is shown.
				if (string.IsNullOrEmpty(msg))
					return message.FormatedMessage;

				if (message.Parameters == null)
					return msg;

				// A translation whose placeholders do not match the parameters throws in
				// string.Format; a fixed error text is shown instead of failing the binding.
				try
				{
					return string.Format(msg, message.Parameters);
				}
				catch (Exception)
				{
					return "Error in Message Format : " + message.MessageCode.ToString();
				}
			}
		}

		public string MessageIconSource
		{
			get
			{
				switch (message.MessageType)
				{
					case FacadeMessage.Type.INFORMATION:
						return @"..\Resources\Icons\info.ico";

					case FacadeMessage.Type.ERROR:
						return @"..\Resources\Icons\error.ico";

					case FacadeMessage.Type.WARNING:
						return @"..\Resources\Icons\warning.ico";

					// Unknown message types fall back to the information icon.
					default:
						return @"..\Resources\Icons\info.ico";
				}
			}
		}

		public BalloonIcon BallonIcon
		{
			get
			{
				switch (message.MessageType)
				{
					case FacadeMessage.Type.INFORMATION:
						return BalloonIcon.Info;

					case FacadeMessage.Type.ERROR:
						return BalloonIcon.Error;

					case FacadeMessage.Type.WARNING:
						return BalloonIcon.Warning;

					default:
						return BalloonIcon.Info;
				}
			}
		}
	}
}
