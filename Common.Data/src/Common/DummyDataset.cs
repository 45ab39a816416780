/*
 * Provides an IDataSet that holds no test data: HasData, HasNewData and IsModified always read
 * false, their setters and that of Version discard the value, and Clear, Store and Remove do
 * nothing. Only Session and IsReadOnly keep what is assigned.
 */
namespace Common.Data.Common
{
    using System;

    using global::Common.Interfaces.Data;
    using global::Common.Interfaces.Enums;

    using Seldavex.MvvmTools.Helpers.Implementations;

    using CloneHelper = Seldavex.MvvmTools.Helpers.Implementations.CloneHelper;

    internal class DummyDataset : PropertyChangeHelper, IDataSet
    {
        private ISession m_session;
        private readonly object m_dbId;
        private bool m_isReadOnly;

        public int? Version { get => null; set { } }

        /// <summary>
        /// TestId and both calibration values are fixed, so this set never reports a test type or
        /// date.
        /// </summary>
        public TestId TestId => TestId.Undefined;

        public DateTime? CalibrationDate => null;

        public ISession Session { get => this.m_session; set => this.m_session = value; }

        public object DatabaseId => this.m_dbId;

        public bool IsReadOnly { get => this.m_isReadOnly; set => this.m_isReadOnly = value; }

        public bool HasData => false;

        public bool HasNewData { get => false; set { } }

        public bool IsModified { get => false; set { } }

        public void Clear()
        {
        }

        public void Store(IDatabase database)
        {
        }

        public void Remove(IDatabase database)
        {
        }

        public object Clone() => CloneHelper.CloneObject(this);

        public DateTime? GetCalibrationDate(bool oldest = false) => null;
    }
}
