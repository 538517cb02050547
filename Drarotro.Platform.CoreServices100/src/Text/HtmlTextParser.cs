/*
 * Splits an HTML fragment into a WordsCollection of Word entries, each holding a word plus the
 * text before and after it, so tags, spacing and entities travel with neighbouring words. parse
 * walks the string once with a shared index. Whitespace, control characters, whole tags and &nbsp;
 * build up a prefix that is attached to the next word. Numeric entities become words of their own,
 * and plain text runs go to processWord, which may split off one edge character. Sequence and
 * MiddleSnake only hold index ranges and an edit-script length.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace Drarotro.Platform.CoreServices100.Text {
	internal class HtmlTextParser {
		private HtmlTextParser() {
		}

		public static WordsCollection parse(string s) {
			// This method will break the string into words obeying HTML tags, HTML characters, line breaks and consecutive blank chars rules.
			int index = 0;
			int start;
			string prefix = string.Empty;
			string suffix = string.Empty;
			string word = string.Empty;
			WordsCollection retVal = new WordsCollection();

			// Text not yet attached to a word is carried in prefix from one pass to the next.
			while (index < s.Length) {
				start = index;

				for(;index<s.Length && (Char.IsControl(s[index]) || Char.IsWhiteSpace(s[index]));index++) {}

				prefix = prefix + s.Substring(start,index-start);

				// Trailing spacing with no word after it is emitted as a Word with empty text so
				// it isn't dropped.
				if (index == s.Length) {
					if (prefix!=string.Empty) {
						retVal.Add(new Word(string.Empty,prefix,string.Empty));
					}
					break;
				}
				else if (s[index]=='<') {
					start = index;

					for(;index < s.Length && s[index]!='>';index++) {
					}

					// The tag, including its closing '>', joins the prefix. Math.Min keeps the
					// substring in range for an unterminated tag. For "<b>hi", index stops at 2
					// and "<b>" is added.
					prefix = prefix + s.Substring(start,Math.Min(index-start+1,s.Length-start));
					if (index==s.Length) {
						retVal.Add(new Word(string.Empty,prefix,string.Empty));
						break;
					}

					index++;
					if (index==s.Length) {
						retVal.Add(new Word(string.Empty,prefix,string.Empty));
						break;
					}
				}
				else if (s[index]=='&') {
					start = index;

					// &nbsp; is treated as spacing, so it is added to the prefix rather than
					// becoming a word.
					if (index + 6 <= s.Length && s.Substring(start,6) == "&nbsp;") {
						prefix +=  "&nbsp;";
						index = index + 6;
						// A space entity at the end of the input is emitted as an empty word so it is
						// not lost.
						if (index==s.Length) {
							retVal.Add(new Word(string.Empty,prefix,string.Empty));
							break;
						}
					}
					else {
						// A three-digit numeric entity such as "&#123;" is emitted as its own word
						// with the pending prefix and no suffix.
						Regex r = new Regex(@"&#[0-9]{3};");

						if (index + 6 <= s.Length && r.IsMatch(s.Substring(start,6))) {
							retVal.Add(new Word(s.Substring(start,6),prefix,string.Empty));
							prefix = string.Empty;
							index = index + 6;
						}
						else {
							r = new Regex(@"&#[0-9]{2};");

							if (index + 5 <= s.Length && r.IsMatch(s.Substring(start,5))) {
								retVal.Add(new Word(s.Substring(start,5),prefix,string.Empty));
								prefix = string.Empty;
								index = index + 5;
							}
							else {
								// Any other '&' starts a word that runs to whitespace or '<' and
								// may contain further '&'. It is added directly, without
								// processWord splitting.
								start = index;
								for(;index<s.Length && (!Char.IsControl(s[index])) && (!Char.IsWhiteSpace(s[index])) && s[index]!='<' ;index++) {}

								word = s.Substring(start,index-start);

								start = index;
								for(;index<s.Length && (Char.IsControl(s[index]) || Char.IsWhiteSpace(s[index]));index++) {}

								suffix = suffix + s.Substring(start,index-start);

								retVal.Add(new Word(word,prefix,suffix));
								prefix = string.Empty;
								suffix = string.Empty;
							}
						}
					}
				}
				else {
					start = index;
					// A plain word stops at '&', so "AT&T" becomes "AT" and then "&T", which is
					// handled by the '&' branch.
					for(;index<s.Length && (!Char.IsControl(s[index])) && (!Char.IsWhiteSpace(s[index])) && s[index]!='<' && s[index]!='&';index++) {}

					word = s.Substring(start,index-start);

					start = index;
					for(;index<s.Length && (Char.IsControl(s[index]) || Char.IsWhiteSpace(s[index]));index++) {}

					// Spacing after a word becomes its suffix, so the next word starts with an
					// empty prefix.
					suffix = s.Substring(start,index-start);

					processWord(retVal,prefix,word,suffix);

					prefix = string.Empty;
					suffix = string.Empty;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Here word is never empty, because parse calls this only at a character that is not
		/// space, '&lt;' or '&amp;'. Only one character is split off, and the leading rule wins.
		/// "(hello)" gives "(" and "hello)", while "end." gives "end" and ".".
		/// </summary>
		private static void processWord(WordsCollection words,string prefix,string word,string suffix) {
			int len = word.Length;

			if (len==1) {
				words.Add(new Word(word,prefix,suffix));
				return ;
			}

			if (!Char.IsLetterOrDigit(word[0])) {
				words.Add(new Word(word[0].ToString(),prefix,string.Empty));
				words.Add(new Word(word.Substring(1),string.Empty,suffix));
			}
			else if (Char.IsPunctuation(word[len-1])) {
				words.Add(new Word(word.Substring(0,len-1),prefix,string.Empty));
				words.Add(new Word(word[len-1].ToString(),string.Empty,suffix));
			}
			else {
				words.Add(new Word(word,prefix,suffix));
			}
		}
	}

	internal class Sequence {
		public int StartIndex;
		public int EndIndex;

		public Sequence() {
		}

		public Sequence(int startIndex,int endIndex) {
			this.StartIndex = startIndex;
			this.EndIndex = endIndex;
		}
	}

	internal class MiddleSnake {
		public Sequence Source;
		public Sequence Destination;

		public int SES_Length;// SES = Shortest Edit Script

		public MiddleSnake() {
			Source = new Sequence();
			Destination = new Sequence();
		}
	}

	/// <summary>
	/// Typed list of Word that exposes only Add and a read-only indexer.
	/// </summary>
	internal class WordsCollection : CollectionBase {
		public WordsCollection() {
		}

		public int Add(Word item) {
			return List.Add(item);
		}

		public Word this[int index] {
			get {
				return (Word)List[index];
			}
		}
	}
}
