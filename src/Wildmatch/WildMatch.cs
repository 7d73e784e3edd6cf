/*
 * Decides whether a typed abbreviation matches a phrase by taking the abbreviation's characters,
 * in order, from the starts of the phrase's words, case-insensitively. Match normalizes both
 * strings, and MatchState splits the phrase into uppercase words. Each WildMatchWord holds a
 * cursor into its word. matchFrom searches recursively, copying the state before each deeper try
 * so that a failed branch leaves its caller's cursors as they were.
 */
using System;
using System.Collections.Generic;

namespace Wildmatch
{
	/// <summary>
	/// Pos is the next character to match, and -1 marks the word as used up or closed.
	/// </summary>
	class WildMatchWord
	{
		public string Word;
		public bool Finished
		{
			get
			{
				return Pos < 0;
			}
		}
		public int Pos;
		public WildMatchWord(string theWord)
		{
			Word = theWord;
			Pos = 0;
		}
		public WildMatchWord(WildMatchWord src)
		{
			Word = src.Word;
			Pos = src.Pos;
		}
		public bool matchChar(char c)
		{
			if (Pos < 0)
			{
				return false;
			}
			return Word[Pos] == c;
		}
		public void moveNext()
		{
			if (Pos >= 0)
			{
				Pos++;
				// Passing the last character sets Pos to -1, so Finished turns true.
				if (Pos >= Word.Length)
				{
					Pos = -1;
				}
			}
		}
		/// <summary>
		/// Only closes a partly consumed word (Pos &gt; 0), so an untouched word can still start a
		/// later match.
		/// </summary>
		public void Finish()
		{
			if (Pos > 0)
			{
				Pos = -1;
			}
		}
	}
	class MatchState
	{
		private List<WildMatchWord> m_Words;
		public MatchState(string target)
		{
			process(target);
		}
		/// <summary>
		/// Deep copy, so a recursive branch can move cursors without changing the caller's words.
		/// </summary>
		public MatchState(MatchState src)
		{
			m_Words = new List<WildMatchWord>() ;
			foreach(WildMatchWord w in src.Words)
			{
				m_Words.Add(new WildMatchWord(w));
			}
		}
		public void finishWord(string word)
		{
			foreach(WildMatchWord w in m_Words)
			{
				if(w.Word == word && ! w.Finished)
				{
					w.Finish();
					break;
				}
			}
		}
		public List<WildMatchWord> Words
		{
			get
			{
				return m_Words;
			}
		}
		/// <summary>
		/// Runs of spaces give empty entries, which are skipped.
		/// </summary>
		void process(string target)
		{
			string[] words = target.Split(' ');
			m_Words = new List<WildMatchWord>();
			foreach(string w in words)
			{
				if(w.Length > 0)
					m_Words.Add(new WildMatchWord(w.ToUpper()));
			}
		}
	}
	class WildMatch
	{
		public static bool Match(string target, string part)
		{
			if (target.Length == 0)
			{
				return part.Length == 0;
			}
			if (part.Length == 0)
			{
				return true;
			}
			// Separators and spaces are dropped, so "w-m" seeks "WM".
			String subPart = part.Replace(",", " ").Replace("-", " ").Replace("_", " ").Replace(".", " ").Replace(",", " ").Replace("/", " ").Replace(" ", "").ToUpper() ;
			MatchState                         subTarget = new MatchState(target.Replace(",", " ").Replace("-", " ").Replace("_", " ").Replace(".", " ").Replace(",", " ").Replace("/", " "));

			return (new WildMatch()).matchFrom(0, subPart, 0, subTarget);

		}

		public bool matchFrom(int wordIndex, string seek, int fromPos, MatchState state)
		{
			if (fromPos >= seek.Length)
			{
				return true;
			}
			if (state.Words.Count == 0)
			{
				return false;
			}
			char c = seek[fromPos];
			// i = -1 first tries to continue the current word before trying every word in order.
			for (int i = -1; i < state.Words.Count; i++)
			{
				if (i >= 0)
				{
					wordIndex = i;
				}
				WildMatchWord word = state.Words[wordIndex];
				if (!word.Finished && word.matchChar(c))
				{
					word.moveNext();
					if (matchFrom(wordIndex, seek, fromPos + 1, new MatchState(state)))
					{
						return true;
					}
				}
				// After a failed try, a partly used word closes so later characters cannot resume
				// it. On the first character its cursor resets instead.
				if (fromPos > 0)
				{
					word.Finish();
				}
				else
				{
					word.Pos = 0;
				}
			}
			return false;
		}
	}
}
