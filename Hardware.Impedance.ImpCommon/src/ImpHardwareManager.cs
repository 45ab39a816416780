/*
 * Finds impedance source plug-ins in assemblies in the install folder, offers them by name and
 * tracks which one is selected. The constructor loads each matching DLL, collects creators from a
 * single-creator type and from an enumerator type, then selects the source named by the Device
 * setting. GetImp creates sources lazily and caches one per descriptor. A change to the Device
 * setting selects a new source and stops the previous one first.
 */
using Common.Config.TestSettings.Impedance;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Impedance;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Hardware.Impedance.ImpCommon
{
    public class ImpHardwareManager : PropertyChangeHelper, IDisposable
    {
        IImpSource m_selectedImp;

        /// <summary>
        /// Set by the constructor and cleared by Dispose, so it refers to the latest manager built,
        /// and is null before construction or after disposal.
        /// </summary>
        public static ImpHardwareManager Current { get; private set; }

        private readonly List<ImpDescriptor> m_imps = new List<ImpDescriptor>();

        class ImpDescriptor
        {
            internal IImpSourceCreator Creator { get; set; }
            /// <summary>
            /// Null until GetImp first asks for this creator's name, after which it holds the
            /// instance created then and returned on every later lookup.
            /// </summary>
            internal IImpSource Source { get; set; }
        }

        public ImpHardwareManager(IConfiguration configuration)
        {
            Current = this;
            Configuration = configuration;
            ImpSettings = configuration.SettingsManager.GetSetting<ImpSettings>();
            ImpSettings.PropertyChanged += OnImpSettingsPropertyChanged;

            foreach (string fileName in Directory.GetFiles(configuration.InstallPath, "*.imp.dll"))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFile(fileName);
                    // Strips both extensions, so a file named X.imp.dll yields the namespace
                    // Hardware.Impedance.X, under which both creator types are looked up.
                    string className = "Hardware.Impedance." + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fileName));

                    Type creatorClass = assembly?.GetType(className + ".ImpSourceCreator");
                    if (creatorClass != null)
                        if (Activator.CreateInstance(creatorClass) is IImpSourceCreator creator)
                            m_imps.Add(new ImpDescriptor { Creator = creator });

                    // One assembly may supply both a single creator and an enumerator, and every
                    // creator found is added.
                    Type creatorsClass = assembly?.GetType(className + ".ImpSourceEnumerator");
                    if (creatorsClass != null)
                        if (Activator.CreateInstance(creatorsClass) is IImpSourceEnumerator creators)
                            foreach (IImpSourceCreator spCreator in creators.ImpSources)
                                m_imps.Add(new ImpDescriptor { Creator = spCreator });
                }
                catch (Exception)
                {
                }
            }

            // Runs after discovery so the configured Device name can match a loaded creator; an
            // empty or unknown name leaves nothing selected.
            m_selectedImp = GetImp(ImpSettings.Device);
        }

        public IConfiguration Configuration { get; }

        public ImpSettings ImpSettings { get; }

        public List<string> AvailableImps
        {
            get { return m_imps.Select(s => s.Creator.Name).ToList(); }
        }

        public IImpSource SelectedImp
        {
            get => m_selectedImp;
            set
            {
                if (value == m_selectedImp)
                    return;
                // Stops the outgoing source before the new one is stored and the change is raised.
                m_selectedImp?.Stop();
                SetProperty(value, ref m_selectedImp, nameof(SelectedImp));
            }
        }

        public IImpSource GetImp(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // If several creators share a name, the first one loaded is used.
            ImpDescriptor descriptor = m_imps.FirstOrDefault(i => i.Creator.Name == name);
            if (descriptor == null)
                return null;

            return descriptor.Source ?? (descriptor.Source = descriptor.Creator.CreateImpSource());
        }

        void OnImpSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ImpSettings.Device))
                SelectedImp = GetImp(ImpSettings.Device);
        }

        public static void MakeLicense(string keyPath, string tympTag, string deviceSerial, string password, uint? altDeviceSerial = null)
        {
            // Without a supervisor key the call does nothing.
            if (ToolsClr.SupervisorKey.HaveSupervisor)
                BaseImpSource.MakeLicense(keyPath, tympTag, deviceSerial, password, altDeviceSerial);
        }

        public void Dispose()
        {
            Current = null;
        }
    }
}
