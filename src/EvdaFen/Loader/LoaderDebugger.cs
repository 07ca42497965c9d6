namespace EvdaFen.Loader
{
	/// <summary>
	/// Switches that make the loaders fail on purpose, to try their error paths; all off.
	/// </summary>
	public class LoaderDebugger
	{
		private static LoaderDebugger currentSettings = new LoaderDebugger();

		public static LoaderDebugger CurrentSettings
		{
			get { return currentSettings; }
			set { currentSettings = value ?? new LoaderDebugger(); }
		}

		public bool SimulateWWWError;
		public bool SimulateCreateAssetError;
	}
}
