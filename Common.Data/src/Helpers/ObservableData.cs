/*
 * Base for data objects that mark themselves new and modified whenever any property other than the
 * four bookkeeping ones changes, and that tell a containing collection which property names to
 * ignore. The bookkeeping setters use the same notification path, but their names are ignored
 * there, so setting them does not set the flags again.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Runtime.CompilerServices;
using Common.Interfaces.Data;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Common.Data.Helpers
{
    public class ObservableData : PropertyChangeHelper, IIgnorableObservableData
    {
        /// <summary>
        /// New instances report data by default, while both modification flags start false.
        /// </summary>
        protected bool m_hasData = true;
        protected bool m_hasNewData = false;
        protected bool m_isModified = false;
        protected bool m_isReadOnly = false;

        [JsonIgnore]
        public virtual bool IsReadOnly
        {
            get { return m_isReadOnly; }
            set { SetProperty(value, ref m_isReadOnly); }
        }

        [JsonIgnore]
        [XmlIgnore]
        public virtual bool HasData
        {
            get { return m_hasData; }
            protected set { SetProperty(value, ref m_hasData); }
        }

        [JsonIgnore]
        public virtual bool HasNewData
        {
            get { return m_hasNewData; }
            set { SetProperty(value, ref m_hasNewData); }
        }

        [JsonIgnore]
        public virtual bool IsModified
        {
            get { return m_isModified; }
            set { SetProperty(value, ref m_isModified); }
        }

        public virtual bool IgnoreDataObservableProperty(string propertyName)
        {
            return (propertyName == nameof(IsModified) || propertyName == nameof(HasNewData) || propertyName == nameof(HasData) || propertyName == nameof(IsReadOnly));
        }

        /// <summary>
        /// Holds the same list as the data check, and is kept separate so that subclasses can
        /// override each check on its own.
        /// </summary>
        public virtual bool IgnoreUiObservableProperty(string propertyName)
        {
            return (propertyName == nameof(IsModified) || propertyName == nameof(HasNewData) || propertyName == nameof(HasData) || propertyName == nameof(IsReadOnly));
        }
        
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!IgnoreDataObservableProperty(propertyName))
            {
                HasNewData = true;
                IsModified = true;
            }
            base.OnPropertyChanged(propertyName);
        }

        public virtual object Clone()
        {
            ObservableData clone = (ObservableData)CloneHelper.CloneObject(this);
            // Copied explicitly after CloneHelper so that the clone keeps the source's flags.
            clone.IsModified = IsModified;
            clone.HasNewData = HasNewData;
            return clone;
        }
    }
}
