using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Lanmeno.Beltaro.Common.SDK.Interfaces;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Common.SDK.Serialization;
using Lanmeno.Beltaro.Installation;

using IOPath = System.IO.Path;
using IOFile = System.IO.File;
using IODirectory = System.IO.Directory;
using IOFileStream = System.IO.FileStream;
using IOFileMode = System.IO.FileMode;
using IOFileAccess = System.IO.FileAccess;
using IOFileShare = System.IO.FileShare;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    /// <summary>
    /// A class for storing and retrieving an ordered list of recently use functions.
    /// </summary>
    public class RecentlyUsedFunctions
    {
        /// <summary>
        /// One day's usage counts, keyed by the day's date and saved as XML.
        /// </summary>
        private class DailyFunctionData : IXmlable
        {
            public DailyFunctionData()
            {
                //needed to ensure the comparison check works when saving
                Day = DateTime.MinValue.Date;
                this.FunctionData = new List<FunctionData>();
            }

            public DateTime Day { get; set; }
            public List<FunctionData> FunctionData { get; set; }

            internal void RegisterFunctionUsage(ItemDescriptor function)
            {
                if (function == null) throw new ArgumentNullException("function");
                // Usage may only be added to today's entry, so earlier days stay as they were
                // recorded.
                if (Day.Date != DateTime.Today) throw new Exception("Can only register function usage for today.");

                UpdateFunctionData(function);
            }

            internal void RemoveInvalidEntries(ItemDescriptors<ItemDescriptor> functions)
            {
                string[] validFunctionNames = (from f in functions
                                               select f.Type.FullName).ToArray();
                //loop through Item data and remove invalid functions.
                for (int j = FunctionData.Count - 1; j >= 0; j--)
                {
                    // Iterating backwards lets entries be removed without skipping the next one.
                    if (!validFunctionNames.Contains(FunctionData[j].FullName))
                        FunctionData.RemoveAt(j);
                }
            }

            private void UpdateFunctionData(ItemDescriptor function)
            {
                FunctionData functonData = this.FunctionData.FirstOrDefault(item => item.FullName.Equals(function.Type.FullName));
                if (functonData == null)
                {
                    functonData = new FunctionData { FullName = function.Type.FullName };
                    this.FunctionData.Add(functonData);
                }

                // Counts accumulate per day; only the time of day is kept, and the date comes from
                // the owning entry.
                functonData.NumberOfTimesUsed++;
                functonData.LastTimeUsed = DateTime.Now.TimeOfDay;
            }

            public void Save(IXmlInfo info)
            {
                info.AddValue("Day", Day.Ticks);

                // Save becomes very slow if you don't call ToArray() on the list first!
                info.AddValue("FunctionData", this.FunctionData.ToArray());
            }

            public void Load(IXmlInfo info)
            {
                // The day is stored as raw ticks and restored exactly as saved.
                this.Day = new DateTime(info.GetInt64("Day"));
                Array array = (Array)info.GetValue("FunctionData");
                if (array != null) this.FunctionData.AddRange(array.Cast<FunctionData>());
            }
        }

        private class FunctionData : IXmlable
        {
            public FunctionData()
            {
                this.FullName = string.Empty;
                this.NumberOfTimesUsed = 0;
                // MinValue marks a function that has never been used, so it sorts after any real
                // time.
                this.LastTimeUsed = TimeSpan.MinValue;
            }

            public string FullName { get; set; }
            public int NumberOfTimesUsed { get; set; }
            public TimeSpan LastTimeUsed { get; set; }

            public void Save(IXmlInfo info)
            {
                info.AddValue("FullName", this.FullName);
                info.AddValue("NumberOfTimesUsed", this.NumberOfTimesUsed);
                info.AddValue("LastTimeUsed", this.LastTimeUsed.Ticks);
            }

            public void Load(IXmlInfo info)
            {
                this.FullName = info.GetString("FullName");
                this.NumberOfTimesUsed = info.GetInt32("NumberOfTimesUsed");
                this.LastTimeUsed = new TimeSpan(info.GetInt64("LastTimeUsed"));
            }
        }

        /// <summary>
        /// With no defaults listed, a first run registers nothing and the list starts empty.
        /// </summary>
        private static readonly string[] defaultFunctionNames = new string[0];
        private const string @namespace = "Lanmeno.com/beltaro/functions";
        //Times
        private const int collectDataForDays = 30;
        //Amounts
        private const int numberOfRecentFunctions = 5;
        private const int defaultFunctionTimesUsed = 5;
        /// <summary>
        /// The file is shared by every instance for the current user, so the last save wins.
        /// </summary>
        private static readonly string configFileUri = IOPath.Combine(LocalResources.UserAppDataPath, "Functions.Recent.config");

        //externally managed resources
        private ItemDescriptors<ItemDescriptor> functions;

        // All the required stuff
        private List<DailyFunctionData> dailyFunctionData;
        private ObservableCollection<ItemDescriptor> recentFunctions;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentlyUsedFunctions"/> class.
        /// </summary>
        /// <param name="functions">The functions to retrieve.</param>
        internal RecentlyUsedFunctions(ItemDescriptors<ItemDescriptor> functions)
        {
            this.functions = functions;
            this.dailyFunctionData = new List<DailyFunctionData>();
            this.recentFunctions = new ObservableCollection<ItemDescriptor>();
            // Callers get a read-only view; only Refresh changes its contents.
            this.Functions = new ReadOnlyObservableCollection<ItemDescriptor>(recentFunctions);

            // The functions must already be populated before construction, because loading
            // defaults throws on an empty list.
            LoadConfigFile();
        }

        /// <summary>
        /// Gets the recently used functions assoicated with registered function usage.
        /// </summary>
        public ReadOnlyObservableCollection<ItemDescriptor> Functions { get; private set; }

        /// <summary>
        /// Registers the function as used.
        /// </summary>
        /// <param name="function"></param>
        public void RegisterFunctionUsage(ItemDescriptor function)
        {
            // At most one entry exists per calendar day; a new one is created on the first use
            // each day.
            DailyFunctionData data = this.dailyFunctionData.FirstOrDefault(item => item.Day.Equals(DateTime.Today));

            // If the data is null, setup some new function data for today.
            if (data == null)
            {
                data = new DailyFunctionData { Day = DateTime.Today };
                this.dailyFunctionData.Add(data);
            }

            data.RegisterFunctionUsage(function);
            // The visible list is rebuilt after every registration.
            Refresh();
        }

        /// <summary>
        /// Saves the recent function configuration file.
        /// </summary>
        public void Save()
        {
            // Entries for functions that no longer exist, and days left empty by that, are dropped
            // before writing.
            CleanOutputData();

            // Create truncates the existing file; others may still read it while it is being
            // written.
            using (IOFileStream stream = new IOFileStream(configFileUri, IOFileMode.Create, IOFileAccess.Write, IOFileShare.Read))
            {
                XmlInfoWriter writer = new XmlInfoWriter("Recent");

                // We don't want to save any days that are older than we want, so sort them by
                // date and take just the amount we want to save.
                writer.Save("dailyFunctionData", this.dailyFunctionData
                                                    .OrderByDescending(data => data.Day)
                                                    .Take(collectDataForDays)
                                                    .ToArray(), @namespace);

                // Only the 30 most recent days are written, so older usage ages out on the next
                // save.
                writer.Write(stream);
            }
        }

        // This function does all the checking up on data, and takes care of making sure it is only
        // showing data that makes sense.
        private void CleanOutputData()
        {
            // Iterating backwards lets days be removed while looping.
            for (int i = this.dailyFunctionData.Count - 1; i >= 0; i--)
            {
                this.dailyFunctionData[i].RemoveInvalidEntries(functions);

                // If the day data has no function data associated with it, remove it completely.
                if (this.dailyFunctionData[i].FunctionData.Count == 0) this.dailyFunctionData.RemoveAt(i);
            }
        }

        /// <summary>
        /// Refreshes the recently used functions to take account of any new usage data.
        /// </summary>
        public void Refresh()
        {
            this.recentFunctions.Clear();

            // Counts are not summed across days; the highest single-day count wins, ties go to the
            // latest use, and the top five names that still exist are kept.
            foreach (var result in (from recent in (from grouped in (from dailyData in          // Get the days data that we want
                                                                         (from item in this.dailyFunctionData
                                                                          orderby item.Day descending
                                                                          select item).Take(collectDataForDays)
                                                                     from fData in dailyData.FunctionData          // Get the function data for the days
                                                                     select new                                                       // Select just the bit we want. (which is a plain anonymous type)
                                                                     {
                                                                         FullName = fData.FullName,
                                                                         Count = fData.NumberOfTimesUsed,
                                                                         LastUsed = new TimeSpan(dailyData.Day.Ticks).Add(fData.LastTimeUsed)
                                                                     }).GroupBy(item => item.FullName)               // We want the max values of funciton data
                                                    select new                                                       // Select just the max bits, again as a plain anonymous type
                                                    {
                                                        FullName = grouped.Key,
                                                        Count = grouped.Max(item => item.Count),
                                                        LastUsed = grouped.Max(item => item.LastUsed)
                                                    }).OrderByDescending(item => item.Count).ThenByDescending(item => item.LastUsed)      // Order by items that we use the most often
                                    join function in this.functions                                          // Join with the functions available, so we actually get the data again
                                        on recent.FullName equals function.Type.FullName
                                    select function)                                                         // Select just the function
                                    .Take(numberOfRecentFunctions))
            {
                this.recentFunctions.Add(result);
            }
        }

        /// <summary>
        /// A missing file triggers defaults, while a file that fails to load is only logged,
        /// leaving history empty.
        /// </summary>
        private void LoadConfigFile()
        {
            if (IOFile.Exists(configFileUri))
            {
                try
                {
                    XmlInfoReader reader;
                    using (IOFileStream stream = new IOFileStream(configFileUri, IOFileMode.Open, IOFileAccess.Read, IOFileShare.Read))
                    {
                        // The whole file is read while the stream is open, so parsing can continue
                        // after it closes.
                        reader = new XmlInfoReader(stream);
                    }

                    Array days = (Array)reader.Load("dailyFunctionData", @namespace);
                    if (days != null) this.dailyFunctionData.AddRange(days.Cast<DailyFunctionData>());
                }
                catch (Exception ex)
                {
                    LogManager.Instance.GetCurrentClassLogger().Log(ex);
                }
            }
            else
            {
                LoadDefaultFunctions();
            }

            // Refresh just in case.
            Refresh();
        }

        // This runs if there is no config file for recent functions.
        private void LoadDefaultFunctions()
        {
            if (this.functions.Count == 0) throw new Exception("Functions have not been populated.");

            TimeSpan currentTime = DateTime.Now.TimeOfDay;
            for (int index = 0; index < defaultFunctionNames.Length; index++)
            {
                string defaultFunctionName = defaultFunctionNames[index];
                ItemDescriptor function = this.functions.FirstOrDefault(item => item.Name.Equals(defaultFunctionName));
                if (function == null) throw new Exception(string.Format("Cannot load default function [{0}];", defaultFunctionName));

                RegisterFunctionUsage(function);
                // Index matches list position only because defaults are registered on a brand-new,
                // empty day, one new name each time.
                this.dailyFunctionData[0].FunctionData[index].NumberOfTimesUsed = defaultFunctionTimesUsed;
                // Each default is one millisecond older than the one before it, so ties on count
                // keep the listed order.
                this.dailyFunctionData[0].FunctionData[index].LastTimeUsed = currentTime.Subtract(TimeSpan.FromMilliseconds(index));
            }
        }
    }
}
