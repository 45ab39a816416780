/*
 * Image element whose picture and crop come from the header settings dictionaries, keyed by
 * HeaderId, rather than from the template itself. Source and CropRect are JsonIgnore and read
 * straight from those dictionaries. Setting them writes to both the base image and the dictionary,
 * so elements with the same HeaderId share one image. Load refreshes the base source from the
 * dictionary before the base load runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Common.Localization.Properties;
using Common.Print.Model;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Standard
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintHeaderImageElementViewModel : PrintImageElementViewModel
	{
		private int m_headerId = 1;

		#region Constructor

		public PrintHeaderImageElementViewModel()
		{
			Name = PrintModuleResources.CommonLogoPicture;
			GroupId = "Header";

			UpdateStatusText();
		}

		#endregion // Constructor

		#region Image Properties

		private Dictionary<int, string> HeaderImage => PrintHeaderSettings.HeaderImage;
		private Dictionary<int, Rect?> HeaderImageCrops => PrintHeaderSettings.HeaderImageCrops;

		[JsonProperty]
		public int HeaderId
		{
			get { return m_headerId; }
			set
			{
				// Changing the id calls UpdateImageSource and refreshes the status text; setting
				// the same id does nothing.
				if (SetProperty(value, ref m_headerId))
				{
					UpdateImageSource();
					UpdateStatusText();
				}
			}
		}

		[JsonIgnore]
		public override Rect? CropRect
		{
			get
			{
				// An id with no entry yields null rather than throwing.
				return HeaderImageCrops.TryGetValue(m_headerId, out var rect) ? rect : null;
			}

			set
			{
				if (base.CropRect != value)
				{
					base.CropRect = value;
					HeaderImageCrops[m_headerId] = value;
				}
			}
		}

		[JsonIgnore]
		public override string Source
		{
			get { return HeaderImage.TryGetValue(m_headerId, out string src) ? src : null; }
			set
			{
				if (base.Source != value)
				{
					base.Source = value;
					HeaderImage[m_headerId] = value;
				}
			}
		}

		#endregion // Image Properties

		#region Other methods

		private void UpdateStatusText()
		{
			StatusText = Name;
		}

		#endregion // Other methods

		public override bool Load(bool printing)
		{
			// Setting base.Source directly bypasses the override, so the dictionary is read but
			// not written back.
			base.Source = (HeaderImage.TryGetValue(m_headerId, out string src)) ? src : null;
			return base.Load(printing);
		}
	}
}
