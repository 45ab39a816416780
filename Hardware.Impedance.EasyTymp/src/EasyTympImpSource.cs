/*
 * Turns result files written by an external helper program into tympanometry and reflex curves.
 * Start launches the helper found by FindHelperApp and watches an Outbound folder under the user's
 * application data; the base class passes each file there through CanProcessFile and then
 * ProcessFile. ProcessFile accepts only EasyTymp.xml, checks a license against serials listed in
 * DeviceCollection.xml in the same folder, then raises one event per tymp curve and one per reflex
 * frequency for each measurement. LoadFile clears the remembered creation date so a manual reload
 * is not skipped. ImpSourceCreator builds instances under the same id and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;

using Hardware.Impedance.ImpCommon;

using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Setup;
using Common.Data.Impedance.Tympanometry;
using Common.Data.Impedance.Reflex;
using Common.Interfaces.Enums;
using System.Globalization;

namespace Hardware.Impedance.EasyTymp
{
    class EasyTympImpSource : BaseImpFileSource, IImpSource
    {
        bool m_isStarted = false;
        readonly string m_path;
        const string HelperName = "EasyTympCommunicator.exe";
        const string m_name = "EasyTymp";
        const string DeviceCollectionFileName = "DeviceCollection.xml";
        /// <summary>
        /// CreateDate of the first measurement in the last processed file, used to skip a resent
        /// transfer; null means nothing has been read yet, and null never equals a parsed date.
        /// </summary>
        DateTime? m_lastReadTime;
        const string m_dataFilter = "Easy Tymp Files(*.xml)|*.xml";
        HelperProcess m_helperProcess;

        public EasyTympImpSource()
        {
            // This one folder is both the watched folder and the place CheckLicense reads
            // DeviceCollection.xml from.
            m_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DRATELIO\EasyTympCommunicator\Outbound");
            DataPath = m_path;
            DataFilter = m_dataFilter;
            DoesAutoTransfer = true;
        }

        public static string TympName { get { return m_name; } }

        #region IImpSource Members

        public override string Id { get { return m_name; } }
        public override string Name { get { return m_name; } }

        protected override bool CanProcessFile(string path)
        {
            // The device collection file sits in the watched folder but holds serials for
            // CheckLicense, not measurements; ProcessFile narrows the accepted files further to
            // EasyTymp.xml.
            return !path.Contains(DeviceCollectionFileName);
        }

        protected override void ProcessFile(string path, bool manualLoad)
        {
            //check it's the right file
            var filename = Path.GetFileName(path);
            // Any other file name, compared ignoring case, is dropped without an error.
            if (!filename.Equals("EasyTymp.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }
            
            // 10000 is passed as the wait limit; if WaitForFile returns false the file is dropped
            // without an error.
            if (!WaitForFile(path, 10000))
            {
                return;
            }

            // The license is checked again for every file, so a missing or unmatched device
            // collection file rejects each transfer with "License error".
            if (!CheckLicense())
            {
                SendError("License error");
                return;
            }

            XElement xData = XElement.Load(path);


            bool first = true;

            // Missing elements or badly formatted values throw from here on; nothing in this
            // method catches them.
            foreach (var xMeas in xData.Element("Measurements").Elements("Measurement"))
            {
                var createDate = DateTime.Parse(xMeas.Element("CreateDate").Value, CultureInfo.InvariantCulture);
                Earside earside;
                List<ReflexDataLine> repData;

                if (first)
                {
                    // Only the first measurement's date is compared, so a match skips the whole
                    // file, later measurements included.
                    if (createDate == m_lastReadTime)
                    {
                        return;//probably a resend of transfer - just ignore
                    }
                    m_lastReadTime = createDate;
                    first = false;
                }
                
                // Enum.Parse is case-sensitive and throws if the EarSide text is not an Earside
                // member name or number.
                earside = (Earside)Enum.Parse(typeof(Earside), xMeas.Element("EarSide").Value);

                var tymps = xMeas.Elements("TympanometryList").Elements("Tympanometry");

                foreach (var xTymp in tymps)
                {
                    TympCurveData td = new TympCurveData()
                    {
                        Volume = XmlConvert.ToDouble(xTymp.Element("ChannelVolume").Value),
                        Compliance = XmlConvert.ToDouble(xTymp.Element("Compliance").Value),
                        EarPressure = XmlConvert.ToDouble(xTymp.Element("Pessure").Value),
                        ProbeFrequency = XmlConvert.ToInt32(xTymp.Element("Frequency").Value),
                        Gradient = XmlConvert.ToDouble(xTymp.Element("Gradient").Value),
                    };

                    var xValues = xTymp.Element("XAxisData").Elements("double").Select(n => XmlConvert.ToDouble(n.Value)).ToList();
                    var yValues = xTymp.Element("YAxisData").Elements("double").Select(n => XmlConvert.ToDouble(n.Value)).ToList();

                    // Points are paired by index over the X list, so the Y list must be at least
                    // as long or indexing throws.
                    for (int i = 0; i < xValues.Count; i++)
                    {
                        td.Add(new TympDataPoint(xValues[i], yValues[i]));
                    }
                    SendNewTympCurveReady(earside, td, createDate);
                }

                // Reflexes are grouped per measurement by stimulus frequency, so an ipsi and a
                // contra curve at the same frequency land in one ReflexDataLine.
                repData = new List<ReflexDataLine>();
                var reflexes = xMeas.Elements("ReflexList").Elements("Reflex");

                foreach (var xReflex in reflexes)
                {
                    var frequency = XmlConvert.ToInt32(xReflex.Element("Frequency").Value);
                    
                    //is reflex curves are for same frequency, they are in same data set (ipsi and contra)
                    var rd = repData.FirstOrDefault(n => n.Frequency == frequency);
                    if (rd == null)
                    {
                        // OutputType is taken from the first reflex seen at this frequency
                        // (missing Mode gives Ipsi); later curves at the same frequency are added
                        // without changing it. ProbeFrequency is set to the stimulus frequency and
                        // SignalType is always Noise.
                        rd = new ReflexDataLine()
                        {
                            Frequency = frequency,
                            OutputType = xReflex.Element("Mode")?.Value == "CONTRA" ? ImpOutputType.Contra : ImpOutputType.Ipsi,
                            ProbeFrequency = frequency,
                            SignalType = ImpSignalType.Noise
                        };
                        repData.Add(rd);
                    }
                    var cd = new ReflexCurveData
                    {
                        Level = XmlConvert.ToInt32(xReflex.Element("Level").Value),
                        Status = xReflex.Element("Status")?.Value == "Pass" ? ReflexStatus.Found : ReflexStatus.NotFound
                    };
                    // Samples are spaced 17 apart starting at 0, so four samples get times 0, 17,
                    // 34 and 51.
                    int time = 0;
                    foreach (var v in xReflex.Element("YAxisData").Elements("double"))
                    {
                        // Each raw value is divided by 100, so 25 becomes 0.25; MaxImpedanceLevel
                        // is raised whenever a scaled sample exceeds it.
                        var imp = XmlConvert.ToDouble(v.Value) / 100;
                        
                        if (imp > cd.MaxImpedanceLevel)
                        {
                            cd.MaxImpedanceLevel = imp;
                        }
                        cd.Add(new ReflexDataPoint(time, imp));
                        time += 17;//50 msec / 3
                    }
                    rd.Add(cd);
                }
                // One reflex event per frequency, in the order each frequency first appeared,
                // after all curves of the measurement are grouped.
                foreach (var rd in repData)
                {
                    SendNewReflexCurveReady(earside, rd,createDate);
                }
            }
        }

        /// <summary>
        /// Tries three places in order: the company data folder under this source's Id, the parent
        /// of the install folder, then the install folder; throws FileNotFoundException naming the
        /// helper if none exists.
        /// </summary>
        private string FindHelperApp()
        {
            var helperPath = Path.Combine(Configuration.CompanyDataPath, Id, HelperName);

            if (File.Exists(helperPath))
            {
                return helperPath;
            }

            helperPath = Path.Combine(Configuration.InstallPath, @"..", HelperName);

            if (File.Exists(helperPath))
            {
                return helperPath;
            }
            helperPath = Path.Combine(Configuration.InstallPath, HelperName);

            if (File.Exists(helperPath))
            {
                return helperPath;
            }
            throw new FileNotFoundException(null, HelperName);
        }

        public override void Start()
        {
            if (m_isStarted)
            {
                return;
            }
            m_isStarted = true;
            StartFileWatcher(m_path);
            // By this point the file watcher is already running; if creating the helper throws,
            // m_isStarted returns to false and the exception message is sent as an error.
            try
            {
                m_helperProcess = new HelperProcess(FindHelperApp());
            }
            catch (Exception e)
            {
                m_isStarted = false;
                SendError(e.Message);
            }
        }

        public override void Stop()
        {
            if (!m_isStarted)
            {
                return;
            }
            m_isStarted = false;
            StopFileWatcher();
            // Null-conditional because no helper object exists when its construction threw.
            m_helperProcess?.Stop();
        }


        /// <summary>
        /// For each serial under DeviceSerials, leading zeros are stripped and letters uppercased,
        /// then it is tried as is and with one "0" prefix; "000123ab" is tried as "123AB" then
        /// "0123AB". The first match stores the stripped form in Serial and returns true; any
        /// exception, such as a missing element or bad XML, gives false.
        /// </summary>
        bool CheckLicense()
        {
            try
            {
                var path = Path.Combine(m_path, DeviceCollectionFileName);
                if (!File.Exists(path))
                {
                    return false;
                }
                var xData = XElement.Load(path);
                if (xData == null)
                {
                    return false;
                }
                foreach (var xSerial in xData.Element("DeviceSerials").Elements("long"))
                {
                    string serial = xSerial.Value.TrimStart('0').ToUpper();
                    if (!CheckLicense(m_name, serial, "easyTymp"))
                    {
                        if (!CheckLicense(m_name, "0" + serial, "easyTymp"))
                        {
                            continue;
                        }
                    }
                    Serial = serial;
                    return true;
                }
            }
            catch {  }
            return false;
        }

        public override bool IsStarted { get { return m_isStarted; } }

        public override void LoadFile(string path)
        {
            // Clearing the date lets a manual reload of an already seen file through; a later
            // automatic transfer with that same first date is then skipped.
            m_lastReadTime = null;
            ProcessFile(path, true);
        }
        public override ISettings Settings => null;

        #endregion
    }

    /// <summary>
    /// Factory that returns a new EasyTympImpSource on every call, reporting TympName as both Id
    /// and Name.
    /// </summary>
    internal class ImpSourceCreator : IImpSourceCreator
    {
        #region ISourceCreator Members

        public string Id => EasyTympImpSource.TympName;

        public string Name => EasyTympImpSource.TympName;

        public IImpSource CreateImpSource() => new EasyTympImpSource();
        
        #endregion
    }
}
