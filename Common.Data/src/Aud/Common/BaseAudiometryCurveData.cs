/*
 * Holds the settings shared by one audiometry curve (ear, signal, pulsing, audio mode, aided
 * state, transducer, comment and extra data) on top of an observable collection of points. A
 * masked subclass adds the masking ear, signal and transducer. Each setter goes through
 * SetProperty and is skipped while the curve is read-only. SetClone copies these settings into
 * another instance. The masked override runs the base copy first, then copies the masking fields
 * when the target is itself masked.
 */
using System;

using System.Windows.Threading;
using Common.Data.Aud.QuickSin;
using Common.Data.Helpers;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

#region

#endregion

namespace Common.Data.Aud.Common
{
	/// <summary>
	/// Property setters ignore writes while IsReadOnly is set, so SetClone must run before a clone
	/// is made read-only.
	/// </summary>
	[JsonObject()]
	public class BaseAudiometryCurveData<T> : AsyncObservableDataCollection<T>, IBaseAudiometryCurveData, ICurveDataComment
			where T : class, IData
	{
		public BaseAudiometryCurveData()
		{
		}

		internal BaseAudiometryCurveData(Dispatcher dispatcher) : base(dispatcher)
		{
		}

		public Earside Earside
		{
			get => m_earside;
			set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_earside, nameof(Earside));
				}
			}
		}

		public SignalType Signal
		{
			get => m_signal;
			set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_signal, nameof(Signal));
				}
			}
		}

		public bool IsPulsed
		{
			get => m_isPulsed; set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_isPulsed, nameof(IsPulsed));
				}
			}
		}

		public AudioMode AudioMode
		{
			get => m_audioMode;
			set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_audioMode, nameof(AudioMode));
				}
			}
		}

		public bool IsAided
		{
			get => m_isAided;
			set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_isAided, nameof(IsAided));
				}
			}
		}

		public TransducerData TransducerData
		{
			get => m_transducerData;
			set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_transducerData, nameof(TransducerData));
				}
			}
		}

		public string Comment
		{
			get => m_comment;
			set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_comment, nameof(Comment));
				}
			}
		}

		/// <summary>
		/// A null ExtraData is left out of the JSON rather than written as null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public object ExtraData
		{
			get => m_extraData;
			set
			{
				if(!IsReadOnly)
				{

					SetProperty(value, ref m_extraData, nameof(ExtraData));
				}
			}
		}

		#region Methods

		/// <summary>
		/// Overrides call this base first, as the masked subclass does, so the shared settings are
		/// copied before the subclass fields.
		/// </summary>
		protected virtual void SetClone(BaseAudiometryCurveData<T> clone)
		{
			// TransducerData is shared by reference between the original and the clone.
			clone.TransducerData = m_transducerData;
			// String.Clone returns the same instance, so the comment text is shared. The
			// null-conditional leaves a null comment as null.
			clone.Comment = (string)Comment?.Clone();
			clone.Earside = m_earside;
			clone.AudioMode = m_audioMode;
			clone.Signal = m_signal;
			clone.IsPulsed = m_isPulsed;
			clone.IsAided = m_isAided;
			// ExtraData is assigned to the field, bypassing the read-only check. It is cloned only
			// when it implements ICloneable; otherwise it is shared.
			clone.m_extraData = m_extraData is ICloneable cloneable ? cloneable.Clone() : m_extraData;
		}

		#endregion

		#region Data

		/// <summary>
		/// The ear and the masking ear start as Undefined and the audio mode starts as HL. The
		/// other fields start at their type defaults.
		/// </summary>
		protected Earside m_earside = Earside.Undefined;
		protected SignalType m_signal;
		protected bool m_isPulsed;
		protected AudioMode m_audioMode = AudioMode.HL;
		protected string m_comment;
		protected bool m_isAided;
		/// <summary>
		/// Unlike the other fields this one is private, so subclasses reach the transducer only
		/// through the property and its read-only check.
		/// </summary>
		TransducerData m_transducerData;
		protected object m_extraData;

		#endregion
	}

	public class BaseMaskedAudiometryCurveData<T> : BaseAudiometryCurveData<T>, IBaseAudiometryMaskedCurveData
			where T : class, IData
	{
		public BaseMaskedAudiometryCurveData()
		{
		}

		internal BaseMaskedAudiometryCurveData(Dispatcher dispatcher) : base(dispatcher)
		{
		}

		/// <summary>
		/// Order 1 puts the masking properties after the members that keep Newtonsoft's default
		/// order when serialized.
		/// </summary>
		[JsonProperty(Order = 1)]
		public Earside MaskingEarside
		{
			get => m_maskingEarside;
			set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_maskingEarside, nameof(MaskingEarside));
				}
			}
		}

		[JsonProperty(Order = 1)]
		public SignalType MaskingSignal
		{
			get => m_maskingSignal;
			set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_maskingSignal, nameof(MaskingSignal));
				}
			}
		}

		[JsonProperty(Order = 1)]
		public TransducerData MaskingTransducerData
		{
			get => m_maskingTransducerData;
			set
			{
				if(!IsReadOnly)
				{
					SetProperty(value, ref m_maskingTransducerData, nameof(MaskingTransducerData));
				}
			}
		}

		/// <summary>
		/// Masking counts as present whenever a masking ear is set; the setter does nothing.
		/// </summary>
		[JsonIgnore]
		public virtual bool HaveMasked
		{
			get => m_maskingEarside != Earside.Undefined;
			// Subclasses may call this setter but it stores nothing, so HaveMasked changes only
			// through MaskingEarside.
			protected set {}
		}

		protected override void SetClone(BaseAudiometryCurveData<T> clone)
		{
			base.SetClone(clone);
			// When the target is a plain curve the type test fails, so only the shared settings
			// are copied.
			if(clone is BaseMaskedAudiometryCurveData<T> masked)
			{
				masked.MaskingEarside = m_maskingEarside;
				masked.MaskingSignal = m_maskingSignal;
				// The masking transducer is assigned by reference, the same way the base shares
				// TransducerData.
				masked.MaskingTransducerData = m_maskingTransducerData;
			}
		}

		protected SignalType m_maskingSignal;
		protected TransducerData m_maskingTransducerData;
		protected Earside m_maskingEarside = Earside.Undefined;
	}
}
