/*
 * Graph element tagged with a content type and a DateTime.
 */
using System;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Vng
{
    public class VngSaccade : GraphElement
    {
        internal ContentType ContentType;
        public DateTime Time;
    }
}
