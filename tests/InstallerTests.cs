/*
 * Runs the built IOCPSetupDLL.exe under mono against a prepared dll.xml and checks both its
 * console output and the file it leaves behind. Each test builds a document with DllXml, and Run
 * writes it into a fresh temporary directory at a path chosen from the OS version. Run then sets
 * USERNAME and LANG, captures standard output, parses the file back and deletes the directory.
 * AssertOtherThenIocp holds the shared expectation that the existing entry keeps its place and the
 * IOCP entry follows it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IOCPSetupDLL.Tests
{
    public class InstallerTests
    {
        const string OtherAddon = "<Launch.Addon><Name>Other Addon</Name><Disabled>False</Disabled><ManualLoad>False</ManualLoad><Path>.\\Modules\\other.dll</Path></Launch.Addon>";
        /// <summary>
        /// Written in exactly the element order and values that AssertOtherThenIocp expects, so an
        /// installer that finds this entry has nothing to change.
        /// </summary>
        const string IocpAddon = "<Launch.Addon><Name>IOCP DLL</Name><Disabled>False</Disabled><ManualLoad>False</ManualLoad><Path>.\\Modules\\iocp4fsx.dll</Path></Launch.Addon>";

        static string DllXml(params string[] addons)
        {
            // Header elements come before the concatenated Launch.Addon entries, and calling it
            // with no arguments yields a document with none.
            return "<?xml version=\"1.0\" encoding=\"Windows-1252\"?>\n<SimBase.Document Type=\"Launch\" version=\"1,0\"><Descr>Launch</Descr><Filename>dll.xml</Filename><Disabled>False</Disabled><Launch.ManualLoad>False</Launch.ManualLoad>" + string.Concat(addons) + "</SimBase.Document>";
        }

        // Places dllXml (when given) where the installer searches, runs it under mono in a fresh directory
        // and returns what it printed and the file afterwards (null when absent).
        static (string output, XDocument file) Run(string dllXml, string lang, params string[] args)
        {
            Version v = Environment.OSVersion.Version;
            // Major version 6 selects the roaming-profile path and 5 with a nonzero minor selects
            // the older profile path. Any other version falls back to dll.xml in the working
            // directory.
            string path = v.Major == 6 ? "C:\\Users\\fsx\\AppData\\Roaming\\Microsoft\\FSX\\dll.xml"
                : v.Major == 5 && v.Minor != 0 ? "C:\\Documents and settings\\fsx\\Application Data\\Microsoft\\FSX\\dll.xml"
                : "dll.xml";
            string dir = Directory.CreateTempSubdirectory("iocpsetup").FullName;
            string file = Path.Combine(dir, path);
            if (dllXml != null)
                File.WriteAllText(file, dllXml);
            var start = new ProcessStartInfo("mono") { WorkingDirectory = dir, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "IOCPSetupDLL.exe"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            // Matches the fsx user segment in both profile paths above.
            start.Environment["USERNAME"] = "fsx";
            start.Environment["LANG"] = lang;
            // LC_ALL would take precedence over LANG in locale lookup, so it is removed to let
            // LANG pick the message language.
            start.Environment.Remove("LC_ALL");
            using Process process = Process.Start(start);
            // Reading all output before WaitForExit keeps a full pipe buffer from stalling the
            // child process.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Null means the installer neither found nor created the file.
            XDocument doc = File.Exists(file) ? XDocument.Parse(File.ReadAllText(file)) : null;
            Directory.Delete(dir, true);
            return (output, doc);
        }

        static XElement[] Addons(XDocument doc)
        {
            return doc.Root.Elements("Launch.Addon").ToArray();
        }

        // The other add-on stays first and the second Launch.Addon is the full IOCP DLL entry.
        static void AssertOtherThenIocp(XDocument file)
        {
            XElement[] addons = Addons(file);
            Assert.Equal(2, addons.Length);
            Assert.Equal("Other Addon", addons[0].Element("Name").Value);
            XElement addon = addons[1];
            // Checks element order as well as the values on the next line.
            Assert.Equal(new[] { "Name", "Disabled", "ManualLoad", "Path" }, addon.Elements().Select(e => e.Name.LocalName));
            Assert.Equal(new[] { "IOCP DLL", "False", "False", ".\\Modules\\iocp4fsx.dll" }, addon.Elements().Select(e => e.Value));
        }

        [Fact]
        public void InstallAppendsIocpEntryBesideOtherAddon()
        {
            var (output, file) = Run(DllXml(OtherAddon), "en_US.UTF-8");
            Assert.Contains("Config File saved.", output);
            AssertOtherThenIocp(file);
        }

        [Fact]
        public void ReinstallFillsEmptiedEntry()
        {
            // The empty Launch.Addon has the shape uninstall leaves behind, so the installer must
            // fill it rather than append a third entry.
            var (output, file) = Run(DllXml(OtherAddon, "<Launch.Addon></Launch.Addon>"), "en_US.UTF-8");
            Assert.Contains("Previous uninstall detected.", output);
            AssertOtherThenIocp(file);
        }

        [Fact]
        public void AlreadyInstalledNeedsNoChange()
        {
            var (output, file) = Run(DllXml(OtherAddon, IocpAddon), "en_US.UTF-8");
            Assert.Contains("Changes not needed in config file.", output);
            // Single fails if a duplicate IOCP entry was appended.
            Assert.Single(Addons(file), a => (string)a.Element("Name") == "IOCP DLL");
        }

        [Fact]
        public void UninstallEmptiesIocpEntryOnly()
        {
            var (output, file) = Run(DllXml(OtherAddon, IocpAddon), "en_US.UTF-8", "/u");
            Assert.Contains("uninstalling IOCP DLL", output);
            XElement[] addons = Addons(file);
            Assert.Equal(2, addons.Length);
            Assert.Equal("Other Addon", addons[0].Element("Name").Value);
            // Uninstall keeps the Launch.Addon element in place and only removes its children.
            Assert.Empty(addons[1].Elements());
        }

        [Fact]
        public void MissingDllXmlIsReportedAndNotCreated()
        {
            var (output, file) = Run(null, "en_US.UTF-8");
            Assert.Contains("dll.xml configuration file NOT found", output);
            // The installer must not create a dll.xml when none exists.
            Assert.Null(file);
        }

        [Fact]
        public void SpanishSystemLanguageGetsSpanishMessages()
        {
            var (output, file) = Run(DllXml(OtherAddon), "es_ES.UTF-8");
            Assert.Contains("Idioma/Language: es", output);
            Assert.Contains("Fichero de Configuracion Grabado.", output);
            AssertOtherThenIocp(file);
        }
    }
}
