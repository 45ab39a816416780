/*
 * Graph point that carries a DateTime alongside its x and y coordinates.
 */
using System;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Vng
{
    public class VngGraphPoint : GraphPoint
    {
        public DateTime Time;

        public VngGraphPoint(double x, double y, DateTime time) : base(x, y) { Time = time; }
    }
}
