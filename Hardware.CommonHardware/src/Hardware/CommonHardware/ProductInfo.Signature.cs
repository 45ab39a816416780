using System;
using System.Text;

namespace Hardware.CommonHardware
{
    // The members of ProductInfo that the first commit does not hold: reading the product signature
    // from the device, its text, and writing it back (supervisor only).
    public partial class ProductInfo
    {
        /// <summary>
        /// Keeps the settings and, when a mode switch is given, reads the device's product signature.
        /// Without a mode switch, or when the device gives none, no signature is held.
        /// </summary>
        unsafe void Initialize(CModeSwitch* modeSwitch, ProductType[] productTypes, int presetFeatures)
        {
            m_modeSwitch = modeSwitch;
            m_productTypes = productTypes;
            m_presetFeatures = presetFeatures;
            m_productSignature = null;
            if (modeSwitch == null)
                return;
            CProductSignature* signature = (CProductSignature*)Module1.@new((uint)sizeof(CProductSignature));
            if (Module1.ModeSwitchReadSignature(modeSwitch, signature))
                m_productSignature = signature;
            else
                Module1.delete(signature, (uint)sizeof(CProductSignature));
        }

        /// <summary>
        /// The serial alone, or in long format one line per signature value; null without a signature.
        /// </summary>
        unsafe public virtual string GetText(bool longFormat = false)
        {
            if (m_productSignature == null)
                return null;
            if (!longFormat)
                return Serial;
            var text = new StringBuilder();
            text.AppendFormat("Serial: {0}\n", Serial);
            text.AppendFormat("Product code: {0}\n", ProductCode);
            text.AppendFormat("Options: 0x{0:X8}\n", Options);
            text.AppendFormat("Features: 0x{0:X8}\n", Features);
            text.AppendFormat("OEM: {0}\n", OEM);
            text.AppendFormat("Licensing: 0x{0:X8}", Licensing);
            if (!string.IsNullOrEmpty(m_licenseText))
                text.AppendFormat("\n{0}", m_licenseText);
            return text.ToString();
        }

        /// <summary>
        /// Writes new signature values to the device. Like WriteProductInfo, this needs an open
        /// device and a supervisor key; without them nothing changes and false is returned.
        /// </summary>
        unsafe public virtual bool Write(byte productCode, uint options, uint features, string serial, uint license, uint oem, string flags = null)
        {
            if (!CanWrite || m_modeSwitch == null)
                return false;
            CProductSignature* signature = m_productSignature;
            signature->ProductCode = productCode;
            signature->Options = options;
            signature->Features = features;
            signature->Licensing = license;
            signature->OEM = oem;
            if (serial != null)
            {
                int count = Math.Min(serial.Length, 15);
                for (int i = 0; i < count; i++)
                    signature->Serial[i] = serial[i];
                signature->Serial[count] = '\0';
            }
            return WriteProductInfo();
        }

        /// <summary>
        /// The modify dialog is the device's own native dialog, which is not part of this build, so
        /// nothing is modified.
        /// </summary>
        public virtual bool ShowModifyDialog()
        {
            return false;
        }
    }
}
