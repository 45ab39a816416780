/*
 * Maps audiometer outputs to their assigned transducers, with change notification and conversion
 * to and from byte arrays and files.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ITransducerOutputMap : INotifyPropertyChanged
    {
        IDictionary<OutputType, ITransducer> OutputMap { get; }
        byte[] ToBinary();
        bool FromBinary(byte[] data);
        void Export(string path);
        bool Import(string path);
    }
}
