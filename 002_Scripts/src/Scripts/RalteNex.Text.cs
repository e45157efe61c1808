/*
 * Wraps text by character count, trims whitespace by index and picks a word form for a number.
 * Wrap and WrapRich take an adjusted width and break characters from Localization for the current
 * locale. They then copy words into a StringBuilder and start a new line before any word that
 * would push the line past the width. WrapRich leaves <...> tags out of the counted length.
 */
using System;
using System.Text;
using UnityEngine;

namespace RalteNex {
public static class PPText
{
	public static string Wrap(this string s, int maxLength)
	{
		maxLength = Localization.CalculateLocaleWrap(Localization.currentLocale, maxLength);
		// Strings shorter than the width, and widths of zero or less, come back unchanged.
		if (s == null || s.Length < maxLength || maxLength <= 0)
		{
			return s;
		}
		var wrapChars = Localization.GetLocaleWrapChars(Localization.currentLocale);
		
		var strLength = s.Length;
		var sb = new StringBuilder(strLength);
		int lineBreakPos = -1;
		int readPos = 0;
		while (readPos < strLength)
		{
			int beginSpace = readPos;
			while (readPos < strLength && Char.IsWhiteSpace(s, readPos))
			{
				++readPos;
				// Each input newline is kept and restarts the line (lineBreakPos is the source
				// index of the line start); whitespace before it is dropped.
				if (s[readPos - 1] == '\n')
				{
					sb.Append(Environment.NewLine);
					beginSpace = readPos;
					lineBreakPos = readPos;
				}
			}
			if (readPos == strLength)
			{
				break;
			}
			if (lineBreakPos == -1)
			{
				lineBreakPos = readPos;
			}
			
			int beginWord = readPos;
			while (readPos < strLength && !Char.IsWhiteSpace(s, readPos))
			{
				++readPos;
				// A break character ends the word right after itself, so a line can break with no
				// space.
				if (wrapChars.IndexOf(s[readPos - 1]) >= 0)
				{
					break;
				}
			}
			// At width 5, "aa bb cc" keeps "aa bb", which ends at 5, and moves "cc", which ends at
			// 8, to a new line. A word longer than the width goes on its own line uncut.
			if (readPos - lineBreakPos > maxLength)
			{
				if (sb.Length > 0)
				{
					sb.Append(Environment.NewLine);
				}
				sb.Append(s, beginWord, readPos - beginWord);
				lineBreakPos = beginWord;
			}
			else
			{
				// Max with lineBreakPos drops the spaces before a line's first word.
				var step = Mathf.Max(lineBreakPos, beginSpace);
				sb.Append(s, step, readPos - step);
			}

			if (readPos == strLength)
			{
				break;
			}
		}
		return sb.ToString();
	}
	
	public static string WrapRich(this string s, int maxLength)
	{
		maxLength = Localization.CalculateLocaleWrap(Localization.currentLocale, maxLength);
		if (s == null || s.Length < maxLength || maxLength <= 0)
		{
			return s;
		}
		var wrapChars = Localization.GetLocaleWrapChars(Localization.currentLocale);
		
		var strLength = s.Length;
		var sb = new StringBuilder(strLength);
		int lineBreakPos = -1;
		int readPos = 0;
		int overlap = 0;
		while (readPos < strLength)
		{
			int beginSpace = readPos;
			while (readPos < strLength && Char.IsWhiteSpace(s, readPos))
			{
				++readPos;
				if (s[readPos - 1] == '\n')
				{
					sb.Append(Environment.NewLine);
					beginSpace = readPos;
					lineBreakPos = readPos;
					overlap = 0;
				}
			}
			if (readPos == strLength)
			{
				break;
			}
			if (lineBreakPos == -1)
			{
				lineBreakPos = readPos;
			}
			
			int beginWord = readPos;
			int richTextLength = 0;
			while (readPos < strLength && !Char.IsWhiteSpace(s, readPos))
			{
				// A tag runs to the next '>' or to the string end; its characters go into
				// richTextLength and never act as break characters.
				if (s[readPos] == '<')
				{
					for (; readPos < strLength && s[readPos] != '>'; ++readPos)
					{
						++richTextLength;
					}
					if (readPos < strLength)
					{
						++readPos;
						++richTextLength;
					}
				}
				else
				{
					++readPos;
					if (wrapChars.IndexOf(s[readPos - 1]) >= 0)
					{
						break;
					}
				}
			}
			// overlap holds the tag characters already on this line, so only visible text counts:
			// "<b>hi</b>" spans 9 but counts 2.
			if (readPos - lineBreakPos - richTextLength - overlap > maxLength)
			{
				if (sb.Length > 0)
				{
					overlap = 0;
					sb.Append(Environment.NewLine);
				}
				sb.Append(s, beginWord, readPos - beginWord);
				lineBreakPos = beginWord;
			}
			else
			{
				var step = Math.Max(lineBreakPos, beginSpace);
				sb.Append(s, step, readPos - step);
			}
			overlap += richTextLength;

			if (readPos == strLength)
			{
				break;
			}
		}
		return sb.ToString();
	}

	public static void TrimIndex(this string input, ref int start, ref int length)
	{
		// Narrows the range past surrounding whitespace: "  ab " with start 0 and length 5 gives
		// start 2 and length 2; an all-whitespace range gives length 0.
		var end = start + length;
		for (; end > start; --end)
		{
			if (!Char.IsWhiteSpace(input, end - 1))
			{
				break;
			}
		}
		while (start < end)
		{
			if (!Char.IsWhiteSpace(input, start))
			{
				break;
			}
			++start;
		}
		length = end - start;
	}

	public static bool IsNullOrWhiteSpace(this string input)
	{
		if (string.IsNullOrEmpty(input))
		{
			return true;
		}
		for (int i = input.Length - 1; i >= 0; --i)
		{
			if (!char.IsWhiteSpace(input, i))
			{
				return false;
			}
		}
		return true;
	}
	
	public static string Decline(this int num, string nominative, string genitive, string plural, string pluralNominative, string pluralGenitive)
	{
		// Works on the absolute value. Endings 11 to 19 give plural. A last digit of 1 gives
		// nominative for 1 itself and pluralNominative otherwise, as for 21. Last digits 2 to 4
		// give pluralGenitive, and any other number gives plural.
		num = Mathf.Abs(num);
		bool isPlural = num != 1;
		num = num % 100;
		if (num >= 11 && num <= 19)
		{
			return plural;
		}

		switch (num % 10)
		{
			case 1: return isPlural ? pluralNominative : nominative;
			case 2:
			case 3:
			case 4: return isPlural ? pluralGenitive : genitive;
			default: return plural;
		}
	}
	
	public static string Decline(this int num, string nominative, string genitive, string plural)
	{
		return num.Decline(nominative, genitive, plural, nominative, genitive);
	}
	
	public static string Decline(this float value, string nominative, string singular, string plural)
	{
		// Non-whole values such as 2.5 give singular; 112 gives plural and 21 nominative.
		if (Mathf.Floor(value) != value)
		{
			return singular;
		}
		int num = Mathf.FloorToInt(value);
		if (num > 10 && num % 100 / 10 == 1)
		{
			return plural;
		}

		switch (num % 10)
		{
			case 1: return nominative;
			case 2:
			case 3:
			case 4: return singular;
			default: return plural;
		}
	}
}
}
