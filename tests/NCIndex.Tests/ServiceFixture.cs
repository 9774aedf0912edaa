/*
 * Starts IndexManager in-process over a fresh folder and waits until its writer exists. It then
 * gives tests a net.tcp client and helpers that build add and search requests and read mls ids
 * from replies. xunit shares one instance across the service collection and stops the service when
 * the collection ends.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using NCKO;
using Xunit;

namespace NCIndex.Tests
{
    //starts the service once a run, as mono-service does, through IndexManager.OnStart;
    //App.config puts its index and incoming listings file in Folder and its endpoint on its own port
    public class ServiceFixture : IDisposable
    {
        public const string Folder = "ncindex-test";

        /// <summary>
        /// Exposes the protected start and stop hooks to the fixture.
        /// </summary>
        class Service : IndexManager
        {
            public void RunOnStart() { OnStart(new string[0]); }
            public void RunOnStop() { OnStop(); }
        }

        readonly Service service;
        public readonly INCIndex Index;

        public ServiceFixture()
        {
            // Removing the last run's folder makes every run start from an empty index.
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            HandOnSettings();
            service = StartService();
            Index = SiteClient.Program.Connect(ConfigurationManager.AppSettings["NCTCPLogicURIBase"]);
        }

        //in a test's AppDomain, which has no entry assembly, Mono's settings provider reads System.dll.config:
        //hand App.config's applicationSettings on to Properties.Settings before IndexManager reads INDEX_DIR
        static void HandOnSettings()
        {
            // Reaches Properties.Settings.Default by reflection and overwrites each setting with
            // its text from App.config.
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(IndexManager).Assembly
                .GetType("NCIndex.Properties.Settings").GetProperty("Default").GetValue(null);
            ClientSettingsSection section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/NCIndex.Properties.Settings");
            foreach (SettingElement setting in section.Settings)
                settings[setting.Name] = setting.Value.ValueXml.InnerText;
        }

        static Service StartService()
        {
            Service service = new Service();
            service.RunOnStart();
            // Tests start only once IndexManager.writer is set, within the ten seconds WaitFor
            // allows.
            WaitFor(() => IndexManager.writer != null);
            return service;
        }

        public DataSet Add(string line)
        {
            return Index.GetServiceData(SiteClient.Program.AddRequest(line));
        }

        public DataSet Search(string query, string page, string perpage, params string[] filters)
        {
            Dictionary<string, string> f = new Dictionary<string, string>();
            // Filters come as name, value pairs; an odd count throws IndexOutOfRangeException.
            for (int i = 0; i < filters.Length; i += 2) f.Add(filters[i], filters[i + 1]);
            return Index.GetServiceData(SiteClient.Program.SearchRequest("property", query, f, page, perpage));
        }

        //mls ids of the listings a search finds, sorted
        public string Found(string query, params string[] filters)
        {
            List<string> ids = new List<string>();
            foreach (DataRow row in Search(query, "1", "25", filters).Tables[0].Rows)
                ids.Add(Regex.Match(row["fields"].ToString(), "\"mls_id\":\"([^\"]*)\"").Groups[1].Value);
            ids.Sort();
            return string.Join(" ", ids);
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Checks up to 100 times, 100 ms apart, about ten seconds in all, then fails the test
            // through Assert if the condition is still false.
            for (int i = 0; !condition() && i < 100; i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        public void Dispose()
        {
            service.RunOnStop();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }
}
