/*
 * Adds an ear side to a print element and keeps it consistent with the SwitchDualGraphs general
 * setting across serialization. Before serializing, the current setting is stored in
 * EarsidesSwapped. After deserializing, if swapping is allowed and the stored value differs from
 * the current setting, a single-side ear side is flipped to its opposite and the stored flag is
 * brought up to date. Changing Earside calls the OnEarsideChanged hook only once the element is
 * loaded. Cloning copies the ear side, the swap permission and the stored flag after the base
 * fields.
 */
using System;
using System.Runtime.Serialization;
using Common.Config.TestSettings;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Standard
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintElementEarsideViewModel : PrintElementViewModel
	{
		#region Member Variables

		protected Earside m_earside = Earside.Right;

		protected bool m_canSwapEarsides = true;

		#endregion Member Variables

		#region Constructor

		public PrintElementEarsideViewModel() { }

		#endregion Constructor

		#region Properties

		[JsonProperty]
		public Earside Earside
		{
			get { return m_earside; }
			set
			{
				// Assigning the same value returns early, so neither the hook nor a change
				// notification fires.
				if (value == m_earside)
					return;
				m_earside = value;

				// IsLoaded is only set by Load, so values assigned during construction or
				// deserialization do not reach the subclass hook.
				if(IsLoaded)
					OnEarsideChanged();
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Replaces the base value (Earside)(-1) with this element's own side, which
		/// PrintTemplateVM.GetGroupSide intersects across cells.
		/// </summary>
		[JsonIgnore]
		public override Earside GroupSide => Earside;

		#endregion // Properties

		#region Methods

		protected virtual void OnEarsideChanged()
		{ }

		#endregion Methods

		#region Template & Serializer Properties

		/// <summary>
		/// Indicates if the earsides is swapped in the settings. This is important to know if earsides should be 
		/// swapped when loading a template that was saved with different settings.
		/// </summary>
		[JsonProperty]
		public bool EarsidesSwapped
		{
			get => m_earsidesSwapped;
			set => SetProperty(value, ref m_earsidesSwapped);
		}

		private bool m_earsidesSwapped;

		#endregion // Template & Serializer Properties

		#region Serialization

		[OnSerializing]
		internal void OnSerializing(StreamingContext context)
		{
			EarsidesSwapped = SettingsManager.GetSetting<GeneralSettings>().SwitchDualGraphs;
		}

		[OnDeserialized]
		internal void OnDeserialized(StreamingContext context)
		{
			// A flip happens only when the setting in force at save time differs from the current
			// one; for example, saved with false and loaded with true turns Right into
			// Right.Opposite().
			if (m_canSwapEarsides && m_earsidesSwapped != SettingsManager.GetSetting<GeneralSettings>().SwitchDualGraphs)
			{
				// Values that are not single-side are left as they are, but the stored flag is
				// still updated below.
				if (m_earside.IsSingleSide())
				{
					Earside = m_earside.Opposite();
				}

				// saving value so client settings is not interfered with
				EarsidesSwapped = SettingsManager.GetSetting<GeneralSettings>().SwitchDualGraphs;
			}
		}

		#endregion // Serialization
		
		#region Clone and CloneTo

		protected override void CloneTo(PrintElementViewModel clone)
		{
			base.CloneTo(clone);
			
			if (clone is PrintElementEarsideViewModel cloneVm)
			{
				cloneVm.Earside = Earside;
				// Copied through the field because it has no public property.
				cloneVm.m_canSwapEarsides = m_canSwapEarsides;
				cloneVm.EarsidesSwapped = EarsidesSwapped;
			}
		}

		public override object Clone()
		{
			var vm = new PrintElementEarsideViewModel();

			CloneTo(vm);

			return vm;
		}

		#endregion // Clone and CloneTo
	}
}
