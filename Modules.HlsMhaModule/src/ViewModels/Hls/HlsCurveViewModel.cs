using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Aud;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Data.Aud.Common;

namespace Modules.HlsMhaModule.ViewModels.Hls
{
    /// <summary>
    /// Model para las curvas con los datos del HLS3
    /// </summary>
    internal class HlsCurveViewModel : PropertyChangeHelper
    {
        private readonly string m_name;
        /// <summary>
        /// Created once and never replaced, so bindings to Curves stay valid.
        /// </summary>
        private readonly IObservableCollection<AudiometryCurveData> m_curves = new ObservableCollection<AudiometryCurveData>();
        private readonly bool m_isReadOnly;

        #region Constructors

        /// <summary>
        /// Contructor de la clase. 
        /// </summary>
        /// <param name="curveData">
        ///     Datos de la curva que se utilizan para construir el objeto ViewModel. Si es nula se
        ///     creará una nueva curva vacía editable
        ///  </param>
        public HlsCurveViewModel(AudiometryCurveData curveData)
        {
            // With no curve the view model starts empty and editable under the custom name.
            if (curveData == null)
            {
                m_name = Resources.Custom;
            }
            else
            {
                Curves.Add(curveData);
                // The name comes from the curve's transducer and is null if the transducer data or
                // transducer is missing.
                m_name = curveData.TransducerData?.Transducer?.LocalName;
                m_isReadOnly = true;
            }
        }
        #endregion Constructors

        public void SetCurve(AudiometryCurveData dataCurve)
        {
            // At most one curve per ear side is kept: an existing curve with the same Earside is
            // removed before the new one is added, so the collection raises a remove and then an
            // add. A null dataCurve throws here when the collection is not empty.
            var last = m_curves.FirstOrDefault(n => n.Earside == dataCurve.Earside);
            if (last != null)
            {
                m_curves.Remove(last);
            }

            m_curves.Add(dataCurve);
        }


        #region Properties
        /// <summary>
        /// Gets Name
        /// </summary>
        public string Name => m_name;

        /// <summary>
        /// Gets Transducer
        /// </summary>
        public ITransducer Transducer => Curves.FirstOrDefault()?.TransducerData?.Transducer;

        /// <summary>
        /// Gets a value indicating whether IsReadOnly
        /// </summary>
        public bool IsReadOnly => m_isReadOnly;

        /// <summary>
        /// Gets Curves
        /// </summary>
        public IObservableCollection<AudiometryCurveData> Curves => m_curves;
        #endregion Properties
    }
}
