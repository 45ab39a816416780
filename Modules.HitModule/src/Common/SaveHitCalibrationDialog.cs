/*
 * Button-less dialog that saves the HIT calibration to the device while showing a saving text.
 * Becoming shown starts a wait cursor and runs Save on a background task. Save raises CloseCommand
 * when done, even if saving throws, and hiding disposes the wait cursor. m_canClose refuses to
 * close while m_saving is set.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Modules.HitModule.ViewModels.Common
{
	public class SaveHitCalibrationDialog : BaseDialogViewModel
	{
		private readonly Cores.Hit.HitControl m_hitControl;
		private readonly IDialogHelper m_dialogHelper;

		public SaveHitCalibrationDialog(Cores.Hit.HitControl hitControl, IDialogHelper dialogHelper)
		{
			m_hitControl = hitControl;
			m_dialogHelper = dialogHelper;
			m_canClose = button =>
			{
				return !m_saving;
			};
			// With no buttons, closing comes from Save through CloseCommand.
			m_buttons.Clear();
		}

		protected override FrameworkElement GenerateView()
		{
			return new TextBlock
			{
				Text = Resources.Saving_to_eprom,
				FontSize = 24,
				Margin = new Thickness(20)
			};
		}

		private bool m_saving;
		private WaitCursor waitCursor;

		public override bool IsShown
		{
			get => base.IsShown;

			set
			{
				if (IsShown == value)
					return;
				base.IsShown = value;
				if (IsShown)
				{
					waitCursor = new WaitCursor();
					// Save runs on a thread-pool thread, so the device write does not block the UI
					// thread.
					var task = new System.Threading.Tasks.Task(Save);
					task.Start();
				}
				else
				{
					waitCursor.Dispose();
					waitCursor = null;
				}
			}
		}

		private void Save()
		{
			lock(this)
			{ 
				m_saving = true;
				try
				{
					m_hitControl.HitCore.HitCalibration.Save(Earside.Right);
				}
				finally
				{
					// Cleared before CloseCommand so that m_canClose allows the close.
					m_saving = false;
					CloseCommand.Execute(null);
				}
			}
		}


		/// <summary>
		/// Saving starts from the IsShown setter once the helper shows this dialog.
		/// </summary>
		public void SaveToEprom()
		{
			m_dialogHelper.ShowDialog(this);
		}
	}
}
