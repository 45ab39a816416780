/*
 * Models a QuickSIN result. Each sentence keeps its scored words as a bit mask, where bit i stands
 * for word i of its text, and its Score is the count of set bits. A data point owns the sentence
 * collection and sums the sentence scores into its own Score whenever the collection changes or a
 * sentence reports a Score change. SnrLoss and Severity are derived from that sum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

#region

#endregion

namespace Common.Data.Aud.QuickSin
{
	public class QuickSinSentenceData : ObservableData
	{
		[JsonProperty()]
		public string Text
		{
			get => m_text;
			private set => m_text = value;
		}

		public bool IsScored
		{
			get => m_isScored;
			set => SetProperty(value, ref m_isScored, nameof(IsScored));
		}

		[JsonIgnore()]
		public int Score
		{
			get => m_score;
			set
			{
				// Setting Score fills the mask with the lowest bits, so 3 gives 0b111 = 7 and the
				// record of which words were marked is lost; zero clears the mask.
				if(Score == value)
				{
					return;
				}
				m_score = value;

				m_scoreMask = 0;
				for(var i = 0; i < value; ++i)
				{
					m_scoreMask |= 1 << i;
				}
				OnPropertyChanged(nameof(Score));
				OnPropertyChanged(nameof(ScoreMask));
			}
		}

		public int ScoreMask
		{
			get => m_scoreMask;
			set
			{
				// A changed mask recounts Score, which keeps the two values in step in this
				// direction as well.
				if(SetProperty(value, ref m_scoreMask, nameof(ScoreMask)))
				{
					UpdateScore();
				}
			}
		}

		public QuickSinSentenceData()
		{
		}

		public QuickSinSentenceData(string text)
		{
			m_text = text;
		}

		public QuickSinSentenceData(QuickSinSentenceData data)
		{
			m_text = data.Text;
			m_isScored = data.IsScored;
			m_scoreMask = data.ScoreMask;
			m_score = data.Score;
		}

		#region Methods

		public void SetScore(int index, bool isScored)
		{
			if(isScored)
			{
				ScoreMask |= 1 << index;
			}
			else
			{
				ScoreMask &= ~(1 << index);
			}
			// The sentence counts as scored once any word has been set or cleared, even if the
			// mask ends at zero.
			IsScored = true;
		}

		public bool GetScore(int index)
		{
			return 0 != (m_scoreMask & (1 << index));
		}

		void UpdateScore()
		{
			var score = 0;
			// Counts set bits by clearing the lowest one on each pass: 0b101 loses bit 0, then bit
			// 2, giving 2.
			for(var mask = m_scoreMask; 0 != mask; mask &= mask - 1)
			{
				++score;
			}
			m_score = score;
			OnPropertyChanged(nameof(Score));
		}

		public void Clear()
		{
			IsScored = false;
			// Clearing the mask goes through the setter, so Score drops to 0 and both
			// notifications fire.
			ScoreMask = 0;
		}

		public void CopyScoreFrom(QuickSinSentenceData data)
		{
			if(data == null)
			{
				return;
			}
			IsScored = data.IsScored;
			ScoreMask = data.ScoreMask;
		}

		/// <summary>
		/// Words are split on single spaces, and a leading &amp; marks a scoreable word and is
		/// stripped from Text. Bit i of the mask matches word i, counting every word, so for "The
		/// &amp;boy &amp;ran" with mask 0b100 only "ran" is scored. Null or empty text returns
		/// null.
		/// </summary>
		public static Word[] GetWords(string text, QuickSinSentenceData sentenceData = null)
		{
			if(string.IsNullOrEmpty(text))
			{
				return null;
			}
			var words = text.Split(' ');
			var result = new Word[words.Length];
			for(var i = 0; i < words.Length; ++i)
			{
				var word = words[i];
				var isScoreable = word.StartsWith("&");
				if(isScoreable)
				{
					word = word.Substring(1);
				}
				result[i] = new Word()
				{
					Text = word,
					IsScoreable = isScoreable,
					IsScored = sentenceData != null ? sentenceData.GetScore(i) : false,
				};
			}
			return result;
		}

		public Word[] GetWords()
		{
			return GetWords(Text, this);
		}

		#endregion

		#region Data

		string m_text;
		bool m_isScored;
		int m_scoreMask;
		int m_score;

		public struct Word
		{
			public string Text { get; set; }
			public bool IsScoreable { get; set; }
			public bool IsScored { get; set; }
		}

		#endregion
	}

	public class QuickSinDataPoint : ObservableData, IDisposable, ICloneable
	{
		public QuickSinDataPoint()
		{
			m_sentences.CollectionChanged += OnSentenceCollectionChanged;
			// The sentence observer is given OnSentenceDataChanged, which recomputes the total
			// only for Score changes.
			m_sentenceDataPropertyObserver = new CollectionElementPropertyObserver<QuickSinSentenceData>(m_sentences, OnSentenceDataChanged);
		}

		void OnSentenceDataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			switch(args.PropertyName)
			{
				case nameof(QuickSinSentenceData.Score):
					UpdateScore();
					break;
			}
		}

		void OnSentenceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
		{
			UpdateScore();
		}

		readonly ObservableCollection<QuickSinSentenceData> m_sentences = new ObservableCollection<QuickSinSentenceData>();

		public Earside Earside
		{
			get => m_earside;
			set => SetProperty(value, ref m_earside, nameof(Earside));
		}

		public int Level
		{
			get => m_level;
			set => SetProperty(value, ref m_level, nameof(Level));
		}

		public int? Level2
		{
			get => m_level2;
			set => SetProperty(value, ref m_level2, nameof(Level2));
		}

		public string ListName
		{
			get => m_listName;
			set => SetProperty(value, ref m_listName, nameof(ListName));
		}

		public bool IsAided
		{
			get => m_isAided;
			set => SetProperty(value, ref m_isAided, nameof(IsAided));
		}

		public QuickSinListType Type
		{
			get => m_type;
			set => SetProperty(value, ref m_type, nameof(Type));
		}

		public IList<QuickSinSentenceData> Sentences => m_sentences;

		public void Clear()
		{
			// Clearing fires CollectionChanged, which already recomputes the total; Score is then
			// set to 0 explicitly.
			m_sentences?.Clear();
			Score = 0;
		}

		[JsonIgnore]
		public double Score
		{
			get => m_score;
			set
			{
				// SnrLoss and Severity are derived from Score, so their notifications follow every
				// real change.
				if(SetProperty(value, ref m_score, nameof(Score)))
				{
					OnPropertyChanged(nameof(SnrLoss));
					OnPropertyChanged(nameof(Severity));
				}
			}
		}
		void UpdateScore()
		{
			Score = m_sentences.Sum(n => n.Score);
		}

		[JsonIgnore]
		public double SnrLoss => (25.5F) - Score;

		[JsonIgnore]
		public QuickSinSeverity Severity
		{
			get
			{
				var snrLoss = SnrLoss;
				// Each threshold is an exclusive upper bound: 5.5 is Mild, 2.5 is Normal, and 15
				// or more is Severe.
				if(snrLoss < 3)
				{
					return QuickSinSeverity.Normal;
				}
				if(snrLoss < 7)
				{
					return QuickSinSeverity.Mild;
				}
				if(snrLoss < 15)
				{
					return QuickSinSeverity.Moderate;
				}
				return QuickSinSeverity.Severe;
			}
		}


		public int? SetNumber
		{
			get => m_setNumber;
			set => SetProperty(value, ref m_setNumber, nameof(SetNumber));
		}

		/// <summary>
		/// Excluded from the generic clone; Clone below assigns the same instance to the copy.
		/// </summary>
		[Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore()]
		public TransducerData TransducerData
		{
			get => m_transducerData;
			set
			{
				if(!m_isReadOnly)
				{
					SetProperty(value, ref m_transducerData, nameof(TransducerData));
				}
			}
		}

		#region Data

		Earside m_earside;
		int m_level;
		int? m_level2;
		bool m_isAided;
		string m_listName;
		double m_score;
		int? m_setNumber;
		readonly CollectionElementPropertyObserver<QuickSinSentenceData> m_sentenceDataPropertyObserver;
		QuickSinListType m_type;
		TransducerData m_transducerData;

		#endregion

		#region IDisposable

		public void Dispose()
		{
			// Detaches the sentence observer and the collection handler, after which sentence
			// edits no longer update Score.
			m_sentenceDataPropertyObserver.Dispose();
			m_sentences.CollectionChanged -= OnSentenceCollectionChanged;
		}

		#endregion

		#region ICloneable

		public override object Clone()
		{
			var clone = (QuickSinDataPoint)CloneHelper.CloneObject(this);
			clone.m_transducerData = m_transducerData;
			// Sentences are cloned one by one and added only when the cloned collection came out
			// empty, so they are not duplicated.
			if(m_sentences != null && m_sentences.Count > 0)
			{
				if(clone.m_sentences?.Count == 0)
				{
					foreach(var i in m_sentences)
					{
						clone.m_sentences.Add((QuickSinSentenceData)CloneHelper.CloneObject(i));
					}
				}
			}
			return clone;
		}

		#endregion
	}
}
