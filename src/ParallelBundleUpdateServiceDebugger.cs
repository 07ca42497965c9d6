/*
 * A Unity component that copies the state of a ParallelBundleUpdateService into public fields each
 * time UpdateProgressState runs, so the Inspector can show it. Thread pool counts are read first
 * and do not depend on the service. The general and setup progress is copied on every pass. The
 * stream, extraction and queue sections run only when their Track flags are set. Tag progress is
 * gathered when the inherited Tag holds a comma-separated tag list. With no service, most fields
 * are reset to idle defaults.
 */
using UnityEngine;
using System.Collections.Generic;
using EvdaFen.WebService;
using System.Linq;
using Amib.Threading;

public class ParallelBundleUpdateServiceDebugger : BundleUpdateServiceDebugger<ParallelBundleUpdateService> {

    // Debug Settings
    //
    public bool TrackDownloadStreams = false;
    /// <summary>
    /// Enables the extraction section, which copies the extraction manager's queue into an array on
    /// each pass.
    /// </summary>
    public bool TrackExtractionManager = false;
    /// <summary>
    /// When set, the whole bundle queue is copied into an array on every pass.
    /// </summary>
    public bool TrackBundleQueue = false;
    /// <summary>
    /// Selects which SmartThreadPool the thread counts below are read from.
    /// </summary>
    public ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel ThreadChannel = ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.General;

    // General Info
    //
    public bool IsStarted = false;
    public bool IsSetupComplete = false;
    public bool IsCheckComplete = false;
    public string[] ActivatedBundleTypes;

    /// <summary>
    /// The value -1 stays in these counts until the thread manager is instantiated.
    /// </summary>
    public int MaxThreads = -1;
    public int MinThreads = -1;
    public int ActiveThreads = -1;
    public int InUseThreads = -1;

    public BundleFileInfo[] BundlesQueue;

    // Setup Progress
    //
    public float SetupProgress;

    public float NewCheckForUpdateProgress;
    public float InitialDownloadProgress;
    public float InitialBundleProgress;
    public float UpdatedBundleProgress;

    public ProgressState SetupState = ProgressState.Idle;
    public ProgressState CheckForUpdateState = ProgressState.Idle;
    public ProgressState InitialDownloadState = ProgressState.Idle;
    public ProgressState InitialBundleState = ProgressState.Idle;
    public ProgressState UpdatedBundleState = ProgressState.Idle;

    public string[] InitialDownloadFilesProgress;
    public string[] InitialBundleFilesProgress;
    public string[] UpdatedBundleFilesProgress;


    // Download Stream Progress
    //
    public ProgressState PrimaryDownloadStreamState;
    public bool PrimaryDownloadStreamActive;
    public BundleFileInfo PrimaryBundleFile;
    public BundleFileDownloadProgress PrimaryFileDownloadProgress;
    public float PrimaryProgress;

    public ProgressState SecondaryDownloadStreamState;
    public bool SecondaryDownloadStreamActive;
    public BundleFileInfo SecondaryBundleFile;
    public BundleFileDownloadProgress SecondaryFileDownloadProgress;
    public float SecondaryProgress;

    // Extraction Manager Progress
    //
    public ProgressState ExtractionState;
    public bool ExtractionManagerActive;
    public int ExtractionQueueSize;
    public BundleFileInfo[] ExtractionQueue;
    public BundleFileDownloadProgress ExtractingFileDownloadProgress;
    public float ExtractingProgress;

    // Download Tags Progress
    //
    public float BundleTagsProgress;
    public BundleDownloadProgress BundleDownloadProgress;
    public BundleFileDownloadProgress[] BundleTagsDownloadProgresses;



    // Override Methods
    //
    protected override void UpdateProgressState() {
    
        // The pool counts are read before the service null check, so they refresh even when no
        // service is assigned. Once read, they keep their last values.
        if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {

            SmartThreadPool pool = ParallelBundleUpdateServiceThreadManager.GetSmartThreadPool(ThreadChannel);

            MaxThreads = pool.MaxThreads;
            MinThreads = pool.MinThreads;
            ActiveThreads = pool.ActiveThreads;
            InUseThreads = pool.InUseThreads;
        }

        base.UpdateProgressState();
        // The property is read once into a local, so the service null check and the reads below
        // refer to the same object.
        ParallelBundleUpdateService bundleUpdateService = BundleUpdateService;

        if (bundleUpdateService != null) {

            // General Info
            //
            IsSetupComplete = bundleUpdateService.IsSetupComplete;
            IsCheckComplete = bundleUpdateService.IsCheckForUpdateComplete;
            IsStarted = bundleUpdateService.IsStarted;
            // Copying into a new array gives the Inspector a snapshot instead of the live
            // collection.
            ActivatedBundleTypes = new List<string>(bundleUpdateService.ActivatedBundleTypes).ToArray();

            if (TrackBundleQueue) {
                // With the flag off, BundlesQueue is not cleared and keeps its last snapshot.
                BundlesQueue = bundleUpdateService.GetQueuedBundleFiles().ToArray();
            }

            // Setup Progress
            //
            SetupProgress = bundleUpdateService.GetSetupProgress().Progress;

            NewCheckForUpdateProgress = bundleUpdateService.GetCheckForUpdateProgress().Progress;
            InitialDownloadProgress = bundleUpdateService.GetInitialDownloadProgress().Progress;
            InitialBundleProgress = bundleUpdateService.GetInitialBundleProgress().Progress;
            UpdatedBundleProgress = bundleUpdateService.GetUpdatedBundleProgress().Progress;

            SetupState = bundleUpdateService.GetSetupProgress().State;
            CheckForUpdateState = bundleUpdateService.GetCheckForUpdateProgress().State;
            InitialDownloadState = bundleUpdateService.GetInitialDownloadProgress().State;
            InitialBundleState = bundleUpdateService.GetInitialBundleProgress().State;
            UpdatedBundleState = bundleUpdateService.GetUpdatedBundleProgress().State;


            // Each file name is resolved through the progress manager's GetOrCreate and shown as
            // the ToString of the result. This gives one readable line per file.
            InitialDownloadFilesProgress = bundleUpdateService.GetInitialDownloadProgress().GetBundleFileNames().Select(filename => bundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(filename)
                                                                                                                        .ToString()).ToArray();

            InitialBundleFilesProgress = bundleUpdateService.GetInitialBundleProgress().GetBundleFileNames().Select(filename => bundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(filename)
                                                                                                                     .ToString()).ToArray();

            UpdatedBundleFilesProgress = bundleUpdateService.GetUpdatedBundleProgress().GetBundleFileNames().Select(filename => bundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(filename)
                                                                                                                     .ToString()).ToArray();



            // Track Stream Progress
            //
            if (TrackDownloadStreams) {

                // Get the progress of downloading the bundle
                if (bundleUpdateService.PrimaryDownloadStream != null) {

                    PrimaryDownloadStreamState = bundleUpdateService.PrimaryDownloadStream.State;
                    PrimaryDownloadStreamActive = bundleUpdateService.PrimaryDownloadStream.IsActivated;
                    PrimaryBundleFile = bundleUpdateService.PrimaryDownloadStream.CurrentBundleFile;

                    if (PrimaryBundleFile != null) {

                        PrimaryFileDownloadProgress = bundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(PrimaryBundleFile);

                        // A null lookup result shows as zero progress, while the file itself is
                        // still displayed.
                        if (PrimaryFileDownloadProgress != null) {
                            PrimaryProgress = PrimaryFileDownloadProgress.Progress;
                        }
                        else {
                            PrimaryProgress = 0;
                        }
                    }
                    else {
                        PrimaryFileDownloadProgress = null;
                        PrimaryProgress = 0;
                    }
                }
                else {
                    PrimaryDownloadStreamState = ProgressState.Idle;
                    PrimaryDownloadStreamActive = false;
                    PrimaryBundleFile = null;
                    PrimaryFileDownloadProgress = null;
                    PrimaryProgress = 0;
                }

                // Mirrors the primary-stream logic for the secondary stream.
                if (bundleUpdateService.SecondaryDownloadStream != null) {

                    SecondaryDownloadStreamState = bundleUpdateService.SecondaryDownloadStream.State;
                    SecondaryDownloadStreamActive = bundleUpdateService.SecondaryDownloadStream.IsActivated;
                    SecondaryBundleFile = bundleUpdateService.SecondaryDownloadStream.CurrentBundleFile;

                    if (SecondaryBundleFile != null) {

                        SecondaryFileDownloadProgress = bundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(SecondaryBundleFile);

                        if (SecondaryFileDownloadProgress != null) {
                            SecondaryProgress = SecondaryFileDownloadProgress.Progress;
                        }
                        else {
                            SecondaryProgress = 0;
                        }
                    }
                    else {
                        SecondaryFileDownloadProgress = null;
                        SecondaryProgress = 0;
                    }
                }
                else {
                    SecondaryDownloadStreamState = ProgressState.Idle;
                    SecondaryDownloadStreamActive = false;
                    SecondaryBundleFile = null;
                    SecondaryFileDownloadProgress = null;
                    SecondaryProgress = 0;
                }
            }

            // Track Extraction Progress
            //
            if (TrackExtractionManager) {

                // This section reads through the BundleUpdateService property rather than the
                // local captured above.
                if (BundleUpdateService.UseExtractionManager) {

                    ExtractionManagerActive = true;

                    BundleFileDownloadProgress[] processingProgress = BundleUpdateService.BundleFileExtractionManager.ProcessingBundleProgress;

                    ExtractionQueue = BundleUpdateService.BundleFileExtractionManager.BundleFileExtractionTasks.Select(t => t.BundleFileInfo).ToArray();
                    ExtractionQueueSize = ExtractionQueue.Length;

                    // Only the first bundle being processed is shown. Its ExtractProgress is used
                    // here, not its download Progress.
                    if (processingProgress.Length > 0) {

                        BundleFileDownloadProgress progress = processingProgress[0];

                        ExtractionState = progress.State;
                        ExtractingFileDownloadProgress = progress;
                        ExtractingProgress = progress.ExtractProgress;
                    }
                    else {
                        ExtractionState = ProgressState.Idle;
                        ExtractingFileDownloadProgress = null;
                        ExtractingProgress = 0;
                    }
                }
                else {
                    ExtractionManagerActive = false;
                    ExtractionQueueSize = 0;
                    ExtractionState = ProgressState.Idle;
                    ExtractingFileDownloadProgress = null;
                    ExtractingProgress = 0;
                }
            }

            // Track bundle donwload progress
            if (!string.IsNullOrEmpty(Tag)) {

                // Split does not trim, so "level, common" yields "level" and " common". The second
                // tag keeps its leading space and will not equal "common".
                List<string> tags = new List<string>(Tag.Split(','));

                if (tags.Count > 0) {

                    // A request is looked up only when ContainsTags accepts the tags against all
                    // tags the service knows. Otherwise the tag fields are cleared.
                    if (BundleFileInfo.ContainsTags(bundleUpdateService.GetAllTags(), tags, 1)) {

                        // Keyed by the service and the tag list, so the same tags on later passes
                        // go back to the manager rather than building a request here.
                        BundleDownloadRequest bundleDownloadRequest = bundleUpdateService.BundleDownloadRequestManager.GetOrCreate(bundleUpdateService, tags);

                        BundleDownloadProgress = bundleDownloadRequest.GetProgress();
                        BundleTagsProgress = BundleDownloadProgress.Progress;

                        List<BundleFileDownloadProgress> fileDownloadProgressList = BundleDownloadProgress.GetBundleFileDownloadProgress();

                        // Copied into a fresh array so the Inspector does not hold the progress
                        // object's own list.
                        BundleTagsDownloadProgresses = new BundleFileDownloadProgress[fileDownloadProgressList.Count];
                        fileDownloadProgressList.CopyTo(BundleTagsDownloadProgresses);
                    }
                    else {
                        BundleTagsProgress = 0;
                        BundleDownloadProgress = null;
                        BundleTagsDownloadProgresses = null;
                    }
                }
                else {
                    BundleTagsProgress = 0;
                    BundleDownloadProgress = null;
                    BundleTagsDownloadProgresses = null;
                }
            }
            else {
                BundleTagsProgress = 0;
                BundleDownloadProgress = null;
                BundleTagsDownloadProgresses = null;
            }
        }
        else {

            // General Info
            //
            IsSetupComplete = false;
            // Without a service, the general, setup, stream and tag fields go back to their
            // defaults. The extraction fields and the two stream progress floats are not touched
            // in this branch.
            IsCheckComplete = false;
            IsStarted = false;
            ActivatedBundleTypes = null;
            BundlesQueue = null;

            // Setup Progress
            //
            SetupProgress = 0;
            NewCheckForUpdateProgress = 0;
            InitialDownloadProgress = 0;
            InitialBundleProgress = 0;
            UpdatedBundleProgress = 0;
            SetupState = ProgressState.Idle;
            CheckForUpdateState = ProgressState.Idle;
            InitialDownloadState = ProgressState.Idle;
            InitialBundleState = ProgressState.Idle;
            UpdatedBundleState = ProgressState.Idle;

            // Download Stream Progress
            //
            PrimaryDownloadStreamState = ProgressState.Idle;
            PrimaryDownloadStreamActive = false;
            PrimaryBundleFile = null;
            PrimaryFileDownloadProgress = null;

            SecondaryDownloadStreamState = ProgressState.Idle;
            SecondaryDownloadStreamActive = false;
            SecondaryBundleFile = null;
            SecondaryFileDownloadProgress = null;

            // Download Tags Progress
            //
            BundleTagsProgress = 0;
            BundleDownloadProgress = null;
            BundleTagsDownloadProgresses = null;
        }
    }
}
