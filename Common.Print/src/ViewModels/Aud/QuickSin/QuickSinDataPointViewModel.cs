/*
 * Wraps one QuickSinDataPoint for printing and, at construction, builds one
 * QuickSinSentenceViewModel per sentence, in source order.
 */
using System.Collections.Generic;
using Common.Data.Aud.QuickSin;

namespace Common.Print.ViewModels.Aud.QuickSin
{
    public class QuickSinDataPointViewModel
    {
        private readonly QuickSinDataPoint m_dataPoint;
        private readonly List<QuickSinSentenceViewModel> m_sentences = new List<QuickSinSentenceViewModel>();

        public QuickSinDataPointViewModel(QuickSinDataPoint quickSinDataPoint)
        {
            m_dataPoint = quickSinDataPoint;
            // The list is filled only here, so sentences added to the data point later do not
            // appear.
            foreach (var sentence in quickSinDataPoint.Sentences)
            {
                var viewModel = new QuickSinSentenceViewModel(sentence);
                Sentences.Add(viewModel);
            }
        }

        public QuickSinDataPoint DataPoint => m_dataPoint;
        public List<QuickSinSentenceViewModel> Sentences => m_sentences;
    }
}
