/*
 * User control for the ACT graph; one constructor sets its data context before loading XAML.
 */
using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Aud.ACT
{
	public partial class ActPsychoGraph : UserControl
	{
		public ActPsychoGraph()
		{
			InitializeComponent();
		}

		public ActPsychoGraph(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
