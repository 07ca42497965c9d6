/*
 * Creates one StatisticsCollector for the current application details and shares it three ways: as
 * the crash reporter's statistic logger, as a registered Mvx singleton, and as the sole event
 * logger and statistics collectable given to a newly registered StatisticsService. The collector
 * is then returned to the caller.
 */
using System.Collections.Generic;
using EvdaFen.Diagnostics;
using EvdaFen;
using Cirrious.CrossCore;
using SellaZo;
using SellaZo.Services;

public partial class AppDelegate {
	private static StatisticsCollector RegisterStatisticsService() {
		List<IEventLoggable> eventLoggables = new List<IEventLoggable>();
		List<IStatisticsCollectable> statisticsCollectables = new List<IStatisticsCollectable>();
		
		StatisticsCollector statisticsCollector = new StatisticsCollector(ApplicationDetails.CurrentDetails);
		EvdaFenCrashReporter.Instance.StatisticLogger = statisticsCollector;
		Mvx.RegisterSingleton<StatisticsCollector>(statisticsCollector);
		eventLoggables.Add(statisticsCollector);
		statisticsCollectables.Add(statisticsCollector);

        string key = EvdaFenApplicationDetails.CurrentDetails.FlurryInfo.AppKey;
        if (!string.IsNullOrEmpty(key)) {
        }

		Mvx.RegisterSingleton<StatisticsService>(new StatisticsService(statisticsCollectables, eventLoggables,null));
		
		return statisticsCollector;
	}
}
