/*
 * Plain data holder pairing output types with transducers, plus two flags set independently of the
 * list.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Modules.AudBaseModule.ViewModels
{
    internal class TransducerTypeMapping
    {
        public bool IsNotCalibrated { get; set; }
        public bool IsNotSelected { get; set; }
        /// <summary>
        /// Starts null; duplicate output types are allowed.
        /// </summary>
        public IList<(OutputType Type, ITransducer Transducer)> TypeTransducerCollection { get; set; }
    }
}
