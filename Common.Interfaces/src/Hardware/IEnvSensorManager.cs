/*
 * Declares a property-change-raising owner of a sensor list and one single sensor, with settings,
 * a read command, an UpdateSensor call and a SensorUpdated event that carries the sensor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Hardware
{
    public interface IEnvSensorManager : INotifyPropertyChanged
    {
        IList<IEnvSensor> EnvSensors { get; }
        IEnvSensor EnvSensor { get; }

        ISettings Settings { get; }
        ICommand ReadSensorCommand { get; }

        void UpdateSensor();
        event Action<IEnvSensor> SensorUpdated;
    }
}
