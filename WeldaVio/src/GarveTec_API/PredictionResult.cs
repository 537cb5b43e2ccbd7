/*
 * Pairs text with its final word and two prediction lists, dictionary and speech model, which stay
 * empty unless the second constructor supplies them.
 */
namespace WeldaVio.GarveTec_API
{

	using System;
	using System.Text.RegularExpressions;
	using System.Collections.Generic;
	using System.ServiceModel;
	using System.Linq;

	public class PredictionResult
	{
		public string Text { get; set; }
		public string LastWord { get; private set; }
		public List<string> DictionaryPredictions { get; private set; }
		public List<Prediction> SpeechModelPredictions { get; private set; }

		public PredictionResult(string text)
		{
			this.Text = text;
			// Splits on runs of anything but word characters, dashes, '*' or '?', so "the
			// quick-br" yields "quick-br", while text ending in a space yields an empty string.
			this.LastWord = Regex.Split(text, @"[^\w\p{Pd}*?]+").Last();
			this.DictionaryPredictions = new List<string>();
			this.SpeechModelPredictions = new List<Prediction>();
		}

		public PredictionResult(string text, List<Prediction> speechModelPredictions, List<string> dictionaryPredictions)
			: this(text)
		{
			this.DictionaryPredictions = dictionaryPredictions;
			this.SpeechModelPredictions = speechModelPredictions;
		}
	}
}
