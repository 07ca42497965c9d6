/*
 * Turns each CSV row marked for import into a YouCustomization, linked to an Item through asset or
 * JSON id maps built by earlier imports. Per row, Import(SQLiteConnection) resolves the item id,
 * makes the name unique, parses costs, dates and quest event, calls Create, then SetupTagging
 * copies color, feature and limited-edition tags onto the matching Item rows and saves them. Item,
 * FeatureTag and ColorTag tables are cached on the first Import call and read by SetupTagging, so
 * Import must run first. Results collect in ImportedYouCustomizations keyed by customization id;
 * the name and daily-date counters persist across calls.
 */
using LINQtoCSV;
using System.Collections.Generic;
using SellaZo.CSVImporters;
using EvdaFen.Data;
using SQLite;
using System.Linq;
using System;
using SellaZo.Models.DB;
using System.Xml.Serialization;
using Ionic.Zlib;

namespace SellaZo.CSVImporters
{
    /// <summary>
    /// Relies on the base class for csvContext, CsvFilePath and csvFileDescription, which Import
    /// uses to read the rows.
    /// </summary>
    public class YouCustomizationImporter : CsvImporter
    {
        private IDictionary<string, int> ImportedCharacters;
        private int characterId;
        private IDictionary<string, int> ImportedQuestEvent;
        private IDictionary<int, int> ImportedAssetId;
        private IDictionary<int, int> ImportedJsonId;

        public IDictionary<int, YouCustomization> ImportedYouCustomizations;

        /// <summary>
        /// The three maps come from earlier imports: quest event name to id, asset id to item id,
        /// and JSON id to item id; only the references are stored and this class only reads them.
        /// </summary>
        public YouCustomizationImporter(
            string csvFilename
          , IDictionary<string, int> importedQuestEvent
          , IDictionary<int, int> importedAssetId
          , IDictionary<int, int> importedJsonId
            )
            : base(csvFilename)
        {
            ImportedYouCustomizations = new Dictionary<int, YouCustomization>();
            ImportedQuestEvent = importedQuestEvent;
            ImportedAssetId = importedAssetId;
            ImportedJsonId = importedJsonId;
        }


		public override void Import()
		{
		
		}


        /// <summary>
        /// Logs only when both ids are exactly empty; a null id does not equal string.Empty, and
        /// the row is imported either way.
        /// </summary>
        private void Validate(YouCustomizationRecord record)
        {
            if (record.AssetId == string.Empty && record.JsonId == string.Empty)
            {
                UnityEngine.Debug.LogError(string.Format("Invalid AssetId or JsonId in YouCustomizationId = {0}", record.YouCustomizationId));
            }
        }

        /// <summary>
        /// Counts customizations per DailyLimitedDate across every Import call on this instance;
        /// rows without a date are not counted.
        /// </summary>
        public Dictionary<DateTime, int> DailyItemCount = new Dictionary<DateTime, int>();

        /// <summary>
        /// Holds every name already used, including suffixed ones; it is never cleared, so names
        /// stay unique across repeated Import calls.
        /// </summary>
        public Dictionary<string, int> nameList = new Dictionary<string, int>();

        /// <summary>
        /// Caches of the Item, FeatureTag and ColorTag tables, loaded once by Import and shared
        /// with SetupTagging; the tag caches are keyed by DisplayName, which CSV tag cells must
        /// match exactly, and ToDictionary throws if two tags share a display name.
        /// </summary>
        Dictionary<int, Item> _itemDict;
        Dictionary<string, FeatureTag> _featureTagDict;
        Dictionary<string, ColorTag> _colorTagDict;

        internal void Import(SQLiteConnection connection)
        {
            //Returns a collection of objects of records
            IEnumerable<YouCustomizationRecord> records = csvContext.Read<YouCustomizationRecord>(CsvFilePath, csvFileDescription);
            // Maps item id to the customization assigned to it in this call; it only serves to
            // warn when two customizations land on the same item and is discarded afterwards.
            Dictionary<int, YouCustomization> imported = new Dictionary<int, YouCustomization>();

            // Tables load only on the first call; later calls reuse this snapshot, which
            // SetupTagging keeps current by editing the cached Item objects before saving them.
            if (_itemDict == null)
            {
                _itemDict = connection.Table<Item>().ToDictionary(x => x.ItemId);
                _featureTagDict = connection.Table<FeatureTag>().ToDictionary(x => x.DisplayName);
                _colorTagDict = connection.Table<ColorTag>().ToDictionary(x => x.DisplayName);
            }

            // Suffix counter for duplicate names, restarting at zero on each call: three rows
            // named Hat become Hat, Hat_0 and Hat_1.
            int obfusNumber = 0;
            foreach (YouCustomizationRecord record in records)
            {
                //Import this object?
                if (record.Import == null || record.Import.ToUpper() != "Y")
                    continue;


                //Validate
                Validate(record);

                int itemId = 0;

                // AssetId wins over JsonId; TryGetValue leaves itemId at 0 when the id is not in
                // the map, and unless an Item has id 0 the later _itemDict lookup fails, so
                // tagging is skipped with a logged error.
                if (!string.IsNullOrEmpty(record.AssetId))
                {
                    ImportedAssetId.TryGetValue(ParseInt(record.AssetId), out itemId);
                }

                else if (record.JsonId != null)
                {
                    // An empty JsonId still reaches this branch, since only null is excluded.
                    ImportedJsonId.TryGetValue(ParseInt(record.JsonId), out itemId);
                }
                else {
                    UnityEngine.Debug.LogError("record.AssetId =" + record.AssetId + "record.JsonId =" + record.JsonId + " <-record.YouCustomizationId" + record.YouCustomizationId);
                }

                //Make the name unique
                string name = record.Name;
                if (!nameList.ContainsKey(name))
                {
                    nameList[name] = 1;
                }
                else
                {
                    UnityEngine.Debug.LogError("name contain!!! " + name);
                    name = name + "_" + obfusNumber;
                    obfusNumber++;
                    nameList[name] = 1;
                }

                //Create a record
                YouCustomization item = new YouCustomization()
                {
                    YouCustomizationId = ParseInt(record.YouCustomizationId),
                    ItemId = itemId,
                    MinVipLevel = ParseInt(record.MinVipLevel),
                    UnlockLevel = ParseInt(record.UnlockLevel),
                    CoinCost = ParseInt(record.CoinCost),
                    GemCost = ParseInt(record.GemCost),
                    Name = name,
                    IsHidden = ParseInt(record.IsHidden) > 0,
                    TattooUILabel = !string.IsNullOrEmpty(record.TattooUILabel) ? record.TattooUILabel : string.Empty,
                    DailyLimitedDate = string.IsNullOrEmpty(record.DailyLimitedTime) ? DateTime.MinValue : Convert.ToDateTime(record.DailyLimitedTime)
                };

                // DateTime.MinValue marks a row without a daily date; Convert.ToDateTime above
                // uses the current culture and throws on unparsable text, outside any try, which
                // ends the import.
                if (item.DailyLimitedDate != DateTime.MinValue)
                {
                    // The first row for a date adds 1 and each later one increments, so two rows
                    // dated the same day leave a count of 2.
                    if (DailyItemCount.ContainsKey(item.DailyLimitedDate))
                    {
                        var count = DailyItemCount[ item.DailyLimitedDate];
                        DailyItemCount[item.DailyLimitedDate] = ++count;
                    }
                    else
                    {
                        DailyItemCount.Add(item.DailyLimitedDate, 1);
                    }

                }

                //Parse and set quest event
                string questEventName = string.IsNullOrEmpty(record.QuestEvent) ? null : record.QuestEvent.Trim();
                
                // Names are trimmed before lookup; an unknown name falls back to 0 and is logged
                // through LogException, which records the exception without stopping the import.
                if (!string.IsNullOrEmpty(questEventName))
                {
                    item.QuestEventId = (ImportedQuestEvent.ContainsKey(questEventName)) ?  ImportedQuestEvent[questEventName] : 0;
                        
                    if( item.QuestEventId == 0 ){
                        UnityEngine.Debug.LogException(new Exception( string.Format( "YouCustomization id {0}, questEventName: {1} not Found, Please double check!", item.YouCustomizationId, questEventName))); 
                    }
                }
                else
                {
                    item.QuestEventId = 0;
                }
                    

                //Save
                item.Create();
                
                //If this customization has the same appLibrary3DAsset with other item
                //add the same property to the assets;
                try
                {
                    // Create has already run, so the customization is written even if this lookup
                    // throws; an itemId missing from _itemDict raises KeyNotFoundException, which
                    // the catch below logs.
                    var customizationItem = _itemDict[itemId];

                    // A positive AppLibrary3DAssetId lets other items share one 3D asset; each of
                    // them, including this one, gets the row's tags and is mapped to this
                    // customization, so items 10, 11 and 12 sharing asset 5 are all tagged.
                    if (customizationItem.AppLibrary3DAssetId > 0)
                    {
                        foreach (var item1 in _itemDict.Values.Where(x => x.AppLibrary3DAssetId == customizationItem.AppLibrary3DAssetId))
                        {
                            // itemId is overwritten here, so the catch message reports the last
                            // item visited rather than the one resolved from the ids.
                            itemId = item1.ItemId;

                            SetupTagging(connection, record, itemId);

                            if (!imported.ContainsKey(itemId))
                            {
                                imported.Add(itemId, item);
                            }
                            else
                            {
                                UnityEngine.Debug.LogWarning("You Customization Duplicate ItemId [" + itemId + "] found, YouCustomizationIds: " + item.YouCustomizationId + " and " + imported[itemId].YouCustomizationId);
                            }
                        }
                    }
                    else
                    {
                        SetupTagging(connection, record, itemId);

                        if (!imported.ContainsKey(itemId))
                        {
                            imported.Add(itemId, item);
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarning("You Customization Duplicate ItemId [" + itemId + "] found, YouCustomizationIds: " + item.YouCustomizationId + " and " + imported[itemId].YouCustomizationId);
                        }
                    }
                   
                }
                catch (Exception exp)
                {
                    UnityEngine.Debug.LogError("Item id: " + itemId +" AssetId:" + record.AssetId + " JsonId:" + record.JsonId + " have Exception");
                    UnityEngine.Debug.LogException(exp);
                }
              
                // Runs whether or not tagging succeeded; Add throws on a repeated
                // YouCustomizationId, outside the try, which ends the import.
                ImportedYouCustomizations.Add(item.YouCustomizationId, item);
            }

        }

        /// <summary>
        /// Copies the record's tags onto the cached Item for itemId and saves it; the _itemDict
        /// lookup sits outside the try, so an unknown itemId throws to the caller, where Import
        /// catches it.
        /// </summary>
        public void SetupTagging(SQLite.SQLiteConnection connection, YouCustomizationRecord record, int itemId)
        {

            var asset = _itemDict[itemId];

            // Any failed lookup below jumps to the catch, leaving later tags unassigned and Save
            // not reached, though tags already set stay on the cached Item.
            try
            {
                // Only null cells are skipped; a non-null color must equal a ColorTag display name
                // exactly or the indexer throws.
                if (record.Color1 != null)
                {
                    asset.ColorTagId1 = _colorTagDict[record.Color1].ColorTagId;
                }

                if (record.Color2 != null)
                {
                    asset.ColorTagId2 = _colorTagDict[record.Color2].ColorTagId;
                }

                if (record.Color3 != null)
                {
                    asset.ColorTagId3 = _colorTagDict[record.Color3].ColorTagId;
                }

                if (record.Feature1 != null)
                {
                    // The missing tag is logged first, then the indexer below still throws, so the
                    // log names the tag and the exception ends the rest of this row's tagging.
                    if (!_featureTagDict.ContainsKey(record.Feature1))
                    {
                        UnityEngine.Debug.LogError(string.Format("item id :{0}, tag{1}", itemId, record.Feature1));
                    }

                    asset.FeatureTagId1 = _featureTagDict[record.Feature1].FeatureTagId;
                }

                if (record.Feature2 != null)
                {
                    if (!_featureTagDict.ContainsKey(record.Feature2))
                    {
                        UnityEngine.Debug.LogError(string.Format("item id :{0}, tag{1}", itemId, record.Feature2));
                    }

                    asset.FeatureTagId2 = _featureTagDict[record.Feature2].FeatureTagId;
                }

                if (record.Feature3 != null)
                {
                    if (!_featureTagDict.ContainsKey(record.Feature3))
                    {
                        UnityEngine.Debug.LogError(string.Format("item id :{0}, tag{1}", itemId, record.Feature3));
                    }

                    asset.FeatureTagId3 = _featureTagDict[record.Feature3].FeatureTagId;
                }

                if (record.Feature4 != null)
                {
                    if (!_featureTagDict.ContainsKey(record.Feature4))
                    {
                        UnityEngine.Debug.LogError(string.Format("item id :{0}, tag{1}", itemId, record.Feature4));
                    }
                    asset.FeatureTagId4 = _featureTagDict[record.Feature4].FeatureTagId;
                }

                if (record.Feature5 != null)
                {
                    if (!_featureTagDict.ContainsKey(record.Feature5))
                    {
                        UnityEngine.Debug.LogError(string.Format("item id :{0}, tag{1}", itemId, record.Feature5));
                    }
                    asset.FeatureTagId5 = _featureTagDict[record.Feature5].FeatureTagId;
                }

                if (record.Feature6 != null)
                {
                    if (!_featureTagDict.ContainsKey(record.Feature6))
                    {
                        UnityEngine.Debug.LogError(string.Format("item id :{0}, tag{1}", itemId, record.Feature6));
                    }
                    asset.FeatureTagId6 = _featureTagDict[record.Feature6].FeatureTagId;
                }

                // The match is exact and case-sensitive, and the flag is only ever set, so an item
                // marked by an earlier row stays marked.
                if (record.Purpose != null && record.Purpose.Equals("Limited-Edition"))
                {
                    asset.IsLimitedBrandItem = true;
                }
                    
                // Saves the same Item instance held in _itemDict, so later lookups in this
                // importer see the new tags.
                asset.Save();

            }
            catch(Exception ex)
            {
                UnityEngine.Debug.LogError("YouCustomizationId " + record.YouCustomizationId + "have Exception" );
                UnityEngine.Debug.LogException(ex);
            }
           
        }
    }
}
