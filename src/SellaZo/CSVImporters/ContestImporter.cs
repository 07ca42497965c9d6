/*
 * Builds Contest entities from contest requirement rows in the CSV, using an open SQLite
 * connection to look up reward items. Import(connection) first loads the Product, YouCustomization
 * and Item tables. Then, for each row marked Y, it maps the type, converts start and end times to
 * seconds since the Unix epoch and resolves the reward item. It fills the remaining fields with a
 * mix of parsed columns and fixed values. An exception inside a row is logged and the loop moves
 * on to the next row. The stopwatch helpers give named timers for measuring these steps.
 */
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Data;
using SellaZo.Models.DB;
using SQLite;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SellaZo.CSVImporters
{
    public class ContestImporter : CsvImporter
    {
        Dictionary<string, Product> productDictionary;
        Dictionary<string, YouCustomization> youDictionary;
        List<Item> itemDictionary;
        SQLiteConnection Connection;

        /// <summary>
        /// Unix epoch in UTC; subtracting it from a DateTime gives the elapsed span that is stored
        /// as StartTimestamp and EndTimestamp.
        /// </summary>
        private DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Named stopwatches shared by StartProfile, LogProfile and EndProfile.
        /// </summary>
        public Dictionary<string, Stopwatch> sws = new Dictionary<string, Stopwatch>();

        public ContestImporter(string csvFilename) : base(csvFilename)
        {
        }

        /// <summary>
        /// StartNew already runs the new stopwatch. For a known tag, that new stopwatch is
        /// discarded and the stored one is reset and restarted instead, so timing restarts from
        /// zero either way.
        /// </summary>
        public void StartProfile(string tag)
        {
            Stopwatch sw = Stopwatch.StartNew();
            if (!sws.ContainsKey(tag))
            {
                sws.Add(tag, sw);
                sw.Start();
            }
            else
            {
                sws[tag].Reset();
                sws[tag].Start();
            }
        }

        /// <summary>
        /// Logs the running total without stopping the timer; unknown tags are ignored.
        /// </summary>
        public void LogProfile(string tag, string checkPointName)
        {
            if (sws.ContainsKey(tag))
            {
                Debug.Log(tag + " Time: " + sws[tag].Elapsed.TotalMilliseconds + "ms at checkPoint: " + checkPointName);
            }
        }

        /// <summary>
        /// Stopping keeps the elapsed value, so a later LogProfile for this tag repeats the same
        /// time until StartProfile resets it.
        /// </summary>
        public void EndProfile(string tag)
        {
            if (sws.ContainsKey(tag))
            {
                Debug.Log(tag + " Time: " + sws[tag].Elapsed.TotalMilliseconds + "ms");
                sws[tag].Stop();
            }
        }

        public void Import(SQLiteConnection connection)
        {
            Connection = connection;
            // ToDictionary throws on a repeated Name. These loads sit outside the per-row try, so
            // such a failure ends the whole import before any contest is created.
            productDictionary = Connection.Table<Product>().ToDictionary(x => x.Name);
            youDictionary = Connection.Table<YouCustomization>().ToDictionary(x => x.Name);
            // Kept as a list and searched by _getItemIDwithProductOrYouCust, which therefore works
            // only after this assignment.
            itemDictionary = Connection.Table<Item>().ToList();

            // get all ContestReqirementRecord using ContestReqirementRecord as model ,
            // and wrapped into a list

            var reqRecords = csvContext.Read<ContestReqirementRecord>(CsvFilePath, csvFileDescription).ToList();

            // loop through all required records

            foreach (var reqRecord in reqRecords)
            {
                // only record with Y can be import
                if (reqRecord.Import == null || reqRecord.Import.ToUpper() != "Y")
                    continue;

                // Declared outside the try so the catch can still log its ContestId.
                var contest = new Contest();
                contest.ContestId = ParseInt(reqRecord.ContestId);

                try
                {
                    // Any other ContestType matches no case and leaves ContestType and FashionBgId
                    // at their defaults.
                    switch (reqRecord.ContestType)
                    {
                        case "Fashion":
                            contest.ContestType = "sn_fashion";
                            // if it's a fashion/makeup/daily contest ,  contest id  will be fashionBgId
                            contest.FashionBgId = ParseInt(reqRecord.ContestId);

                            break;

                        case "Boutique":
                            contest.ContestType = "sn_boutique";
                            // if it's boutique contest fashionBgId needs to be 0
                            contest.FashionBgId = 0;
                            break;

                        case "Makeup":
                            contest.ContestType = "sn_makeup";
                            // if it's a fashion/makeup/daily contest ,  contest id  will be fashionBgId
                            contest.FashionBgId = ParseInt(reqRecord.ContestId);
                            break;

                        case "Daily":
                            contest.ContestType = "sn_daily";
                            // if it's a fashion/makeup/daily contest ,  contest id  will be fashionBgId
                            contest.FashionBgId = ParseInt(reqRecord.ContestId);
                            break;
                    }

                    contest.Classification = reqRecord.Classification;

                    // The id check below uses int.Parse, so a non-numeric ContestId throws, and
                    // the catch logs the row and skips it.
                    TimeSpan startTimeStamp;
                    TimeSpan endTimeStamp;

                    // get start and end time using global epoch date - time and convert them into 
                    // second for client to get

                    if (int.Parse(reqRecord.ContestId) <= 20747)
                    {
                    	// times of contests with id <= 20747 are local times
                    	// so they need to be converted into UTC
                        DateTime startTime = Convert.ToDateTime(reqRecord.StartTime);
                        // Convert.ToDateTime yields a time of unspecified kind, which
                        // ToUniversalTime treats as local; the subtraction from Epoch then ignores
                        // the kinds of both values.
                        startTimeStamp = startTime.ToUniversalTime() - Epoch;

                        DateTime endTime = Convert.ToDateTime(reqRecord.EndTime);
                        endTimeStamp = endTime.ToUniversalTime() - Epoch;
                    }
                    else
                    {
                    	// times of contests with id > 20747 are already UTC
                        startTimeStamp = Convert.ToDateTime(reqRecord.StartTime) - Epoch;
                        // Here the parsed time is subtracted directly, so its clock value is taken
                        // as UTC.
                        endTimeStamp = Convert.ToDateTime(reqRecord.EndTime) - Epoch;
                    }

                    // get current second since 1970 to keep track time

                    TimeSpan currentTime = DateTime.UtcNow - Epoch;
                    

                    // check if the RewardParticipantType is "Coins"

                    if (reqRecord.RewardParticipantType.ToLower().Equals("coins"))
                    {
                        // Only "coins", in any case, is mapped; any other value leaves
                        // RewardParticipantType unset, and a null column throws on ToLower,
                        // skipping the row.
                        contest.RewardParticipantType = "coin";
                    }

                    // check if the RewardGoodType is "Gems"
                    if (reqRecord.RewardGoodType.ToLower().Equals("gems"))
                    {
                        // Likewise, only "gems" sets RewardGoodType.
                        contest.RewardGoodType = "gem";
                    }

                    contest.RewardGreatType = "item";

                    contest.Title = reqRecord.Title;
                    contest.Detail = reqRecord.Detail;
                    contest.StartTime = Convert.ToDateTime(reqRecord.StartTime);
                    contest.EndTime = Convert.ToDateTime(reqRecord.EndTime);
                    // The cast truncates fractional seconds, so a span of 90.7 seconds is stored
                    // as 90.
                    contest.StartTimestamp = (int)startTimeStamp.TotalSeconds;
                    contest.EndTimestamp = (int)endTimeStamp.TotalSeconds;
                    contest.MaxVoting = ParseInt(reqRecord.MaxVoting);
                    contest.MaxVotingPerPlayer = ParseInt(reqRecord.MaxVotingPerPlayer);
                    contest.AlreadyVoted = 0;
                    contest.RewardParticipantValue = ParseInt(reqRecord.RewardParticipantValue);
                    contest.RewardGoodValue = ParseInt(reqRecord.RewardGoodValue);
                    int ItemID = 0;
                    // RewardGreatValue is read as an asset library id, not an item id, and is
                    // replaced by the matching item id below.
                    _getItemIDwithProductOrYouCust(int.Parse(reqRecord.RewardGreatValue), out ItemID);
                    // A missing item is only logged; the contest is still created with
                    // RewardGreatValue 0.
                    if (ItemID == 0)
                    {
                        Debug.LogError(string.Format("contest id :{0} item display name:{1} , itemid : {2}", reqRecord.ContestId, reqRecord.RewardGreatValue, ItemID));
                    }

                    // An empty or inverted time range is likewise logged but not rejected.
                    if (contest.StartTimestamp >= contest.EndTimestamp)
                    {
                        Debug.LogError(string.Format("contest id:{0} has Start time >= End time // Start: {1} TO End: {2}", reqRecord.ContestId, reqRecord.StartTime, reqRecord.EndTime));
                    }
                    contest.RewardGreatValue = ItemID;
                    // Percent columns drop their % sign before parsing, so "25%" becomes 25.
                    contest.ParticipantResultPercent = ParseInt(RemovePercent(reqRecord.ParticipantResultPercent));
                    contest.GoodResultPercent = ParseInt(RemovePercent(reqRecord.GoodResultPercent));
                    contest.GreatResultPercent = ParseInt(RemovePercent(reqRecord.GreatResultPercent));
                    contest.TopLowValue = ParseInt(reqRecord.TopLowValue);
                    contest.TopMidValue = ParseInt(reqRecord.TopMidValue);
                    contest.TopHighValue = ParseInt(reqRecord.TopHighValue);
                    contest.TopLowGems = ParseInt(reqRecord.TopLowGems);
                    contest.TopMidGems = ParseInt(reqRecord.TopMidGems);
                    contest.TopHighGems = ParseInt(reqRecord.TopHighGems);
					// TableName, BasePercent, RewardKey, RewardCoins and, further down, Brand are
					// fixed values, not CSV columns.
					contest.TableName = "NULL";
					contest.BasePercent = 50;
					contest.ReqKey = ParseInt(reqRecord.ReqKey);
					contest.RewardKey = 1;
					contest.RewardCoins = 120;
					contest.UnlockCoins = ParseInt(reqRecord.UnlockCoins);
					contest.UnlockGems = ParseInt(reqRecord.UnlockGems);
					contest.RewardItemName = reqRecord.RewardItemName;
					contest.UnlockLevel = ParseInt(reqRecord.UnlockLevel);
					// MoodboardBgId reuses the contest id for every contest type.
					contest.MoodboardBgId = ParseInt(reqRecord.ContestId);
                    contest.RewardItemBg = reqRecord.RewardItemBg;
                    contest.OptionalZoomLevel = ParseInt(reqRecord.OptionalZoomLevel);
                    contest.OptionalRotateAngle = ParseInt(reqRecord.OptionalRotateAngle);
                    contest.MaxVoteLevel = ParseInt(reqRecord.MaxVoteLevel);
                    contest.MaxLevel = ParseInt(reqRecord.MaxLevel);
                    contest.Brand = "evdafen";
                    contest.Create();
                }
                catch (Exception e)
                {
                    // This catch covers every failure in the row, from parsing to Create, and the
                    // loop continues with the next row.
                    Debug.LogError("contest: " + contest.ContestId);
                    Debug.LogError(e);
                }
            }
        }

        public override void Import()
        {
            var requirements = csvContext.Read<ContestReqirementRecord>(CsvFilePath, csvFileDescription);

            foreach (var requirement in requirements)
            {
            }
        }
        /// <summary>
        /// Returns 0 when no item matches. For example, items 12 and 30 that both have asset id 5
        /// give 30.
        /// </summary>
        void _getItemIDwithProductOrYouCust(int assetLibraryId , out int itemId)
        {
        	// Items that have the matching asset library ID, sorted by item ID descending

   			List<Item> IDs = itemDictionary.Where(x => x.AppLibrary3DAssetId == assetLibraryId).OrderByDescending(x => x.ItemId).ToList();

	   		if (IDs.Count() > 0)
	   		{
	   			// the first item has the greatest item ID
	   			itemId =  IDs[0].ItemId;
	   		}
            else
	   		{
                itemId = 0;
	   		}
        }

        /// <summary>
        /// Strips every % character, so "12.5%" gives "12.5". Null input makes Regex.Replace throw
        /// ArgumentNullException, which the caller's catch logs.
        /// </summary>
        string RemovePercent(string context)
        {
            return Regex.Replace(context, @"[%]", string.Empty);
        }
    }
}
