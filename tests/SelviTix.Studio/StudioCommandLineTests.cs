/*
 * Runs the Studio's command-line handling in a separate Mono process, since the commands read that
 * process's own arguments. The test class first writes, once, an emitted StudioCommandLine.exe
 * whose Main calls StudioCommandLineHost.Run. Run sets the configuration and App's private
 * configuration field, then calls App.ProcessCommandLine by reflection. It prints the state the
 * commands left as name=value lines and returns the command's code, or 100 when it returned null.
 * Start launches this exe with quoted arguments and environment variables, including STUDIO_DATA
 * pointing at a per-test temp root. It parses the printed lines into a dictionary and returns them
 * with the exit code. The tests cover Noah registration, refused encryption, start-up choices,
 * early-exit commands and settings import.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Common.Config;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using ConfigurationNS;
using Himsa.Noah.Modules;
using Seldavex.MvvmTools.Helpers.Implementations;
using SelviTix.Studio;
using SelviTix.Studio.Services;
using Tests.CommonConfig;
using Tests.Shims;
using Xunit;

namespace Tests.SelviTixStudio
{
    /// <summary>
    /// The program's own start up to its commands, in a process of its own: the commands read the
    /// process's arguments. It prints what the commands left behind and returns their exit code
    /// (100 when they let the start go on). Run by a small launcher written beside the tests.
    /// </summary>
    public static class StudioCommandLineHost
    {
        /// <summary>
        /// Ensure runs before any of Execute's code.
        /// </summary>
        public static int Run()
        {
            PresentationCoreTypeName.Ensure();
            return Execute();
        }

        /// <summary>
        /// NoInlining keeps Execute a separate method, so the types it uses are loaded when it is
        /// compiled, after Ensure has run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int Execute()
        {
            // Mono has no console to attach to: the console counts as attached.
            typeof(ConsoleHelper).GetField("m_isAttached", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            // The data path comes from STUDIO_DATA, which Start sets to the test's root folder.
            var configuration = OemConfiguration.CreateConfiguration(null, "Studio");
            configuration.CompanyDataPath = Environment.GetEnvironmentVariable("STUDIO_DATA");
            SuiteProps.Configuration = configuration;
            SuiteProps.Register<IConfiguration>(configuration);
            var app = typeof(App);
            // App reads its configuration from a private static field, set here by reflection
            // before ProcessCommandLine runs.
            app.GetField("m_configuration", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, configuration);
            // ProcessCommandLine returns an int?; null means the start would go on.
            var code = (int?)app.GetMethod("ProcessCommandLine", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // Reads one of App's private static fields for the printout.
            object Field(string name) => app.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Each printed line is name=value; Start splits on the first '=' to build the state
            // dictionary.
            Console.WriteLine("code=" + code);
            Console.WriteLine("exit=" + Field("m_exitCode"));
            Console.WriteLine("module=" + Field("m_defaultModuleId"));
            Console.WriteLine("parameters=" + Field("m_moduleParameters"));
            // A null list prints as an empty value.
            Console.WriteLine("autosave=" + string.Join("|", App.AutoSavePath ?? new List<string>()));
            Console.WriteLine("autoload=" + App.AutoLoadPath);
            Console.WriteLine("force=" + App.AutoSaveForce);
            Console.WriteLine("modules=" + string.Join(",", App.AutoSaveModuleIds ?? new List<ModuleId>()));
            // A null code becomes 100, the exit code the tests take to mean "start continues".
            return code ?? 100;
        }
    }

    public class StudioCommandLineTests : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The launcher is written next to the test assembly, so the runtime can find the test
        /// types it calls.
        /// </summary>
        private static readonly string Launcher = Path.Combine(Bin, "StudioCommandLine.exe");
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "StudioCommandLine_" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, string> m_environment = new Dictionary<string, string>();

        public StudioCommandLineTests()
        {
            Directory.CreateDirectory(m_root);
            // The lock makes concurrent constructors wait, so only one writes the launcher; later
            // ones find the file and return.
            lock (Bin)
            {
                if (File.Exists(Launcher))
                    return;
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("StudioCommandLine"), AssemblyBuilderAccess.Save, Bin);
                var type = assembly.DefineDynamicModule("StudioCommandLine", "StudioCommandLine.exe").DefineType("Launcher", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(int), Type.EmptyTypes);
                var il = main.GetILGenerator();
                // Main only calls Run and returns its int, which becomes the process exit code.
                il.Emit(OpCodes.Call, typeof(StudioCommandLineHost).GetMethod(nameof(StudioCommandLineHost.Run)));
                il.Emit(OpCodes.Ret);
                type.CreateType();
                // Marked as a console application, so its output can be redirected and read by
                // Start.
                assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
                assembly.Save("StudioCommandLine.exe");
            }
        }

        public void Dispose() => Directory.Delete(m_root, true);

        /// <summary>
        /// Returns the process exit code, the parsed name=value state and the raw standard output.
        /// </summary>
        private (int Code, Dictionary<string, string> State, string Output) Start(params string[] args)
        {
            // Each argument is wrapped in quotes; the launcher is run through mono.
            var start = new ProcessStartInfo("mono", "\"" + Launcher + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Bin
            };
            // Per-test variables from m_environment, such as those set by InstallNoah, are added
            // after STUDIO_DATA.
            start.EnvironmentVariables["STUDIO_DATA"] = m_root;
            foreach (var variable in m_environment)
                start.EnvironmentVariables[variable.Key] = variable.Value;
            using (var process = Process.Start(start))
            {
                // Standard output is read to the end before standard error.
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                // Waits up to 120 seconds for the process to exit.
                Assert.True(process.WaitForExit(120000));
                // Only lines containing '=' count. The key is the text before the first '='; when
                // a key repeats, its last line wins.
                var state = output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Contains('='))
                    .GroupBy(l => l.Substring(0, l.IndexOf('='))).ToDictionary(g => g.Key, g => g.Last().Substring(g.Key.Length + 1));
                // Without a code line the process did not reach the printout; the failure message
                // then shows both outputs.
                Assert.True(state.ContainsKey("code"), output + error);
                return (process.ExitCode, state, output);
            }
        }

        /// <summary>Noah installed for the started program: the stand-in's host folder, and the version
        /// that Noah's installation writes to the registry (which Mono keeps in files).</summary>
        private string InstallNoah()
        {
            // Under Mono the registry is a folder tree; this writes the Noah version value where
            // the program reads it.
            var registry = Path.Combine(m_root, "registry");
            var key = Directory.CreateDirectory(Path.Combine(registry, "LocalMachine", "software", "himsa", "installationinfo", "noah", "v4"));
            File.WriteAllText(Path.Combine(key.FullName, "values.xml"), "<values><value name=\"Version\" type=\"string\">4.16</value></values>");
            // MONO_REGISTRY_PATH points the started process's Mono registry at this folder.
            m_environment["MONO_REGISTRY_PATH"] = registry;
            // NOAH_HOST is set for the process, and the folder is returned so the test can inspect
            // the registration file.
            return m_environment["NOAH_HOST"] = Directory.CreateDirectory(Path.Combine(m_root, "noah")).FullName;
        }

        [Fact]
        public void NoahRegistrationRegistersTheStudioWithItsDataTypesAndUnregistrationRemovesIt()
        {
            // Where Noah is not installed the registration fails.
            Assert.Equal(1, Start("-registernoah").Code);

            var host = InstallNoah();
            // The unregistration at the end of each pass leaves the host folder empty for the next
            // command.
            foreach (var command in new[] { "-registernoah", "-dregisternoah" })
            {
                Assert.Equal(0, Start(command).Code);
                RegistrationData registration;
                // A registration leaves exactly one file in the host folder, read back as XML
                // RegistrationData.
                using (var stream = File.OpenRead(Assert.Single(Directory.GetFiles(host))))
                    registration = (RegistrationData)new XmlSerializer(typeof(RegistrationData)).Deserialize(stream);
                // The started process is the launcher, so its path is the one expected in the
                // registration.
                Assert.Equal(Launcher, registration.ExePath);
                // Audiometry, then REM, HIT, impedance and Vo of each ear, and tinnitus as Noah 4.15 on codes it.
                Assert.Equal(new short[] { 1, 3, 4, 5, 6, 15, 16, 23, 24, 270 }, registration.ActionMake.Select(d => d.DataTypeCode).Distinct());

                Assert.Equal(0, Start("-unregisternoah").Code);
                Assert.Empty(Directory.GetFiles(host));
            }
        }

        [Fact]
        public void EncryptAndDecryptAreRefusedWithoutSupervisorAccess()
        {
            var file = Path.Combine(m_root, "a.xml");
            File.WriteAllText(file, "<a/>");
            foreach (var command in new[] { "-encrypt:" + file, "-decrypt:" + file })
            {
                var run = Start(command);
                Assert.Equal(1, run.Code);
                // Both commands report NotSupportedException's message in the output and return 1.
                Assert.Contains(new NotSupportedException().Message, run.Output);
            }
            // Only a.xml remains, so neither command wrote a file.
            Assert.Single(Directory.GetFiles(m_root));
        }

        [Fact]
        public void StartCommandsLeaveTheirChoicesForTheStart()
        {
            // %STUDIO_DATA% is expanded to the test root, and the relative b.json is kept as
            // given.
            var run = Start("-module:Rem", "-autosave:%STUDIO_DATA%/a.json", "-autosave:b.json", "-autoload:%STUDIO_DATA%/c.json",
                "-autosaveforce", "-autosavemodules:Aud,Rem", "-exit");
            // The commands let the start go on (code 100), and -exit leaves the exit code at 0.
            Assert.Equal(100, run.Code);
            Assert.Equal("0", run.State["exit"]);
            Assert.Equal("Rem", run.State["module"]);
            // Both autosave paths are kept in order.
            Assert.Equal(m_root + "/a.json|b.json", run.State["autosave"]);
            Assert.Equal(m_root + "/c.json", run.State["autoload"]);
            Assert.Equal("True", run.State["force"]);
            Assert.Equal("Aud,Rem", run.State["modules"]);
        }

        [Fact]
        public void TestActiveAudAndCalibrateChooseTheStartModule()
        {
            var testId = (TestId)16;
            var test = Start("-test:" + testId);
            // The start module is the one the test id maps to, and the test id's name becomes the
            // module parameters.
            Assert.Equal(testId.ToModuleId().ToString(), test.State["module"]);
            Assert.Equal(testId.ToString(), test.State["parameters"]);
            Assert.Equal("HearingInSitu", Start("-activeaud", "-client:ActiveAudTest").State["module"]);
            var probe = Start("-calibrate:box");
            // -calibrate:box chooses Rem with "calibrate box" as its parameters; -calibrate:hit
            // chooses Hit.
            Assert.Equal("Rem", probe.State["module"]);
            Assert.Equal("calibrate box", probe.State["parameters"]);
            Assert.Equal("Hit", Start("-calibrate:hit").State["module"]);
        }

        [Fact]
        public void SupervisorAndMachineCommandsEndTheProgram()
        {
            // The code here is the printed value from ProcessCommandLine, not the exit code.
            Assert.Equal("-1", Start("-eprom:Device=Simulated").State["code"]);
            Assert.Equal(0, Start("-machineinfo").Code);
            Assert.Equal(0, Start("-synchearingbi").Code);
        }

        [Fact]
        public void ImportSettingsTakesTheExportedSettings()
        {
            // Settings are written under a separate source folder and exported to a file.
            var source = new TestConfiguration(Path.Combine(m_root, "source"));
            source.SettingsManager.GetSetting<TelemetrySettings>().ApplicationId = "imported";
            var file = Path.Combine(m_root, "exported.settings");
            Assert.True(((SettingsManager)source.SettingsManager).Export(file));

            // The import lets the start go on (code 100).
            Assert.Equal(100, Start("-importsettings:" + file).Code);

            // A configuration opened on the test root reads the imported value.
            Assert.Equal("imported", new TestConfiguration(m_root).SettingsManager.GetSetting<TelemetrySettings>().ApplicationId);
        }
    }
}
