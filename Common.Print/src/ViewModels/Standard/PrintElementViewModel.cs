/*
 * Base view model for an element placed in a print cell, holding its view, content, size,
 * sessions, client, user and the text formatting values that templates persist. Only members
 * marked JsonProperty are serialized, and SetUnsavedDataProperty checks the same attribute, so
 * only changes to persisted properties mark the element as unsaved. Load marks the element loaded,
 * which subclasses check before reacting to changes. CloneTo copies the shared state into a new
 * instance; subclasses extend it and override Clone to create their own type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Structure;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Standard
{
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintElementViewModel : SimpleBaseDataViewModel
	{
		#region Constants

		public const double DefaultPageWidth = 816;

		public const double DefaultPageHeight = 1056;

		public const double DefaultHalfPageWidth = 400;

		#endregion Constants

		#region Member Variables

		private IList<ISession> m_sessions;

		private string m_name;

		private string m_groupId;

		private IClient m_client;

		private IUser m_user;
		
		private FrameworkElement m_view;

		private Control m_settingsView;

		/// <summary>
		/// Set to true only by Load in this class; IsLoaded exposes it to subclasses and callers.
		/// </summary>
		protected bool m_isLoaded;

		private object m_content;

		private string m_statusText;


		private bool m_allowDrop;

		private double m_width;
		private double m_height;
		private double m_minHeight;
		private double m_minWidth;

		private bool m_isPrinting;

		private Binding m_bindingAllowDrop;

		private double? m_fontSize;

		private HorizontalAlignment? m_horizontalAlignment;

		/// <summary>
		/// Each instance starts with its own white brush.
		/// </summary>
		private SolidColorBrush m_printElementBackground = new SolidColorBrush(Colors.White);

		#endregion Member Variables

		#region Constructor

		public PrintElementViewModel() {}

		#endregion // Constructor

		#region Properties

		public PrintCellVM ParentCell { get; set; }

		public virtual object Content
		{
			get { return m_content; }
			set
			{
				// Minimum sizes are refreshed only when the content actually changes; if the new
				// content is not a FrameworkElement, the previous minimums stay.
				if (SetProperty(value, ref m_content))
				{
					var content = m_content as FrameworkElement;
					if (content != null)
					{
						MinWidth = content.MinWidth;
						MinHeight = content.MinHeight;
					}
				}
			}
		}

		/// <summary>
		/// This property can be set to show mouse-over info for the user.
		/// </summary>
		public string StatusText
		{
			get { return m_statusText; }
			set { SetProperty(value, ref m_statusText); }
		}

		/// <summary>
		/// This property can be used to indicate if dropping is allowed.
		/// </summary>
		public virtual Binding AllowDropBinding
		{
			get { return m_bindingAllowDrop; }
			set { SetProperty(value, ref m_bindingAllowDrop); }
		}

		#region View

		public FrameworkElement View
		{
			get { return m_view; }
			set { SetProperty(value, ref m_view); }
		}
		#endregion // View

		public virtual SolidColorBrush PrintElementBackGround
		{
			get { return m_printElementBackground; }
			set { SetProperty(value, ref m_printElementBackground); }
		}

		/// <summary>
		/// Null means the element has no preferred width; subclasses override it to supply one.
		/// </summary>
		[CloneIgnore]
		public virtual double? DefaultWidth => null;

		[CloneIgnore]
		public virtual double? DefaultHeight => null;

		#region Width & Height

		public double Width
		{
			get { return m_width; }
			set { SetProperty(value, ref m_width); }
		}

		public double Height
		{
			get { return m_height; }
			set { SetProperty(value, ref m_height); }
		}

		public double MinWidth
		{
			get { return m_minWidth; }
			set { SetProperty(value, ref m_minWidth); }
		}

		public double MinHeight
		{
			get { return m_minHeight; }
			set { SetProperty(value, ref m_minHeight); }
		}

		#endregion // Width & Height

		#region Sessions

		public virtual IList<ISession> Sessions
		{
			get { return m_sessions; }
			set
			{
				// OnSessionsUpdated runs only when SetProperty reports a change, so assigning the
				// same list does not trigger it.
				if (SetProperty(value, ref m_sessions))
					OnSessionsUpdated();
			}
		}

		protected virtual void OnSessionsUpdated() { }

		#endregion

		/// <summary>
		/// Both are read from the suite configuration on every access; PrintSettings is null when
		/// no settings manager is available.
		/// </summary>
		public static ISettingsManager SettingsManager => SuiteProps.Configuration.SettingsManager;
		public static PrintSettings PrintSettings => SettingsManager?.GetSetting<PrintSettings>();

		public Control SettingsView
		{
			get { return m_settingsView; }
			set { SetProperty(value, ref m_settingsView); }
		}

		public bool HasTextTools { get; set; }

		public bool HasFontSize { get; set; }

		public bool HasHorizontalAlignment { get; set; }

		public virtual IClient Client
		{
			get { return m_client; }
			set { SetProperty(value, ref m_client); }
		}

		public virtual IUser User
		{
			get { return m_user; }
			set { SetProperty(value, ref m_user); }
		}

		#endregion // Properties

		#region Template & Serializer Properties

		[JsonProperty]
		public string GroupId
		{
			get { return m_groupId; }
			set { SetProperty(value, ref m_groupId); }
		}

		[JsonIgnore]
		public string LocalizedGroupId => m_groupId.LocalizedGroupId();

		/// <summary>
		/// Elements without an ear side return (Earside)(-1), the same value
		/// PrintTemplateVM.GetGroupSide starts its intersection from.
		/// </summary>
		[JsonIgnore]
		public virtual Earside GroupSide => (Earside)(-1);

		public string Name
		{
			get { return m_name; }
			set { SetProperty(value, ref m_name); }
		}

		#region Printing

		public virtual bool IsPrinting
		{
			get { return m_isPrinting; }
			set
			{
				SetProperty(value, ref m_isPrinting);
			}
		}

		#endregion // Printing

		public bool AllowDrop
		{
			get => m_allowDrop;
			set => SetProperty(value, ref m_allowDrop);
		}

		#region FontSize Properties with Notify

		/// <summary>
		/// NullValueHandling.Include writes null explicitly, so a template saved without a font
		/// size still records this property.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Include)]
		public virtual double? FontSize
		{
			get
			{
				return m_fontSize;
			}
			set
			{
				SetProperty(value, ref m_fontSize);
			}
		}

		#endregion // FontSize Properties with Notify

		#region HorizontalAlignment Properties with Notify

		[JsonProperty(NullValueHandling = NullValueHandling.Include)]
		public virtual HorizontalAlignment? HorizontalAlignment
		{
			get
			{
				return m_horizontalAlignment;
			}
			set
			{
				SetProperty(value, ref m_horizontalAlignment);
			}
		}
		#endregion // HorizontalAlignment Properties with Notify

		// Type of this element
		public Type Type => GetType();

		/// <summary>
		/// Overrides such as the header image element set up their own state first and then call
		/// this to mark the element loaded.
		/// </summary>
		public virtual bool Load(bool printing)
		{
			m_isLoaded = true;
			return true;
		}

		public bool IsLoaded => m_isLoaded;

		public virtual void OnDropped(PrintCellVM cellVm)
		{ }

		#endregion // Template Properties

		#region Other methods

		public void SetAllowDropBinging<T>(T viewModel)
		{
			// The field is assigned directly, so no change notification is raised for
			// AllowDropBinding; the binding reads AllowDrop from the given object one way.
			m_bindingAllowDrop = new Binding("AllowDrop") { Source = viewModel, Mode = BindingMode.OneWay };
		}

		public void SessionCollectionConvert(ObservableCollection<ISession> collection)
		{
			// The cast uses as, so a collection that does not implement
			// IObservableCollection<ISession> leaves Sessions null.
			this.Sessions = collection as IObservableCollection<ISession>;
		}

		#endregion // Other methods

		#region Helper Methods

		protected override void SetUnsavedDataProperty(string propertyName)
		{
			// GetType looks on the runtime type, so subclass properties count, and IsDefined with
			// true also accepts inherited attributes. A name with no matching property yields null
			// and leaves HasUnsavedData untouched.
			var propertyInfo = this.GetType().GetProperty(propertyName);

			if (propertyInfo?.IsDefined(typeof(JsonPropertyAttribute), true) == true)
				HasUnsavedData = true;
		}

		protected virtual void CloneTo(PrintElementViewModel vm)
		{
			// Sessions, client, user, content and views are assigned as references, so the clone
			// shares those objects with the source.
			vm.HasUnsavedData = HasUnsavedData;
			vm.Sessions = m_sessions;
			vm.Client = m_client;
			vm.User = m_user;
			// Content is assigned before MinWidth and MinHeight, so the minimums copied by the
			// Content setter are then overwritten with the source's values.
			vm.Content = m_content;
			vm.MinWidth = MinWidth;
			vm.MinHeight = MinHeight;
			vm.SettingsView = m_settingsView;
			vm.View = m_view;
			vm.GroupId = GroupId;
			vm.Name = Name;
		}

		public override object Clone()
		{
			var vm = new PrintElementViewModel();

			CloneTo(vm);

			return vm;
		}

		#endregion //Helper Methods
	}
}
