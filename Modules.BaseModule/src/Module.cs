/*
 * Abstract base for modules implementing IModule: it keeps the controller, module id, localized
 * names and an identifying Guid, and leaves the view model, icon, availability and activation to
 * subclasses. The view comes from the subclass's view model, while hardware, print elements and
 * preloading default to nothing until overridden.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule.ViewModels;
using Seldavex.MvvmTools.Converters;

using System;
using System.Windows;

namespace Modules.BaseModule
{
    public abstract class Module : IModule
    {
        protected readonly IModuleController m_moduleController;
        protected readonly ModuleId m_moduleId;
        protected readonly Guid m_guid = Guid.NewGuid();
        protected readonly string m_name;
        protected readonly string m_shortName;
        protected IKeyboardHandler m_keyboardHandler;

        abstract public BaseModuleViewModel ViewModel { get; }

        abstract public FrameworkElement Icon { get; }

        abstract public bool IsAvailable { get; }

        abstract public void Activate();
        abstract public void Deactivate();

        public Module(IModuleController moduleController, ModuleId moduleId, string name = null, Guid? guid = null)
        {
            m_moduleController = moduleController;
            m_moduleId = moduleId;
            // Without an explicit name, the display name is the localized text for moduleId; the
            // short name always uses the "short" localization of the id.
            m_name = name ?? EnumLocalizationConverter.Convert(moduleId);
            m_shortName = EnumLocalizationConverter.Convert(moduleId, "short");
            // The field initializer has already produced a Guid; this replaces it with the
            // supplied guid, or with another new one when none is given.
            m_guid = guid ?? Guid.NewGuid();
        }

        #region IModule members

        /// <summary>
        /// Null while the subclass has no view model.
        /// </summary>
        virtual public FrameworkElement View => ViewModel?.View;

        public IModuleController ModuleController => m_moduleController;

        public ModuleId ModuleId => m_moduleId;

        public Guid Guid => m_guid;

        public string Name => m_name;

        public string ShortName => m_shortName;

        public object Parameters { get; set; }

        virtual public IHardware TryGetHardware() => null;

        public ITest SelectedTest { get; set; }

        virtual public Type[] PrintElements => null;

        virtual public void Preload() { }

        public IKeyboardHandler KeyboardHandler
        {
            get => m_keyboardHandler;
            set => m_keyboardHandler = value;
        }

        #endregion
    }
}
