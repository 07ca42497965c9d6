namespace SellaZo.CSVImporters
{
	using LINQtoCSV;

	using EvdaFen.Data;
	using EvdaFen.IO;

	using SellaZo.Models.DB;

	using UnityEngine;
	using System;
	using SellaZo.CSVImporters;

	/// <summary>
	/// The Event Notification Importer.
	/// </summary>
	public class EventNotificationImporter : CsvImporter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EventNotificationImporter"/> class.
		/// </summary>
		/// <param name="csvFilename">The csv filename.</param>
		public EventNotificationImporter(string csvFilename)
			: base(csvFilename)
		{
		}

		/// <summary>
		/// The import.
		/// </summary>
		public override void Import()
		{
			// Import
			var csvRecords = csvContext.Read<EventNotificationRecord>(this.CsvFilePath, csvFileDescription);
			foreach (var record in csvRecords)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
				{
					continue;
				}
				// Parsed with the current culture, so the same date text can read differently on
				// machines with different locale settings; unparseable text throws.
				DateTime eventDate = Convert.ToDateTime(record.EventDate);
				string eventText = record.EventText;
				EventNotification eventNotification = new EventNotification()
				{
					EventDate = eventDate,
					EventText = eventText,
				};
				eventNotification.Create();
			}
		}
	}
}
