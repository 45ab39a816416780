namespace Cores.RemHit
{
	using Common.Interfaces.Core.Common;

	public partial class EqualizationCalculator
	{
		/// <summary>
		/// Size of one native CEqPoint (the element size of the point vectors in Module1).
		/// </summary>
		private const int EqPointSize = 56;

		/// <summary>
		/// Keeps the equalization and loads its points into the native equalizer, which is built on
		/// first use; null loads no points, a flat response.
		/// </summary>
		private unsafe void SetEqualization(IEqualization equalization)
		{
			m_equalization = equalization;
			if (m_equalizerFilter == null)
				m_equalizerFilter = Module1.EqualizerConstruct(Module1.New<CPixEqualizer>(), true);
			if (m_eqData == null)
				m_eqData = Module1.EqDataConstruct(Module1.New<CPixEqualizer.CEqData>());

			FillEqData(equalization, m_eqData);
			Module1.EqualizerSetData(m_equalizerFilter, m_eqData, 0, true);
			System.GC.KeepAlive(this);
		}

		/// <summary>
		/// The gain per frequency of the equalizer curve; empty while no equalization was set or the
		/// equalizer has no curve.
		/// </summary>
		public unsafe GainPoint[] Response
		{
			get
			{
				if (m_equalizerFilter == null)
					return new GainPoint[0];

				// std::vector<int> of frequencies and std::vector<double> of gains: begin, last, end of storage.
				int* vectors = stackalloc int[6];
				for (int i = 0; i < 6; i++)
					vectors[i] = 0;
				std.au* frequencies = (std.au*)vectors;
				std.av* gains = (std.av*)(vectors + 3);
				try
				{
					if (!Module1.EqualizerGetCurve(m_equalizerFilter, 0, frequencies, gains))
						return new GainPoint[0];

					int count = (vectors[1] - vectors[0]) / 4;
					int* f = (int*)(nint)vectors[0];
					double* g = (double*)(nint)vectors[3];
					var response = new GainPoint[count];
					for (int i = 0; i < count; i++)
						response[i] = new GainPoint(f[i], g[i]);
					return response;
				}
				finally
				{
					Module1.ValueVectorDestruct(gains);
					Module1.IntVectorDestruct(frequencies);
					System.GC.KeepAlive(this);
				}
			}
		}

		/// <summary>
		/// Replaces the points of the native equalizer data (its point vector opens CEqData) by the
		/// equalization's points; a point without Q or bandwidth counts as Q 1, as a loaded EqPoint does.
		/// </summary>
		internal static unsafe void FillEqData(IEqualization equalization, CPixEqualizer.CEqData* data)
		{
			Module1.EqDataClear(data);
			if (equalization?.EqualizationPoints == null)
				return;

			byte* point = stackalloc byte[EqPointSize];
			foreach (EqPoint p in equalization.EqualizationPoints)
			{
				Module1.EqPointConstruct((CPixEqualizer.CEqPoint*)point, (int)p.Filter, p.Frequency, p.Level, p.Q ?? p.Bandwidth ?? 1.0, !p.IsBandwidth);
				Module1.EqPointVectorPushBack((std.aw*)data, (CPixEqualizer.CEqPoint*)point);
			}
		}

		private unsafe void _DisposeAction()
		{
			if (m_eqData != null)
			{
				Module1.EqDataDestruct(m_eqData);
				Module1.DeletePointer(m_eqData);
				m_eqData = null;
			}
			if (m_equalizerFilter != null)
			{
				Module1.AudioFilterDestruct((CPixAudioFilter*)m_equalizerFilter);
				Module1.DeletePointer(m_equalizerFilter);
				m_equalizerFilter = null;
			}
		}
	}
}
