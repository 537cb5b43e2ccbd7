namespace WeldaVio.GarveTec_API
{
	using System;
	using System.ServiceModel;

	/// <summary>
	/// WeldaVios intended usage
	/// </summary>
	[Serializable]
	public class Profile
	{
		public Profile()
		{
			// Create the nested objects up front so a new profile never holds null error types or
			// dictionaries.
			this.DefaultErrorTypes = new ErrorTypes();
			this.CustomErrorTypes = new ErrorTypes();
			this.Dictionaries = new AWDictionaries();
		}

		/// <summary>
		/// Gets or sets a value indicating whether word predictions are context independent
		/// </summary>
		public bool WordPredictionsContextIndependent;

		/// <summary>
		/// Gets or sets a value indicating whether word predictions readout is enabled
		/// </summary>
		public bool ReadWords;

		/// <summary>
		/// Gets or sets a value indicating whether to read out full sentences as they
		/// are typed
		/// </summary>
		public bool ReadSentences;

		/// <summary>
		/// Gets or sets a value indicating whether to stop reading words after a full
		/// sentence has been read
		/// </summary>
		public bool ReadStopAfterSentence;

		/// <summary>
		/// Gets or sets a value indicating whether Screen Reader is enabled (basics)
		/// </summary>
		public bool ScreenReader;

		/// <summary>
		/// Word prediction is on by default, while every read-aloud flag above starts off.
		/// </summary>
		public bool WordPredictions = true;

		public string WordPredictionsLanguage = "en-GB";

		public string ReaderVoice = "en_gb_amy";

		/// <summary>
		/// Held as text rather than a flag, so it can take values besides on and off.
		/// </summary>
		public string ReadLetters = "off";

		public int ProsodyRate = 100;

		public ErrorTypes DefaultErrorTypes;

		public ErrorTypes CustomErrorTypes; 

		public AWDictionaries Dictionaries;
	}
}
