/*
 * Drives AppManagement.UpdateApp against an install root built beside the test program. The
 * constructor empties the EDefter, EDefterApp and EDefterUpdater folders, the package folder and
 * the service record folder, seeds old files, and opens the update hour window. Each test drops
 * zip packages, valid or not, into Store.PackageFolder and runs an update. It then checks
 * installed files, AppInfo.txt, the last notification for each application and the state recorded
 * for each service. Updater updates run through the built EDefterUpdaterUpdater in its own
 * process, so those tests wait for its notification. The last test installs with install.sh and
 * runs the real updater.
 */
using EdefterApiSwitch;
using EDefterUpdater.Operations;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace EDefter.Tests
{
    /// <summary>
    /// AppManagement.UpdateApp, as the updater's timer calls it. The install root is the parent of
    /// the test program's folder, as it is the parent of the updater's folder when installed.
    /// </summary>
    [Collection("EDefter")]
    public class UpdaterTests
    {
        /// <summary>
        /// With output in &lt;project&gt;/bin/Debug/net10.0, the four steps up pass Debug, bin and
        /// the project folder and end at the repository root.
        /// </summary>
        private static readonly string Repository = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        /// <summary>
        /// One step up: for output in bin/Debug/net10.0, the root is bin/Debug, where the
        /// application folders are created.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, ".."));
        private static readonly string AppInfoPath = Path.Combine(Root, "AppInfo.txt");

        public UpdaterTests()
        {
            // Each test starts with no AppInfo.txt and empty folders, so any file found afterwards
            // was written by the update under test.
            File.Delete(AppInfoPath);
            foreach (var folder in new[] { Store.PackageFolder, ServiceController.RecordFolder, Path.Combine(Root, "EDefter"), Path.Combine(Root, "EDefterApp"), Path.Combine(Root, "EDefterUpdater") })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
            // The seeded contents are checked later. The database must survive a replace, and the
            // old files show whether a folder was swapped or restored.
            File.WriteAllText(Path.Combine(Root, "EDefter", "EDefter.db"), "database");
            File.WriteAllText(Path.Combine(Root, "EDefter", "old.dll"), "old");
            File.WriteAllText(Path.Combine(Root, "EDefterApp", "old.exe"), "old");
            // A start of 0 and an end of 23 give the widest window, so the time of day does not
            // hold back the tests other than the hour-window test.
            Store.Settings.UpdateStartHour = 0;
            Store.Settings.UpdateEndHour = 23;
        }

        private static void Package(string name, string folder)
        {
            // CreateFromDirectory throws if the zip already exists, and the package folder is
            // emptied per test, so each package name is used once per test.
            ZipFile.CreateFromDirectory(folder, Path.Combine(Store.PackageFolder, name));
        }

        private static JObject AppInfo() => JObject.Parse(File.ReadAllText(AppInfoPath));

        /// <summary>
        /// Returns the latest notification for that application. Last throws if none was sent,
        /// which fails the test.
        /// </summary>
        private static JObject Notification(string application) => Store.UpdateNotifications.Last(x => (string)x["Application"] == application);

        private static string Recorded(string service) => File.ReadAllText(Path.Combine(ServiceController.RecordFolder, service));

        [Fact]
        public void OutsideTheHourWindowNothingChanges()
        {
            Package("Edefter-9.1.zip", Path.Combine(Repository, "stubs/EdefterApiSwitch"));
            // Setting both start and end two hours ahead puts the current hour outside the window.
            // At 22:00, (22 + 2) % 24 gives 0 for both.
            Store.Settings.UpdateStartHour = Store.Settings.UpdateEndHour = (DateTime.Now.Hour + 2) % 24;

            AppManagement.UpdateApp();

            Assert.False(File.Exists(AppInfoPath));
            Assert.True(File.Exists(Path.Combine(Root, "EDefter", "old.dll")));
        }

        [Fact]
        public void NewerEdefterAndEdefterAppAreReplacedFromTheirPackages()
        {
            var edefter = Directory.CreateTempSubdirectory().FullName;
            // Database files are left out of the package so the test can show that the installed
            // EDefter.db keeps its seeded content.
            foreach (var file in Directory.GetFiles(Path.Combine(Repository, "EDefter/bin/Debug/net10.0")).Where(x => !x.EndsWith(".db")))
                File.Copy(file, Path.Combine(edefter, Path.GetFileName(file)));
            Package("Edefter-9.1.zip", edefter);
            var app = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(app, "EDefterApp.exe"), "EDefterApp 2.0");
            Package("EdefterApp-2.0.zip", app);

            AppManagement.UpdateApp();

            Assert.True(File.Exists(Path.Combine(Root, "EDefter", "EDefter.dll")));
            Assert.False(File.Exists(Path.Combine(Root, "EDefter", "old.dll")));
            Assert.Equal("database", File.ReadAllText(Path.Combine(Root, "EDefter", "EDefter.db")));
            Assert.Equal("Running", Recorded("e-DefterBildirim"));
            Assert.Equal("EDefterApp 2.0", File.ReadAllText(Path.Combine(Root, "EDefterApp", "EDefterApp.exe")));
            Assert.False(File.Exists(Path.Combine(Root, "EDefterApp", "old.exe")));
            var info = AppInfo();
            Assert.True((bool)info["IsEdefterUpdated"]);
            Assert.True((bool)info["IsEdefterAppUpdated"]);
            // The version read from AppInfo matches the one in the package name, Edefter-9.1.zip.
            Assert.Equal(9.1m, (decimal)info["EdefterVersion"]);
            Assert.Equal(1, (int)Notification("Edefter")["UpdateStatusId"]);
            Assert.Equal("9.1", (string)Notification("Edefter")["AppVersion"]);
            Assert.Equal(1, (int)Notification("EDefterApp")["UpdateStatusId"]);
            // The EDefterApp notification is expected to carry this machine's id from
            // /etc/machine-id in its MacAddress field.
            Assert.Equal(File.ReadAllText("/etc/machine-id").Trim(), (string)Notification("EDefterApp")["MacAddress"]);
        }

        /// <summary>
        /// UpdateApp with the built EDefterUpdaterUpdater installed, until it reports its update.
        /// </summary>
        private static void UpdateAppThroughTheUpdaterUpdater()
        {
            var updaterUpdater = Path.Combine(Root, "EDefterUpdaterUpdater");
            if (Directory.Exists(updaterUpdater))
                Directory.Delete(updaterUpdater, true);
            Directory.CreateDirectory(updaterUpdater);
            foreach (var file in Directory.GetFiles(Path.Combine(Repository, "EDefterUpdaterUpdater/bin/Debug/net10.0")))
                File.Copy(file, Path.Combine(updaterUpdater, Path.GetFileName(file)));
            // The build output names the executable without an extension, so this copy adds it
            // under the .exe name as well.
            File.Copy(Path.Combine(updaterUpdater, "EDefterUpdaterUpdater"), Path.Combine(updaterUpdater, "EDefterUpdaterUpdater.exe"));
            var before = Store.UpdateNotifications.Count;

            try
            {
                AppManagement.UpdateApp();

                // The updater-updater runs in its own process, so the test polls every 500 ms, for
                // up to 60 s, until the notification count rises above the count taken before.
                var end = DateTime.Now.AddSeconds(60);
                while (Store.UpdateNotifications.Count == before && DateTime.Now < end)
                    Thread.Sleep(500);
            }
            finally
            {
                // The prefix is fifteen characters, the length Linux keeps of a process name, so
                // it matches the truncated EDefterUpdaterUpdater. Killing these processes stops a
                // run that outlasts the wait from reaching the next test.
                foreach (var process in Process.GetProcesses().Where(x => x.ProcessName.StartsWith("EDefterUpdaterU")))
                    process.Kill();
            }
        }

        [Fact]
        public void NewerUpdaterIsReplacedByTheUpdaterUpdater()
        {
            // The built updater output serves as the version 3.0 package.
            Package("EdefterUpdater-3.0.zip", Path.Combine(Repository, "EDefterUpdater/bin/Debug/net10.0"));

            UpdateAppThroughTheUpdaterUpdater();

            Assert.Equal(1, (int)Notification("EDefterUpdater")["UpdateStatusId"]);
            Assert.Equal("3.0", (string)Notification("EDefterUpdater")["AppVersion"]);
            Assert.True(File.Exists(Path.Combine(Root, "EDefterUpdater", "EDefterUpdater.dll")));
            Assert.True((bool)AppInfo()["IsEdefterUpdaterUpdated"]);
            Assert.Equal("Running", Recorded("e-DefterUpdater"));
        }

        [Fact]
        public void UpdaterPackageThatCannotBeExtractedIsReportedAndTheUpdaterIsRestored()
        {
            File.WriteAllText(Path.Combine(Root, "EDefterUpdater", "old.dll"), "old");
            // A text file under a package name cannot be opened as a zip, so extraction fails. The
            // seeded old.dll shows whether the updater folder was put back.
            File.WriteAllText(Path.Combine(Store.PackageFolder, "EdefterUpdater-3.1.zip"), "not a package");

            UpdateAppThroughTheUpdaterUpdater();

            Assert.Equal(0, (int)Notification("EDefterUpdater")["UpdateStatusId"]);
            Assert.Equal("old", File.ReadAllText(Path.Combine(Root, "EDefterUpdater", "old.dll")));
            Assert.Equal("Running", Recorded("e-DefterUpdater"));
            AssertEdefterIsAsItWas();
        }

        private static void AssertEdefterIsAsItWas()
        {
            Assert.Equal("old", File.ReadAllText(Path.Combine(Root, "EDefter", "old.dll")));
            Assert.Equal("database", File.ReadAllText(Path.Combine(Root, "EDefter", "EDefter.db")));
        }

        [Fact]
        public void PackagesThatCannotBeExtractedOrFailTheirHashAreReportedAndRolledBack()
        {
            // Both packages are plain text, so neither extracts, and the assertions expect each
            // application to report status 0 and keep its old files.
            File.WriteAllText(Path.Combine(Store.PackageFolder, "Edefter-9.3.zip"), "not a package");
            File.WriteAllText(Path.Combine(Store.PackageFolder, "EdefterApp-2.1.zip"), "not a package");

            AppManagement.UpdateApp();

            Assert.Equal(0, (int)Notification("Edefter")["UpdateStatusId"]);
            Assert.Equal(0, (int)Notification("EDefterApp")["UpdateStatusId"]);
            Assert.Equal("old", File.ReadAllText(Path.Combine(Root, "EDefterApp", "old.exe")));
            Assert.Equal("Running", Recorded("e-DefterBildirim"));
            AssertEdefterIsAsItWas();

            var tampered = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(tampered, "packages"));
            // A valid zip holding the files of stubs/native, under the same package name, in a
            // packages subfolder of a temporary directory.
            ZipFile.CreateFromDirectory(Path.Combine(Repository, "stubs/native"), Path.Combine(tampered, "packages", "Edefter-9.3.zip"));
            var url = Store.Settings.Url;
            // Pointing Url at that directory as a file URI makes it the download source. The
            // finally block restores the original Url for later tests.
            Store.Settings.Url = new Uri(tampered).AbsoluteUri;
            try
            {
                AppManagement.UpdateApp();
            }
            finally
            {
                Store.Settings.Url = url;
            }

            // None of the served zip's files may appear in EDefter, and the seeded files must be
            // unchanged.
            Assert.False(File.Exists(Path.Combine(Root, "EDefter", "CPlusPlus.c")));
            AssertEdefterIsAsItWas();
        }

        [Fact]
        public void PackageThatCannotBeDownloadedIsReportedAndEdefterIsKept()
        {
            Package("Edefter-9.2.zip", Path.Combine(Repository, "stubs/EdefterApiSwitch"));
            var url = Store.Settings.Url;
            // Nothing in the test listens on this port, so the download is expected to fail while
            // the package still sits in the package folder.
            Store.Settings.Url = "http://127.0.0.1:7999";
            try
            {
                AppManagement.UpdateApp();
            }
            finally
            {
                Store.Settings.Url = url;
            }

            Assert.Equal(0, (int)Notification("Edefter")["UpdateStatusId"]);
            Assert.False((bool)AppInfo()["IsEdefterUpdated"]);
            AssertEdefterIsAsItWas();
        }

        [Fact]
        public void InstalledUpdaterStartsServesAndRunsItsUpdateTimer()
        {
            var root = Directory.CreateTempSubdirectory("edefter-install-").FullName;
            // install.sh lays out a full install in the temporary root. An exit code of 0 and the
            // two checked files show that it finished.
            using (var install = Process.Start("bash", $"\"{Path.Combine(Repository, "install.sh")}\" \"{root}\""))
            {
                install.WaitForExit();
                Assert.Equal(0, install.ExitCode);
            }
            Assert.True(File.Exists(Path.Combine(root, "EDefter", "EDefter.db")));
            Assert.True(File.Exists(Path.Combine(root, "EDefterUpdaterUpdater", "EDefterUpdaterUpdater.exe")));

            var updater = Process.Start(new ProcessStartInfo(Path.Combine(root, "EDefterUpdater", "EDefterUpdater")) { WorkingDirectory = Path.Combine(root, "EDefterUpdater"), RedirectStandardInput = true, RedirectStandardOutput = true });
            // An empty handler with BeginOutputReadLine keeps draining the redirected output, so
            // the updater cannot block on a full pipe.
            updater.OutputDataReceived += (s, e) => { };
            updater.BeginOutputReadLine();
            try
            {
                var client = new HttpClient();
                var end = DateTime.Now.AddSeconds(60);
                int status = 0;
                while (status == 0 && DateTime.Now < end)
                {
                    // A refused connection surfaces from .Result as an AggregateException, so the
                    // loop retries until any HTTP status comes back or 60 s pass. A 404 at the
                    // root shows the updater is serving.
                    try { status = (int)client.GetAsync("http://127.0.0.1:7891/").Result.StatusCode; }
                    catch (AggregateException) { Thread.Sleep(500); }
                }
                Assert.Equal(404, status);
                // The same deadline then covers the update timer writing AppInfo.txt in the new
                // root.
                while (!File.Exists(Path.Combine(root, "AppInfo.txt")) && DateTime.Now < end)
                    Thread.Sleep(500);
                Assert.Equal(1.0m, (decimal)JObject.Parse(File.ReadAllText(Path.Combine(root, "AppInfo.txt")))["EdefterVersion"]);
            }
            finally
            {
                // Kill(true) ends the whole process tree, so any process the updater started ends
                // with it.
                updater.Kill(true);
                updater.WaitForExit();
            }
        }
    }
}
