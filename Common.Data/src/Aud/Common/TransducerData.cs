/*
 * Records which transducer was used, together with the serial and calibration date in force for
 * one ear, and reports changes through PropertyChangeHelper. Identity is the triple of transducer
 * Id, serial and calibration date. Equals, GetHashCode and the ear-specific Equals overload all
 * compare those three, while Type is a separate settable copy that is not part of equality.
 */
using System;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

#region

#endregion

namespace Common.Data.Aud.Common
{
	public class TransducerData : PropertyChangeHelper
	{
		public TransducerData()
		{
		}

		public TransducerData(ITransducer transducer, Earside earside)
		{
			m_transducer = transducer;
			if(transducer != null)
			{
				// Serial and calibration time are read per ear from the transducer's calibration,
				// and without a calibration both stay null.
				m_calibrationDate = transducer.Calibration?.GetTime(earside);
				m_serial = transducer.Calibration?.GetSerial(earside);
				m_type = m_transducer.Type;
			}
		}

		public TransducerData(ITransducer transducer, string serial = null, DateTime? calibrationTime = null)
		{
			m_transducer = transducer;
			m_serial = serial;
			m_calibrationDate = calibrationTime;
			if(transducer != null)
			{
				m_type = m_transducer.Type;
			}
		}

		public ITransducer Transducer
		{
			get => m_transducer;
			set
			{
				#pragma warning disable IDE0046 // Convert to conditional expression
				if(SetProperty(value, ref m_transducer, nameof(Transducer)))
				{
					// Type follows the transducer only when the transducer actually changed and
					// reports a defined type; otherwise the previous Type is kept.
					if(m_transducer != null && m_transducer.Type != TransducerType.Undefined)
					{
						Type = m_transducer.Type;
					}
				}
				#pragma warning restore IDE0046 // Convert to conditional expression
			}
		}

		public string Serial
		{
			get => m_serial;
			set => SetProperty(value, ref m_serial, nameof(Serial));
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? CalibrationDate
		{
			get => m_calibrationDate;
			set => SetProperty(value, ref m_calibrationDate, nameof(CalibrationDate));
		}

		/// <summary>
		/// Follows Newtonsoft's ShouldSerialize convention: the date is written only when it is set
		/// and is not default(DateTime).
		/// </summary>
		public bool ShouldSerializeCalibrationDate()
		{
			if(m_calibrationDate != null)
			{
				return m_calibrationDate.Value != default(DateTime);
			}
			return false;
		}

		public TransducerType Type
		{
			get => m_type;
			set => SetProperty(value, ref m_type, nameof(Type));
		}

		#region Methods

		/// <summary>
		/// Checks the assigned transducer's own type, not the Type property, and returns false when
		/// no transducer is assigned.
		/// </summary>
		public bool IsType(TransducerType type)
		{
			return m_transducer?.Type == type;
		}

		public bool IsSubType(TransducerSubType subType)
		{
			return m_transducer?.SubType == subType;
		}

		public string GetName(bool shortName = false)
		{
			if(Transducer == null)
			{
				// With no transducer, the localized name of TransducerType.None is returned, and
				// "short" is passed to the converter for the short form.
				return EnumLocalizationConverter.Convert(TransducerType.None, shortName ? "short" : null);
			}
			return shortName ? Transducer.LocalName : Transducer.LongLocalName;
		}

		public bool Equals(ITransducer transducer, Earside earside)
		{
			if(transducer != null)
			{
				return
					Equals(transducer.Id, m_transducer?.Id) &&
					Equals(m_serial, transducer.Calibration?.GetSerial(earside)) &&
					Equals(m_calibrationDate, transducer.Calibration?.GetTime(earside));
			}
			return false;
		}

		public override bool Equals(object o)
		{
			if(o is TransducerData td)
			{
				return
					Equals(m_transducer?.Id, td.Transducer?.Id) &&
					Equals(m_serial, td.m_serial) &&
					Equals(m_calibrationDate, td.m_calibrationDate);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return (m_transducer?.Id, m_serial, m_calibrationDate).GetHashCode();
		}

		#endregion

		#region Data

		ITransducer m_transducer;
		DateTime? m_calibrationDate;
		string m_serial;
		TransducerType m_type;

		#endregion
	}
}
