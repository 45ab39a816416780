/*
 * Describes the VROA logging legend print element, with a default size of 680 by 55 and a legend
 * view built each time it is loaded.
 */
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Modules.VROAModule.Print.Views;

namespace Modules.VROAModule.ViewModels
{
	public class PrintLoggingLegendViewModel : PrintElementViewModel
    {
        public PrintLoggingLegendViewModel()
        {
            Name = "PrintLoggingLegend";
            GroupId = PrintElementGroupId.VROA;
            StatusText = Name;
        }

        public override double? DefaultHeight => 55;
        public override double? DefaultWidth => 680;

		public override bool Load(bool printing)
		{
			base.Load(printing);

			Content = new PrintLoggingLegendView(this);

			if (Content != null)
			{
				if (!printing)
				{
					// The settings view is a separate view instance from Content and is created
					// only when not printing.
					SettingsView = new PrintLoggingLegendView(this);
				}

				return true;
			}

			return true;
		}
	}
}
