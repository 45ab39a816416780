/*
 * Holds one otoscopy image as encoded bytes, with its type, ear side, label, description, creation
 * time, selection flag and an AI response text. SetBitmap encodes a bitmap through BitmapHelper in
 * the shared DefaultImageFormat, and GetBitmap decodes the stored bytes back. HasData also
 * requires image bytes.
 */
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Common.Data.Vo {
  public class VoDataImage : Helpers.ObservableData {
    
    /// <summary>
    /// Static and public, so changing it changes ImageFormat on every instance, even for bytes
    /// encoded earlier in another format.
    /// </summary>
    public static ImageFormat DefaultImageFormat = ImageFormat.Jpeg;

    private VoDataType m_voType = VoDataType.InsideEar;
    private Earside m_earside;
    private string m_label;
    private string m_description;
    private DateTime m_created = DateTime.Now;

    private byte[] m_image;
    private bool m_isSelected;

    private string m_aiResponse;

    public VoDataType VOType {
      get => m_voType;
      set => SetProperty(value, ref m_voType);
    }

    public Earside Earside {
      get => m_earside;
      set => SetProperty(value, ref m_earside);
    }

    public string Label {
      get => m_label;
      set => SetProperty(value, ref m_label);
    }

    public string Description {
      get => m_description;
      set => SetProperty(value, ref m_description);
    }

    public byte[] Image {
      get => m_image;
      set => SetProperty(value, ref m_image);
    }

    [JsonIgnore]
    public ImageFormat ImageFormat => DefaultImageFormat;

    public void SetBitmap(Bitmap bitmap) {
      // Writes the field directly, so no change for Image is raised; a null bitmap clears the
      // image.
      m_image = bitmap != null ? BitmapHelper.BitmapToBytes(bitmap, ImageFormat, 90) : null;
    }

    public Bitmap GetBitmap() {
      return BitmapHelper.BytesToBitmap(m_image);
    }

    [JsonIgnore, CloneIgnore]
    public override bool HasData => base.HasData && m_image != null;

    public DateTime Created {
      get => m_created;
      set => SetProperty(value, ref m_created);
    }

    [JsonIgnore]
    public bool IsSelected {
      get => m_isSelected;
      set => SetProperty(value, ref m_isSelected);
    }

    public string AIResponse {
      get => m_aiResponse;
      set => SetProperty(value, ref m_aiResponse);
    }

    /// <summary>
    /// Fields are set directly, skipping SetProperty, so building the clone raises no
    /// notifications; the byte array is copied, so the clone's image is independent.
    /// </summary>
    public override object Clone() {
      return new VoDataImage() {
        m_voType = m_voType,
        m_earside = m_earside,
        m_label = m_label,
        m_description = m_description,
        m_isSelected = m_isSelected,
        m_created = m_created,
        m_image = (byte[]) m_image?.Clone(),
        m_aiResponse = m_aiResponse
      };
    }

  }
}
