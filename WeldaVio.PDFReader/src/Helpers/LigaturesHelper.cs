using WeldaVio.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WeldaVio.PDFReader.Helpers
{
	/// <summary>
	/// Builds maps between character positions of text with and without ligatures, caching each
	/// result in a static, unsynchronised dictionary.
	/// </summary>
	public static class LigaturesHelper
	{
		private class Ligature
		{
			public int Index;
			public int Length;
			public string Text;
			public string TextAfter;
		}

		/// <summary>
		/// Keyed by the pair of texts itself, so only the same pair shares a cached map.
		/// </summary>
		private static Dictionary<Tuple<string, string>, List<int>> _cache;

		static LigaturesHelper()
		{
			_cache = new Dictionary<Tuple<string, string>, List<int>>();
		}

		/// <summary>
		/// Creating list of index, where index is new index for ligature text, this is made for skipping characters with same index numbers
		/// </summary>
		public static List<int> CreateCharacterMapAdvanced(string textWithLigatures, string text)
		{
			var key = Tuple.Create(text, textWithLigatures);
			List<int> result;

			if (_cache.TryGetValue(key, out result))
				return result;

			result = new List<int>();
			try
			{
				int positionLigW = 0;
				// Each index of text gets at most one entry, the matching position in
				// textWithLigatures; several entries can share a position where one ligature glyph
				// stands for several letters.
				for (int i = 0; i < text.Length; i++)
				{
					// new line figures for ligature text are missing
					if (positionLigW == textWithLigatures.Length)
						break;

					// characters are the same
					if (text[i] == textWithLigatures[positionLigW])
					{
						result.Add(positionLigW++);
						continue;
					}

					// near the end of either text nothing more is matched
					if (positionLigW + 1 >= textWithLigatures.Length || i + 2 >= text.Length)
						continue;

					// second element of ligature letter matches with third element of normal letter
					if (textWithLigatures[positionLigW + 1] == text[i + 2])
					{
						// when they are spaces characters at both positions mismatch, then current space belongs to ligature, other one to non ligature
						if (text[i + 1] == ' ' && textWithLigatures[positionLigW + 1] == ' ')
						{
							result.Add(positionLigW++);
							result.Add(positionLigW);
							i++;
						}
						else  // also pass non common positions of ligature and put the same index (e.g. two cyrillic letters where one is ligature but this one does not have ligature code)
						{
							result.Add(positionLigW);
							result.Add(positionLigW);
							i++;
							positionLigW++;
						}
						continue;
					}

					// Case that first one or more words don't match
					// First try to find the same words in text and measure the distance between them

					Regex regex = new Regex(@"((\w+\b)|(\b\w+))");
					const int testStringWordCount = 3;
					string newText = GetTestString(text.Substring(i), testStringWordCount);
					string newTextWithLigatures = GetTestString(textWithLigatures.Substring(positionLigW), testStringWordCount);

					if (newText != null && newTextWithLigatures != null)
					{
						MatchCollection matchesI = regex.Matches(newText);
						MatchCollection matchesJ = regex.Matches(newTextWithLigatures);

						int foundPosJ = -1;
						int foundPosI = FindMatch(matchesI, matchesJ, out foundPosJ);

						if (foundPosI != -1 && foundPosJ != -1)
						{
							// Every skipped letter before the first common word maps to the
							// current ligature position.
							for (int n = i + foundPosI; i < n; i++)
								result.Add(positionLigW);

							positionLigW += foundPosJ;
							result.Add(positionLigW++);
							continue;
						}
					}

					// If nothing found try to find long identical test string in ligature text
					const int testStringSize = 5;
					string normalText = text.Substring(i);
					string ligaturesText = textWithLigatures.Substring(positionLigW);

					newText = GetTestString(text.Substring(i), testStringSize);

					int positionOfTestStringInLigature = -1;

					// When a five word run of the plain text is found further on, the ligature
					// position jumps there and i is stepped back so the same letter is compared
					// again.
					if (newText != null && (positionOfTestStringInLigature = textWithLigatures.Substring(positionLigW).IndexOf(newText)) != -1)
					{
						string textBeforeTestString = textWithLigatures.Substring(positionLigW, positionOfTestStringInLigature);
						string textAfterTestString = text.Substring(i - textBeforeTestString.Length, textBeforeTestString.Length);

						if (textBeforeTestString == textAfterTestString)
						{
							positionLigW += positionOfTestStringInLigature;
							i--;
							continue;
						}
					}

					// Otherwise count with distance between the first spaces, commas or '='
					int endPositionI = normalText.IndexOfAny(new[] { ' ', ',', '=' });

					if (endPositionI == -1)
					{
						if (normalText.TrimStart() == ligaturesText.TrimStart())
						{
							// if they are they just do not have a ligature in normal text
							int offset = ligaturesText.Length - ligaturesText.TrimStart().Length;
							positionLigW += offset;

							endPositionI = i + ligaturesText.Trim().Length;

							while (i < endPositionI - 1)
							{
								i++;
								result.Add(positionLigW++);
							}

							positionLigW++;
						}
						else
						{
							positionLigW++;
						}
					}
					else
					{
						char letterI = normalText[endPositionI];
						int indexOfLetterILigature = ligaturesText.IndexOf(letterI);

						if (endPositionI == 0)
						{
							positionLigW += indexOfLetterILigature;
							result.Add(positionLigW);
							positionLigW++;
						}
						else
						{
							endPositionI = i + endPositionI;

							for (; i < endPositionI; i++)
								result.Add(positionLigW);

							result.Add(positionLigW);

							positionLigW = positionLigW + indexOfLetterILigature + 1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On any exception the partial map built so far is still cached and returned.
				Logger.LogException(ex, ex.Message);
				//Ignore
			}

			_cache.Add(key, result);

			return result;
		}

		private static int FindMatch(MatchCollection matchesI, MatchCollection matchesJ, out int positionJ)
		{
			foreach (Match j in matchesJ)
			{
				foreach (Match i in matchesI)
				{
					if (i.Value.Contains(j.Value))
					{
						int foundAt = i.Value.IndexOf(j.Value);
						positionJ = j.Index;
						return i.Index + foundAt;
					}
					else if (j.Value.Contains(i.Value))
					{
						int foundAt = j.Value.IndexOf(i.Value);
						positionJ = j.Index + foundAt;
						return i.Index;
					}
				}
			}

			positionJ = -1;
			return -1;
		}

		/// <summary>
		/// Returns the prefix holding the first count whitespace separated words, or null if fewer
		/// exist; for "ab cd ef gh" and count 3 it returns "ab cd ef".
		/// </summary>
		private static string GetTestString(string text, int count = 3)
		{
			Match match = Regex.Match(text, $@"(\S+\s+){{{count - 1}}}(\S+)");

			if (match.Success)
				return text.Substring(0, match.Groups[2].Index + match.Groups[2].Length);

			return null;
		}

		/// <summary>
		/// Creating list of index, where index is new index for ligature text, this is made for skipping characters with same index numbers
		/// </summary>
		public static List<int> CreateCharacterMap(string text, string textWithoutLigatures)
		{
			// Shares the cache with CreateCharacterMapAdvanced, which keys its pairs plain text
			// first.
			var key = Tuple.Create(text, textWithoutLigatures);
			List<int> result;

			if (_cache.TryGetValue(key, out result))
				return result;

			result = new List<int>();
			List<Ligature> ligatures = new List<Ligature>();

			for (int i = 0; i < text.Length; i++)
			{
				bool charIsLigature = true;

				// A character is treated as a ligature when it does not occur at or after the same
				// index in the plain text.
				for (int j = i; j < textWithoutLigatures.Length; j++)
				{
					if (text[i] == textWithoutLigatures[j])
					{
						charIsLigature = false;
						break;
					}
				}

				if (charIsLigature)
				{
					Ligature previousLigature = ligatures.LastOrDefault();

					// Adjacent ligature characters are merged into one entry; a gap of one or more
					// positions after the end of the previous entry starts a new one.
					if (previousLigature == null || previousLigature.Index + previousLigature.Length < i)
					{
						ligatures.Add(new Ligature
						{
							Index = i,
							Length = 1,
							Text = text[i].ToString()
						});
					}
					else
					{
						previousLigature.Length++;
						previousLigature.Text += text[i];
					}
				}
			}

			for (int i = 0; i < ligatures.Count; i++)
			{
				var ligature = ligatures[i];

				if (i < ligatures.Count - 1)
				{
					int textAfterLigatureLength = ligatures[i + 1].Index - ligature.Index - ligature.Length;

					ligature.TextAfter = text.Substring(ligature.Index + ligature.Length, textAfterLigatureLength);
				}
				else
				{
					ligature.TextAfter = text.Substring(ligature.Index + ligature.Length);
				}
			}

			// Without ligatures the map is the identity over the whole plain text length.
			int startIndex = ligatures.FirstOrDefault()?.Index ?? textWithoutLigatures.Length;

			result.AddRange(Enumerable.Range(0, startIndex));

			int indexTextWithoutLigatures = 0;

			foreach (var ligature in ligatures)
			{
				try
				{
					if (ligature.TextAfter == "")
					{
						for (int i = ligature.Index + indexTextWithoutLigatures; i < textWithoutLigatures.Length; i++)
							result.Add(ligature.Index);

						break;
					}

					for (int i = ligature.Index + (ligature.Length * 2) + indexTextWithoutLigatures; i < textWithoutLigatures.Length; i++)
					{
						try
						{
							if (textWithoutLigatures[i] == ligature.TextAfter[0])
							{
								string textWithoutLigaturesAfter = string.Empty;
								if (i + ligature.TextAfter.Length < textWithoutLigatures.Length)
								{
									textWithoutLigaturesAfter = textWithoutLigatures.Substring(i, ligature.TextAfter.Length);
								}
								else
								{
									textWithoutLigaturesAfter = textWithoutLigatures.Substring(i);
								}

								if (textWithoutLigaturesAfter == ligature.TextAfter)
								{
									for (int j = ligature.Index + indexTextWithoutLigatures; j < i; j++)
										result.Add(ligature.Index);

									for (int j = 0; j < textWithoutLigaturesAfter.Length; j++)
										result.Add(ligature.Index + ligature.Length + j);

									indexTextWithoutLigatures += i - (ligature.Index + indexTextWithoutLigatures) - ligature.Length;
									break;
								}
							}
						}
						catch (Exception ex1)
						{
							Logger.LogException(ex1, ex1.Message);
							//Ignore that, no problem
						}
					}
				}
				catch (Exception ex2)
				{
					Logger.LogException(ex2, ex2.Message);
					//Ignore that, no problem
				}
			}

			_cache.Add(key, result);

			return result;
		}
	}
}
