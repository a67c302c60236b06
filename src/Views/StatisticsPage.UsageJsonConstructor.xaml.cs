/*
 * Builds a statistics page that reads per-device usage counters from a local Usage.json and draws
 * them as one bar chart, plus handlers that open a web report or the SMS composer. The constructor
 * inflates the XAML and then calls InitChart, which reads the DeviceInfo property. That property
 * looks for data in two places, in a fixed order, and may return null. Each bar's value is derived
 * from the Apply and Installed counters, and each label is built from the current date. The
 * finished chart is appended to the ChartPage container declared in the XAML.
 */
using System;
using System.Collections.Generic;
using Dat.Service.Config;
using Dat.Service.Helpers;
using Microcharts;
using Microcharts.Forms;
using Newtonsoft.Json;
using Prism.Navigation;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using DeviceInfoHelper = Dat.Service.Helpers.DeviceInfoHelper;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class StatisticsPage : ContentPage, IDestructible
    {
        public StatisticsPage()
        {
            // InitializeComponent must run first, because it creates ChartPage, which InitChart
            // adds the chart to.
            InitializeComponent();
            InitChart();
        }
        
        /// <summary>
        /// Every access runs this getter again, so each read of DeviceInfo re-reads and re-parses
        /// the file. InitChart reads it many times.
        /// </summary>
        public AccountCountEntity DeviceInfo
        {
            get
            {
                // The "\Systems\config\" segment is removed from the base directory and then added
                // back with the file name. The result is always the Systems\config folder under
                // that trimmed root.
                var directory = ConfigConstants.BaseDirectory.Replace("\\Systems\\config\\", "");
                string path = directory + "\\Systems\\config\\Usage.json";
                if (System.IO.File.Exists(path))
                {
                    string json = System.IO.File.ReadAllText(path);
                    if (!string.IsNullOrEmpty(json))
                    {
                        // In this location the file holds a JSON array with one entry per account.
                        var countEntitys = JsonConvert.DeserializeObject<List<AccountCountEntity>>(json);
                        foreach (var item in countEntitys)
                        {
                            // Only the entry whose Account equals "Guest_" plus the current device
                            // identifier is returned. If no entry matches, the search falls
                            // through to the second file.
                            if (item.Account.Equals("Guest_" + DeviceInfoHelper.GetDevice()))
                            {
                                return item;
                            }
                        }
                    }
                }


                // The second location is Usage.json directly in the base directory. It is tried
                // only when the first file is missing, empty or has no matching entry.
                path = ConfigConstants.BaseDirectory + "Usage.json";
                if (System.IO.File.Exists(path))
                {
                    string json = System.IO.File.ReadAllText(path);
                    if (!string.IsNullOrEmpty(json))
                    {
                        // Here the whole file is parsed as a single object, not as a list.
                        var countEntitys = JsonConvert.DeserializeObject<AccountCountEntity>(json);
                        return countEntitys;
                    }
                }

                // Null means neither file gave a result, and InitChart then draws nothing.
                return null;
            }
        }

        void OnOpenUrl(object sender, object e)
        {
            string dev = "";
            // On macOS the query key is "Webber". On other platforms the key before "=" stays
            // empty.
            if (Device.RuntimePlatform == Device.macOS)
            {
                dev = "Webber";
            }

            // The device identifier is appended as the query value, so the opened report is tied
            // to this device.
            Device.OpenUri(new Uri("https://datastudio.google.com/reporting/REPORT_ID?" + dev + "=" + DeviceInfoHelper.GetDevice()));

        }

        void CallUs_Tapped(object sender, TappedEventArgs e)
        {
            // Opens the SMS composer without a recipient or message. The returned task is not
            // awaited, so the handler returns at once.
            Xamarin.Essentials.Sms.ComposeAsync();
        }

        void Weber_Checked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds one list of bars in a fixed order: up to six Apply bars from oldest to newest,
        /// then up to six Installed bars from oldest to newest.
        /// </summary>
        public void InitChart()
        {
            // Without usage data no chart is added and ChartPage stays as the XAML defined it.
            if (DeviceInfo == null)
            {
                return;
            }
            List<ChartEntry>  dataEntities = new List<ChartEntry> { };
            // Each older bar shows the counter minus a step of 6 and appears only when the counter
            // exceeds that step. For example, Apply = 20 adds four bars with values 2, 8, 14 and
            // 20. Apply = 5 adds only the newest bar.
            if (DeviceInfo.Apply > 30)
            {
                // The month comes from going back from today, but the year passed to DaysInMonth
                // is always the current year. The label reads "days / month". For example, run in
                // August, AddMonths(-1) gives 7 and a label of "31/7".
                int month = DateTime.Now.AddMonths(-6).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Apply - 30)
                {
                    Label = DateTime.DaysInMonth(year, month) + " / " + month,
                    ValueLabel = (DeviceInfo.Apply - 30).ToString(),
                    Color = SKColor.Parse("#cccfec")
                });

            }
            if (DeviceInfo.Apply > 24)
            {
                int month = DateTime.Now.AddMonths(-5).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Apply - 24)
                {
                    Label = DateTime.DaysInMonth(year, month) + " / " + month,
                    ValueLabel = (DeviceInfo.Apply - 24).ToString(),
                    Color = SKColor.Parse("#cccfec")
                });

            }
            if (DeviceInfo.Apply > 18)
            {
                int month = DateTime.Now.AddMonths(-4).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Apply - 18)
                {
                    Label = DateTime.DaysInMonth(year, month) + " / " + month,
                    ValueLabel = (DeviceInfo.Apply - 18).ToString(),
                    Color = SKColor.Parse("#cccfec")
                });

            }
            if (DeviceInfo.Apply > 12)
            {
                int month = DateTime.Now.AddMonths(-3).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Apply - 12)
                {
                    Label = DateTime.DaysInMonth(year, month) + " / " + month,
                    ValueLabel = (DeviceInfo.Apply - 12).ToString(),
                    Color = SKColor.Parse("#cccfec")
                });

            }
            if (DeviceInfo.Apply > 6)
            {
                int month = DateTime.Now.AddMonths(-2).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Apply - 6)
                {
                    Label = DateTime.DaysInMonth(year, month) + " / " + month,
                    ValueLabel = (DeviceInfo.Apply - 6).ToString(),
                    Color = SKColor.Parse("#cccfec")
                });

            }
            // The newest Apply bar needs a positive count, so Apply = 0 adds no Apply bars at all.
            // It also uses a darker colour than the older Apply bars.
            if (DeviceInfo.Apply > 0)
            {
                int month = DateTime.Now.AddMonths(-1).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Apply)
                {
                    Label = DateTime.DaysInMonth(year, month) + "/" + month,
                    ValueLabel = DeviceInfo.Apply.ToString(),
                    Color = SKColor.Parse("#7982da")
                });
            }

            // The Installed bars use the same thresholds of 30, 24, 18, 12 and 6 as Apply, with a
            // lighter colour.
            if (DeviceInfo.Installed > 30)
            {
                int month = DateTime.Now.AddMonths(-6).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Installed - 30)
                {
                    Label = DateTime.DaysInMonth(year, month) + "/" + month,
                    ValueLabel = (DeviceInfo.Installed - 30).ToString(),
                    Color = SKColor.Parse("#e6faf8")
                });
            }
            if (DeviceInfo.Installed > 24)
            {
                int month = DateTime.Now.AddMonths(-5).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Installed - 24)
                {
                    Label = DateTime.DaysInMonth(year, month) + "/" + month,
                    ValueLabel = (DeviceInfo.Installed - 24).ToString(),
                    Color = SKColor.Parse("#e6faf8")
                });
            }
            if (DeviceInfo.Installed > 18)
            {
                int month = DateTime.Now.AddMonths(-4).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Installed - 18)
                {
                    Label = DateTime.DaysInMonth(year, month) + "/" + month,
                    ValueLabel = (DeviceInfo.Installed - 18).ToString(),
                    Color = SKColor.Parse("#e6faf8")
                });
            }
            if (DeviceInfo.Installed > 12)
            {
                int month = DateTime.Now.AddMonths(-3).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Installed - 12)
                {
                    Label = DateTime.DaysInMonth(year, month) + "/" + month,
                    ValueLabel = (DeviceInfo.Installed - 12).ToString(),
                    Color = SKColor.Parse("#e6faf8")
                });
            }
            if (DeviceInfo.Installed > 6)
            {
                int month = DateTime.Now.AddMonths(-2).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Installed - 6)
                {
                    Label = DateTime.DaysInMonth(year, month) + "/" + month,
                    ValueLabel = (DeviceInfo.Installed - 6).ToString(),
                    Color = SKColor.Parse("#e6faf8")
                });
            }
            // Because this test is ">= 0", the newest Installed bar appears even when the count is
            // zero, unlike the Apply series.
            if (DeviceInfo.Installed >= 0)
            {
                int month = DateTime.Now.AddMonths(-1).Month;
                int year = DateTime.Now.Year;
                dataEntities.Add(new ChartEntry(DeviceInfo.Installed)
                {
                    Label = DateTime.DaysInMonth(year, month) + "/" + month,
                    ValueLabel = DeviceInfo.Installed.ToString(),
                    Color = SKColor.Parse("#cffff6")
                });

            }

            // All entries go into a single BarChart, so both series sit side by side in one row.
            // Value labels are drawn above the bars.
            var chartView = new ChartView
            {
                Chart = new BarChart
                {
                    Entries = dataEntities,
                    
                    ValueLabelOption = ValueLabelOption.TopOfChart,
                    LabelOrientation = Orientation.Horizontal,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelTextSize = 32,
                    Margin = 10,
                },
                WidthRequest = 960,
                HeightRequest = 192,
                Margin = 10,
            };
            // The chart is appended rather than replacing anything, so each call to InitChart adds
            // another chart to ChartPage.
            ChartPage.Children.Add(chartView);
        }

    }
}
