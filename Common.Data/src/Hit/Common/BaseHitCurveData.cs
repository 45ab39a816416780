/*
 * Serves as the shared base for HIT curve data, holding conditions, comment, color and creation
 * time. Each property change goes through SetProperty. Clone deep-copies the conditions so that
 * copies never share them.
 */
using System;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.Common;
using System.Windows.Media;

namespace Common.Data.Hit.Common
{
    /// <inheritdoc cref="IHitCurveData" />
    [JsonObject]
    public class BaseHitCurveData : ObservableData, IHitCurveData, ICurveDataComment
    {
        #region Public

        /// <summary>
        /// Condition
        /// </summary>
        public HitDataConditions Conditions
        {
            get => m_conditions;
            set
            {
                // Description depends on the conditions, so listeners hear that it changed only
                // when SetProperty reports a real change.
                if (SetProperty(value, ref m_conditions))
                {
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary> The Curve Description </summary>
        [JsonIgnore]
        [CloneIgnore]
        public virtual string Description
        {
            // In the base class there is no description, and the protected setter throws its value
            // away. Subclasses override it.
            get => null;
            protected set { }
        }

        /// <inheritdoc />
        public string Comment
        {
            get => m_comment;
            set => SetProperty(value, ref m_comment);
        }

        /// <summary> Gets or sets the curve color </summary>
        public Color? Color
        {
            get => m_color;
            set => SetProperty(value, ref m_color);
        }

        /// <inheritdoc />
        public DateTime CreateTime
        {
            get => m_createTime;
            set => SetProperty(value, ref m_createTime);
        }

        #endregion

        #region Overrides

        /// <inheritdoc/>
        public override bool IgnoreDataObservableProperty(string propertyName)
        {
            // Color is added to the names the base ignores. A color change is therefore set apart
            // from the base's data-property handling.
            return base.IgnoreDataObservableProperty(propertyName) || propertyName == nameof(Color);
        }

        /// <inheritdoc/>
        public override object Clone()
        {
            // base.Clone copies the fields first. The conditions reference is then replaced, so
            // the copy and the source don't share one object.
            var res = (BaseHitCurveData)base.Clone();
            if (this.m_conditions != null)
            {
                res.m_conditions = (HitDataConditions)this.m_conditions.Clone();
            }
            return res;
        }

        #endregion

        #region Protected and private

        /// <summary> Comment of the curve </summary>
        protected string m_comment;

        /// <summary> Color of the curve </summary>
        protected Color? m_color;

        /// <summary> Conditions of the curve </summary>
        protected HitDataConditions m_conditions = new HitDataConditions();

        /// <summary> Creation time of the curve </summary>
        protected DateTime m_createTime = DateTime.Now;

        #endregion
    }
}
