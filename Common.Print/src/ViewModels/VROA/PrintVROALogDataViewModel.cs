/*
 * Prints the VROA test log as plain text in a FlowDocument that is created lazily. Assigning
 * Sessions selects the VROA module session and refills the document straight away. Load only
 * installs a new journal view as Content and, when not printing, an empty settings view. The
 * document text comes from the log lines of the session's first VROA data set.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;

using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Tinnitus;
using Common.Data.VROA;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Standard;

using Seldavex.MvvmTools.Helpers.Implementations;

using Newtonsoft.Json;

namespace Common.Print.ViewModels.VROA
{
	/// <summary>
	/// A Print ViewModel to display the VROA Log Data
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintVROALogDataViewModel : PrintElementViewModel
	{
		private FlowDocument m_flowDocument;
		private ISession m_vroaSession;

		public PrintVROALogDataViewModel()
		{
			Name = PrintModuleResources.VRALogDataHeader;
			GroupId = PrintElementGroupId.VROA;

			StatusText = Name;
		}

		#region Overwrittens

		public override double? DefaultWidth => 315;
		public override double? DefaultHeight => 190;

		public string JournalLabel => VRAResources.VROALogData;

		public string JournalHeader => null;

		public override bool Load(bool printing)
		{
			base.Load(printing);

			var view = new PrintJournalElementView();
			Content = view;

			if (!printing)
			{
				SettingsView = new EmptyElementSettingsView();
			}

			return true;
		}

		[CloneIgnore]
		public override IList<ISession> Sessions
		{
			get => base.Sessions;
			set
			{
				base.Sessions = value;

				if (Sessions != null)
				{
					m_vroaSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.VROA);
				}

				LoadText();
			}
		}

		/// <summary>
		/// Created on first access and then reused, so LoadText replaces the document's blocks
		/// rather than the document itself.
		/// </summary>
		public FlowDocument Document => m_flowDocument ?? (m_flowDocument = new FlowDocument());

		#endregion

		private void LoadText()
		{
			// Cleared first, so a missing session or data set leaves an empty document rather than
			// a previous session's log.
			Document.Blocks.Clear();

			if (m_vroaSession == null)
			{
				return;
			}

			// Only the VROA test type is searched here, unlike the audiogram elements, which also
			// accept the traditional test.
			var vroaDataSet = m_vroaSession.FirstOrDefault(n => n.TestId == TestId.VROA) as VROADataSet; ;
			if (vroaDataSet == null)
			{
				return;
			}

			// With no log lines the document stays empty.
			if (vroaDataSet.TestLogData != null && vroaDataSet.TestLogData.Count != 0)
			{
				var sb = new StringBuilder();

				foreach (string t in vroaDataSet.TestLogData)
				{
					// Lines are appended with no separator, so line breaks appear only where the
					// strings themselves contain them.
					sb.Append(t);
				}

				// The joined text is encoded as UTF-8 and loaded over the whole document range as
				// DataFormats.Text, which replaces its content with plain text. The using
				// declaration disposes the stream when the method returns.
				using var ms = new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString()));
				var textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
				textRange.Load(ms, DataFormats.Text);
			}
		}
	}
}
