/*
 * Stores and restores a measurement session in SQL Server through the Entity Framework context.
 * Each session is one Session row, and each of its data sets is one Test row holding that data
 * set's JSON, serialized and then compressed. Save either inserts these rows or updates them,
 * depending on whether SessionID already holds a database id. LoadSessions rebuilds a patient's
 * sessions from the rows, passing each Test row to DatasetFactory as a DataRow. When Save fails,
 * the error is logged and shown to the user, and the method returns false.
 */
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.SQLExpress.EF;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using SuppressCollectionNotifications = Seldavex.MvvmTools.Collections.Interfaces.SuppressCollectionNotifications;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Common.Data.SQLExpress
{
    /// <summary>
    /// MVVM Data wrapper for session, has both data access and logic methods.
    /// </summary>
    public class SQLExpressSession : BaseSession
    {
        #region Const
        private const int DataVersion = 1;
        #endregion Const

        #region members
        /// <summary>
        /// Identity of the session that does not depend on the database. The module constructor
        /// gives each new instance a fresh Guid, while the parameterless constructor leaves it at
        /// its default until the protected Guid setter assigns one.
        /// </summary>
        private Guid m_guid;
        /// <summary>
        /// Database key of the Session row. It stays null until the row is inserted and is cleared
        /// by Save(asNew: true), so the next save inserts a new row.
        /// </summary>
        private int? m_sessionID;
        #endregion members
        #region Construction
        /// <summary>
        /// Initialize a new instance of the <see cref="SQLExpressSession"/> class.
        /// </summary>
        /// <param name="moduleId"> The target module id. </param>
        /// <param name="earside"> The earside. If not specified defaults to bilateral. (The most extensive earside option) </param>
        public SQLExpressSession(ModuleId moduleId, Earside earside = Earside.Both, IClient client = null)
            : base(moduleId, earside, client)
        {
            m_guid = Guid.NewGuid();
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="SQLExpressSession"/> class.
        /// </summary>
        public SQLExpressSession()
        {
        }
        #endregion Construction

        #region implementation of ISession via BaseSession
        /// <summary>
        /// Gets or sets the session id.
        /// </summary>
        [JsonIgnore]
        public int? SessionID
        {
            get => m_sessionID;
            set => SetProperty(value, ref m_sessionID);
        }


        /// <summary>
        /// gets a value indicating whether the session is stored in the database of needs to be saved.
        /// </summary>
        [JsonIgnore]
        public override bool IsInDatabase => SessionID.HasValue;

        public override Guid Guid
        {
            get => m_guid;
            protected set => m_guid = value;
        }
        /// <summary>
        /// Clones this session.
        /// </summary>
        /// <returns> The clone. </returns>
        public override object Clone()
        {
            // The clone is built with the parameterless constructor, so no new Guid is generated
            // here; the base CloneTo fills in the state.
            var clone = new SQLExpressSession();
            CloneTo(clone);
            return clone;
        }

        /// <summary>
        /// Saves this session.
        /// </summary>
        /// <param name="asNew"> Should the session be saved as a new session. </param>
        /// <returns> A value indicating wheter the session was saved. </returns>
        public override bool Save(bool asNew = false)
        {
            // A read-only session is never written, and the caller gets false, the same result as
            // a failed save.
            if (IsReadOnly)
            {
                return false;
            }

            if (asNew)
            {
                // Clearing the id sends the save into the insert branch, which creates a second
                // Session row with fresh Test rows and leaves the earlier rows in place.
                this.SessionID = null;
            }
            try
            {
                using (var context = new SelviTixDBEntities())
                {
                    var session = new EF.Session();
                    // This flag is set before any database work, so Load treats the session as
                    // loaded even if this save then fails.
                    m_isLoaded = true;

                    if (this.SessionID == null) // new session
                    {
                        // Client must be a SQLExpressClient; with any other type the cast throws,
                        // which lands in the catch block and yields false.
                        session.patient_id = ((SQLExpressClient)Client).ClientId;
                        session.module_id = ModuleId.GetGuidFromEnum();
                        // The date is stored as 14 digits of local time: a four-digit year, then
                        // month, day, 24-hour hour, minute and second, which is the same pattern
                        // LoadSessions parses back.
                        session.createdate = DateTime.Now.ToString("yyyyMMddHHmmss");
                        context.Sessions.Add(session);
                        // This first SaveChanges inserts the row so that the database-generated id
                        // is available on the entity. Once SessionID takes that id, a later
                        // failing data set leaves the row and the id in place, and the next Save
                        // goes down the update branch.
                        context.SaveChanges();
                        this.SessionID = session.id;

                        // save data
                        if (SessionID != null)
                        {
                            // Only data sets that report data get a Test row. Each one is
                            // serialized with the shared session converters and then compressed,
                            // and a serialization failure aborts the whole save through the catch
                            // block.
                            foreach (var observable in DataSets.Where(n => n.HasData))
                            {
                                if (!JsonTools.Save(observable, out byte[] data, converters: SessionSerializerHelper.Converters.ToArray()))
                                {
                                    throw (new Exception("Cannnot store object"));
                                }
                                data = data.CompressData();

                                var entity = context.Sessions.Where(x => x.id == SessionID).First();
                                var test = new EF.Test();
                                test.SessionId = SessionID.Value;
                                test.TestData = data;
                                test.Testname = observable.TestId.ToString();
                                // Every Test row carries the session's single earside, and
                                // LoadSessions restores it from the first Test row of the session.
                                test.EarSideId = (int)Earside;
                                entity.Tests.Add(test);
                                // Changes are saved after each data set, so rows written before a
                                // failing data set are already committed when the exception
                                // reaches the catch block.
                                context.SaveChanges();
                                (observable).HasNewData = observable.IsModified = false;
                            }
                        }

                    }
                    else // update existing data
                    {
                        var entity = context.Sessions.Where(x => x.id == SessionID).First();
                        if (entity != null)
                        {
                            entity.updatedate = DateTime.Now.ToString("yyyyMMddHHmmss");

                            foreach (var dataSet in DataSets.Where(n => n.HasData))
                            {
                                // Matching is by Testname, which is the TestId text written at
                                // insert time. An existing row is overwritten in place, and a data
                                // set with no matching row gets a new Test row below.
                                var test = entity.Tests.Where(x => x.Testname == dataSet.TestId.ToString()).FirstOrDefault();
                                if (!JsonTools.Save(dataSet, out byte[] data, converters: SessionSerializerHelper.Converters.ToArray()))
                                {
                                    throw (new Exception("Cannnot store object"));
                                }
                                data = data.CompressData();
                                if (test != null)
                                {
                                    test.TestData = data;
                                    test.EarSideId = (int)Earside;
                                }
                                else
                                {
                                    test = new EF.Test();
                                    test.SessionId = SessionID.Value;
                                    test.TestData = data;
                                    test.Testname = dataSet.TestId.ToString();
                                    test.EarSideId = (int)Earside;
                                    entity.Tests.Add(test);
                                }
                                (dataSet).HasNewData = dataSet.IsModified = false;
                            }
                            // One SaveChanges call writes the update date together with every Test
                            // change made in this branch.
                            context.SaveChanges();
                        }

                    }
                    IsModified = false;
                    return true;
                }
            }
            catch (Exception exc)
            {
                // The failure is logged and its message shown to the user, then execution falls
                // through to return false.
                ErrorLogger.Log(ErrorLogger.TimedName("SQLSession_Save"), exc);
                SuiteProps.ErrorMessageBox(exc.Message);
            }

            // Reached only when the save failed.
            return false;
        }

        /// <summary>
        /// Load succeeds only after Save has set m_isLoaded. In that case it empties DataSets and
        /// returns true; otherwise it leaves DataSets untouched and returns false.
        /// </summary>
        protected override bool Load()
        {
            if (!m_isLoaded)
            {
                // no loaded, 
                return false;
            }

            DataSets.Clear();
            m_isLoaded = true;
            return true;
        }
        #endregion implementation of ISession via BaseSession



        #region Static load methods
        /// <summary>
        /// Builds one SQLExpressSession for each stored Session row of the patient whose module is
        /// enabled, fills its data sets from the Test rows, and inserts it into sessions. Change
        /// notifications on that collection are suppressed while it fills.
        /// </summary>
        internal static void LoadSessions(SQLExpressClient client, int patientID, AsyncObservableCollection<ISession> sessions)
        {
            using (new SuppressCollectionNotifications(sessions, true))
            using (var context = new SelviTixDBEntities())
            {
                var data = context.Sessions.Where(x => x.patient_id == patientID);
                if (data != null)
                {
                    foreach (var session in data)
                    {
                        ModuleId moduleId = session.module_id.Value.GetEnumFromGUID();
                        // A null ModuleIds list means no module filter; otherwise, sessions of
                        // modules not in the list are skipped.
                        if (DatabaseManager.ModuleIds == null || DatabaseManager.ModuleIds.Contains(moduleId))
                        {
                            // The earside is taken from the first Test row, and a session with no
                            // tests falls back to Both.
                            var loadedSession = new SQLExpressSession(moduleId, (Earside)(session.Tests.FirstOrDefault()?.EarSideId ?? (int)Earside.Both), client);
                            loadedSession.SessionID = session.id;

                            // CreationDate prefers updatedate and falls back to createdate, so
                            // after an update it holds the last save time. If neither value
                            // parses, CreationDate keeps its previous value.
                            if (DateTime.TryParseExact(session.updatedate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime convertedDate))
                            {
                                loadedSession.CreationDate = convertedDate;
                            }
                            else
                            {
                                if (DateTime.TryParseExact(session.createdate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out convertedDate))
                                {
                                    loadedSession.CreationDate = convertedDate;
                                }
                            }


                            // Each Test row is copied into a DataTable row, since DatasetFactory
                            // takes a DataRow. The columns are the row id, the compressed data, a
                            // data version fixed at 1 and the TestId name.
                            DataTable source = new DataTable();
                            source.Columns.Add("id");
                            source.Columns.Add("data", typeof(byte[]));
                            source.Columns.Add("dataversion");
                            source.Columns.Add("TestId");


                            foreach (var test in session.Tests)
                            {

                                try
                                {
                                    DataRow row = source.NewRow();
                                    row["id"] = test.id;
                                    row["data"] = test.TestData;
                                    row["dataversion"] = 1;
                                    row["TestId"] = test.Testname;
                                    source.Rows.Add(row);
                                }
                                catch (Exception exc)
                                {
                                    throw exc;
                                }
                            }

                            // now load into module
                            foreach (DataRow row in source.Rows)
                            {
                                // Testname must be the name of a TestId member, as Save writes it.
                                // Enum.Parse throws for any other text, and nothing in this method
                                // catches that exception.
                                var dataSet = DatasetFactory.CreateNewDataSet(loadedSession, (TestId)Enum.Parse(typeof(TestId), row["TestId"].ToString()), row);
                                dataSet.PropertyChanged += loadedSession.OnDataSetPropertyChanged;
                                loadedSession.DataSets.Add(dataSet);
                            }
                            // Listeners are told that HasData and HasNewData may have changed once
                            // the data sets are in place. IsModified is then reset so that a
                            // freshly loaded session does not count as unsaved.
                            loadedSession.OnPropertyChanged(nameof(ISession.HasData));
                            loadedSession.OnPropertyChanged(nameof(ISession.HasNewData));
                            loadedSession.IsModified = false;
                            // Inserting at index 0 leaves sessions in the reverse of the order the
                            // query returned them, and the query specifies no ordering.
                            sessions.Insert(0, loadedSession);
                        }

                    }
                }
            }
        }
        #endregion Static load methods
    }
}
