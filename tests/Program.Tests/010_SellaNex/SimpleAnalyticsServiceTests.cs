/*
 * Checks that the simple analytics service writes one CSV row per log call to Statistics.csv under
 * the runtime local path. The service gets that path from a runtime service registered in the same
 * locator. The test checks that a second session appends to the file, and that a field with quotes
 * and a comma is quoted in CSV style.
 */
using System;
using System.IO;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Analytics;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Analytics;
using Xunit;

namespace Program.Tests
{
    public class SimpleAnalyticsServiceTests
    {
        /// <summary>
        /// A stub runtime service. Only RuntimeLocalPath is given a value, none of its events is
        /// raised, and it ignores the locator it is handed.
        /// </summary>
        private class RuntimeService : IIFWRuntimeService
        {
            public bool IsInDesignMode { get; set; }
            public bool IsInHTML5PlayMode { get; set; }
            public bool ShowLoadingIndicator { get; set; }
            public string LoadingIndicatorStyle { get; set; }
            public string RuntimeLanguage { get; set; }
            public IFWKeyboardLanguage RuntimeKeyboardLanguage { get; set; }
            public string RuntimeLocalPath { get; set; }
            public string RuntimeFilePath { get; set; }
            public string RuntimeDataPath { get; set; }
            public IIFWServicesLocator ServicesLocator { set { } }
            public event IFWPropertyChangedEventHandler<string> LoadingIndicatorStyleChanged;
            public event EventHandler<IFWGenericEventArgs<string>> RuntimeLanguageChanged;
            public event EventHandler<IFWGenericEventArgs<IFWKeyboardLanguage>> RuntimeKeyboardLanguageChanged;
            public event EventHandler<IFWGenericEventArgs<string>> RuntimeLocalPathChanged;
            public event EventHandler<IFWGenericEventArgs<string>> RuntimeFilePathChanged;
            public event EventHandler<IFWGenericEventArgs<string>> RuntimeDataPathChanged;
        }

        [Fact]
        public void Log_AppendsCsvRowsToStatisticsFileOfTheRuntimePath()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The service joins the runtime path and the file name with a backslash.
            string file = folder + "\\Statistics.csv";
            var locator = new IFWServicesLocator();
            // The runtime service, with the folder as its local path, is in the locator before the
            // analytics service is added.
            locator.Add<IIFWRuntimeService>(new RuntimeService { RuntimeLocalPath = folder });
            Directory.CreateDirectory(folder);
            try
            {
                var analytics = new IFWSimpleAnalyticsService();
                locator.Add<IIFWSimpleAnalyticsServices>(analytics);

                analytics.StartSession();
                // The message holds quotes and a comma, so it tests CSV escaping: the whole field
                // is quoted and each inner quote is doubled.
                analytics.Log("Space 1", "Button", "Tap", "say \"hi\", twice");
                analytics.StopSession();
                // A new session appends to the same file.
                analytics.SimpleLog("done");
                analytics.StopSession();

                string[] lines = File.ReadAllLines(file);
                // The two log calls give the only two rows, so starting and stopping a session
                // writes no row of its own.
                Assert.Equal(2, lines.Length);
                Assert.EndsWith(",Space 1,Button,Tap,\"say \"\"hi\"\", twice\"", lines[0]);
                Assert.EndsWith(",,,,done", lines[1]);
            }
            finally
            {
                // The file is deleted on its own because the backslash-joined path is inside the
                // folder only where a backslash separates directories. Elsewhere it is a sibling
                // file that the recursive Directory.Delete would not remove.
                if (File.Exists(file))
                    File.Delete(file);
                Directory.Delete(folder, true);
            }
        }
    }
}
