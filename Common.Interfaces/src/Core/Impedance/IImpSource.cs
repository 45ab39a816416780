using System;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Core.Impedance
{
    /// <summary>
    /// Source of impedance data, from a device or from files.
    /// </summary>
    public interface IImpSource
    {
        /// <summary>
        /// Identifies the source.
        /// </summary>
        string Id { get; }
        /// <summary>
        /// Display name.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Serial number of the source.
        /// </summary>
        string Serial { get; }

        /// <summary>
        /// Starts the source.
        /// </summary>
        void Start();
        /// <summary>
        /// Stops the source.
        /// </summary>
        void Stop();
        /// <summary>
        /// True between Start and Stop.
        /// </summary>
        bool IsStarted { get; }

        // DoesAutoTransfer indicates that we do not need to call Transfer() to obtain new data.
        // New data comes automatically via events.
        void Transfer();
        /// <summary>
        /// When true, Transfer is not needed.
        /// </summary>
        bool DoesAutoTransfer { get; }

        // Support for loading of data from files
        bool CanLoadFiles { get; }
        /// <summary>
        /// Only valid when CanLoadFiles is true.
        /// </summary>
        void LoadFile(string path);
        /// <summary>
        /// Folder data files are loaded from.
        /// </summary>
        string DataPath { get; }
        /// <summary>
        /// Filter for the file dialog.
        /// </summary>
        string DataFilter { get; }

        // Tymp curve data are supplied as object given by implementation and time when data was ready
        event Action<Earside, object, DateTime?> NewTympCurveReady;

        // Reflex line data are supplied as object given by implementation and time when data was ready
        event Action<Earside, object, DateTime?> NewReflexLineReady;

        /// <summary>
        /// Raised with a message when the source fails.
        /// </summary>
        event Action<string> Error;

        /// <summary>
        /// Settings of the source.
        /// </summary>
        ISettings Settings { get; }
    }

    /// <summary>
    /// Creates a source.
    /// </summary>
    public interface IImpSourceCreator
    {
        /// <summary>
        /// Name of the source kind this creates.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Returns a new source.
        /// </summary>
        IImpSource CreateImpSource();
    }
}
