/*
 * Configuration tests, each run in a throwaway application domain so the static storage and
 * settings singletons start empty. FreshDomain.Run hands an argument to the new domain under the
 * data key "arg", runs a static method there, reads back whatever it stored under "result", and
 * unloads the domain. Save and Load run in two separate domains with the same argument, so the
 * values Load sees can only come from the registry or XML storage, not from memory. ProgramDir
 * builds an installed-looking folder whose config file a domain started from it reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.EltaNex.Common.Configuration;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>
    /// A fresh application domain for each run: the configuration singletons (AConfigStorage,
    /// AppConfigManager, NetworksManager) start empty there. With a program folder, a copy of
    /// out/SyncGAC.exe (with no arguments it only prints its usage) is run in it first, so it is the
    /// domain's entry assembly, as when a console program of the product starts from that folder.
    /// </summary>
    static class FreshDomain
    {
        /// <summary>
        /// The body is a static method run inside the other domain, so its input and output pass
        /// only through SetData and GetData; the values used here are strings and string arrays.
        /// </summary>
        public static object Run(CrossAppDomainDelegate body, string programDir = null, object arg = null)
        {
            // Reusing the current setup lets the new domain load the test assemblies from the same
            // base folder.
            AppDomain d = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                if (programDir != null)
                {
                    File.Copy(Path.Combine(ProgramRunner.OutDir, "SyncGAC.exe"), Path.Combine(programDir, "SyncGAC.exe"), true);
                    d.ExecuteAssembly(Path.Combine(programDir, "SyncGAC.exe"));
                }
                // Set even when null, so a body that reads Arg without an argument gets null
                // rather than a missing key.
                d.SetData("arg", arg);
                d.DoCallBack(body);
                // Null when the body never called Result.
                return d.GetData("result");
            }
            finally { AppDomain.Unload(d); }
        }

        /// <summary>
        /// Arg and Result act on the domain they are called in, so they reach Run's values only
        /// from code running as the body.
        /// </summary>
        public static object Arg { get { return AppDomain.CurrentDomain.GetData("arg"); } }
        public static void Result(object o) { AppDomain.CurrentDomain.SetData("result", o); }

        /// <summary>
        /// A program folder as installed: ZalreTix.exe (an empty file in its place) and its
        /// ZalreTix.exe.config, which the other programs there read.
        /// </summary>
        public static string ProgramDir(string appSettings)
        {
            // A new folder per call; db.sdf is only named in the connection string, never created
            // here.
            string dir = Path.Combine(Path.GetTempPath(), "zt" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "ZalreTix.exe"), "");
            // appSettings is inserted as raw text, so callers pass ready-made add elements or an
            // empty string.
            File.WriteAllText(Path.Combine(dir, "ZalreTix.exe.config"), "<?xml version=\"1.0\"?><configuration><appSettings>"
                + appSettings + "</appSettings><connectionStrings><add name=\"DataBase\" connectionString=\"Data Source="
                + Path.Combine(dir, "db.sdf") + "\" providerName=\"System.Data.SqlServerCe.3.5\"/></connectionStrings></configuration>");
            return dir;
        }
    }

    public class P004ConfigTests
    {
        [ConfigTypeName("P004Pane")]
        class Pane : IInitializable
        {
            public Dictionary<string, string> Values = new Dictionary<string, string>();
            public event EventHandler<PropertyChangeEventArgs> PropertyChanged;
            public string Name { get { return "P004Pane"; } }
            public List<string> GetPropertyKeys() { return new List<string> { "Color", "Width", "Session", "DEFAULT" }; }
            /// <summary>
            /// TryGetValue leaves v null for a key never set, so GetValue returns null where the
            /// indexer would throw.
            /// </summary>
            public string GetValue(string key) { string v; Values.TryGetValue(key, out v); return v; }
            public void SetValue(string key, string value) { Values[key] = value; }
            /// <summary>
            /// Only "Session" is reported as not persistent.
            /// </summary>
            public bool IsPersistent(string key) { return key != "Session"; }
            public void BeginInit() { }
            public void EndInit() { }
            public List<IInitializable> GetIInitializableList() { return null; }
        }

        /// <summary>The storage's Init parameters, then the colour this run saves.</summary>
        static string[] StorageArgs()
        {
            string[] a = (string[])FreshDomain.Arg;
            // The argument is {kind, colour} for the registry, giving Init("REG"), or {kind, path,
            // colour} for XML, giving Init("XML", path); the colour is the last element in both.
            return a.Length == 2 ? new[] { "REG" } : new[] { "XML", a[1] };
        }

        static string Color { get { string[] a = (string[])FreshDomain.Arg; return a[a.Length - 1]; } }

        static void Save()
        {
            // Save and Load run the same Init sequence, so both runs address the same storage.
            AConfigStorage.Init(StorageArgs());
            Initializer.Init(AConfigStorage.Get());
            var p = new Pane();
            // All four keys are given values, though only Color and Width are expected back.
            p.Values["Color"] = Color; p.Values["Width"] = "240"; p.Values["Session"] = "s1"; p.Values["DEFAULT"] = "d";
            Initializer.SaveState(p);
        }

        static void Load()
        {
            AConfigStorage.Init(StorageArgs());
            Initializer.Init(AConfigStorage.Get());
            var p = new Pane();
            Initializer.LoadState(p);
            // Session is read through GetValue because it is not restored; DEFAULT goes through
            // the indexer, so LoadState must set that key, and the expected empty field shows its
            // value is empty or null. The last field shows that LoadState registers the pane under
            // its name.
            FreshDomain.Result(p.Values["Color"] + "|" + p.Values["Width"] + "|" + p.GetValue("Session") + "|" + p.Values["DEFAULT"]
                + "|" + (Initializer.GetIInitializable("P004Pane") == p));
        }

        [Theory]
        [InlineData("XML")]
        [InlineData("REG")]
        public void Settings_SavedThroughInitializer_AreReadBackByTheNextStart(string kind)
        {
            // A new colour each run, so a value left in the registry by an earlier run cannot pass
            // the check.
            string color = "blue" + Guid.NewGuid().ToString("N");
            string[] arg = kind == "REG" ? new[] { kind, color }
                : new[] { kind, Path.Combine(Path.GetTempPath(), "zt" + Guid.NewGuid().ToString("N") + ".xml"), color };
            // This domain is unloaded before Load's domain is created.
            FreshDomain.Run(Save, null, arg);
            // persistent keys come back; "Session" (not persistent) and "DEFAULT" are never stored
            Assert.Equal(color + "|240|||True", FreshDomain.Run(Load, null, arg));
        }

        static void InitRules()
        {
            var errors = new List<string>();
            // An unknown name fails first; a registered instance is then accepted; a second Init,
            // even for another storage kind, is refused.
            try { AConfigStorage.Init("P004Unknown"); } catch (Exception e) { errors.Add(e.Message); }
            var mine = new XMLConfigStorage((string)FreshDomain.Arg);
            AConfigStorage.Register("P004Mine", mine);
            AConfigStorage.Init("P004Mine");
            try { AConfigStorage.Init("XML", "other.xml"); } catch (Exception e) { errors.Add(e.Message); }
            // The last field checks that Get returns the very instance that was registered.
            FreshDomain.Result(string.Join("|", errors) + "|" + (AConfigStorage.Get() == mine));
        }

        [Fact]
        public void Init_PicksRegisteredStorage_RefusesUnknownOrSecondInit()
        {
            string file = Path.Combine(Path.GetTempPath(), "zt" + Guid.NewGuid().ToString("N") + ".xml");
            Assert.Equal("Storage P004Unknown not available|Config already initialized|True", FreshDomain.Run(InitRules, null, file));
        }

        [Fact]
        public void XmlStorage_RefusesXmlSpecialCharactersInKeys_StoresAnyValue_AndDeletesFromFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "zt" + Guid.NewGuid().ToString("N") + ".xml");
            var s = new XMLConfigStorage(file);
            // Keys containing '/' or an apostrophe throw; the exception type is not pinned.
            Assert.ThrowsAny<Exception>(() => s.Save("a/b", "x"));
            Assert.ThrowsAny<Exception>(() => s.Save("it's", "x"));
            s.Save("k", "v1");
            s.Save("gone", "v2");
            // The second save of "k" replaces v1.
            s.Save("k", "v3");
            s.Delete("gone");
            // a value is the key's text: a path, an apostrophe or an ampersand is kept; null removes the key
            s.Save("path", @"C:\Data/Tom's & Ann's");
            s.Save("unset", "x");
            s.Save("unset", null);
            // A new instance over the same file shows the changes reached the file, not only the
            // first object.
            var back = new XMLConfigStorage(file);
            Assert.Equal("v3", back.Get("k"));
            Assert.False(back.ContainsKey("gone"));
            Assert.Equal(@"C:\Data/Tom's & Ann's", back.Get("path"));
            Assert.Null(back.Get("unset"));
        }

        static void ReadConfig()
        {
            // "Missing" is absent from the config, and the expected empty field shows it comes
            // back as empty or null.
            FreshDomain.Result(AppConfigManager.GetSetting("Relay") + "|" + AppConfigManager.GetSetting("Missing")
                + "|" + AppConfigManager.GetProviderName());
        }

        [Fact]
        public void AppConfigManager_ConsoleProgram_ReadsZalreTixConfigBesideIt()
        {
            string dir = FreshDomain.ProgramDir("<add key=\"Relay\" value=\"127.0.0.1:4454\"/>");
            // The entry assembly is SyncGAC.exe, yet the expected values are those of
            // ZalreTix.exe.config beside it.
            Assert.Equal("127.0.0.1:4454||System.Data.SqlServerCe.3.5", FreshDomain.Run(ReadConfig, dir));
        }

        static void SaveLongCredentials()
        {
            // domain, user and password of ordinary lengths, together past one RSA block
            Com.DrareNor.Configuration.CredentialHelper.SaveCredentials("Proxy_[proxy.corp.example]",
                new System.Net.NetworkCredential("ann.smith", "correct-horse-battery", "corp.example.com"));
            // Read back in the same domain right after the save, under the same key.
            System.Net.NetworkCredential c = Com.DrareNor.Configuration.CredentialHelper.GetCredentials("Proxy_[proxy.corp.example]");
            FreshDomain.Result(c.Domain + "\\" + c.UserName + ":" + c.Password);
        }

        [Fact]
        public void CredentialHelper_LongCredentials_AreSavedAndReadBack()
        {
            string dir = FreshDomain.ProgramDir("");
            Assert.Equal(@"corp.example.com\ann.smith:correct-horse-battery", FreshDomain.Run(SaveLongCredentials, dir));
        }
    }
}
