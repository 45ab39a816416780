/*
 * Display options for tympanometry results: the scale factor, whether norms are shown and whether
 * the reflex graph is reversed. Each is grouped under View_Group for the settings UI and raised
 * through SetProperty.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;

namespace Common.Config.TestSettings.Impedance
{
	public class TympSettings : Settings
	{
		#region Fields
		private TympScaleFactor m_scaleFactor;
		/// <summary>
		/// Norms are shown by default. The other two options start at their type defaults.
		/// </summary>
		private bool m_showNorm = true;
		private bool m_reverseReflexGraph;
		#endregion Fields

		#region Properties

		[Group("View_Group")]
		[Label("ScaleFactor_Desc")]
		[View(ViewType.ComboBox)]
		public TympScaleFactor ScaleFactor
		{
			get
			{
				return m_scaleFactor;
			}
			set
			{
				SetProperty(value, ref m_scaleFactor);
			}
		}

		[Group("View_Group")]
		[Label("ShowNorm_Desc")]
		public bool ShowNorm
		{
			get
			{
				return m_showNorm;
			}
			set
			{
				SetProperty(value, ref m_showNorm);
			}
		}

		[Group("View_Group")]
		[Label("ReverseReflexGraph_Desc")]
		public bool ReverseReflexGraph
		{
			get
			{
				return m_reverseReflexGraph;
			}
			set
			{
				SetProperty(value, ref m_reverseReflexGraph);
			}
		}

		#endregion Properties

	}
}
