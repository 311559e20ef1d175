using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace GUIEngine
{
	/// A container whose Legend is word wrapped to MaxTextWidth (line breaks are put in the legend's Text).
	/// With EAWordWrap (Japanese, Chinese, Korean) a line may also break between East Asian characters,
	/// but not before a character that may not begin a line nor after one that may not end a line;
	/// Korean (Hangul) words are still broken at spaces only.
	public class GUIDialog : GUIContainer
	{
		public static bool EAWordWrap = false;

		// characters that may not begin a line (closing marks, small kana, iteration and prolonged sound marks,
		// punctuation) and characters that may not end a line (opening marks)
		private const string NonBeginningCharacters = ")]}>,.:;!?%'\"\u00BB\u2019\u201D\u2026\u2025\u3001\u3002\u3009\u300B\u300D\u300F\u3011\u3015\u3017\u3019\u301C\u301F\u3005\u303B\u309B\u309C\u309D\u309E\u30A0\u30FB\u30FC\u30FD\u30FE\u3041\u3043\u3045\u3047\u3049\u3063\u3083\u3085\u3087\u308E\u3095\u3096\u30A1\u30A3\u30A5\u30A7\u30A9\u30C3\u30E3\u30E5\u30E7\u30EE\u30F5\u30F6\uFF01\uFF05\uFF09\uFF0C\uFF0E\uFF1A\uFF1B\uFF1E\uFF1F\uFF3D\uFF5D\uFF60\uFF61\uFF63\uFF64\uFF65\uFF9E\uFF9F\u00B0\u2032\u2033\u2103\uFFE0";
		private const string NonEndingCharacters = "([{<\u00AB\u2018\u201C\u3008\u300A\u300C\u300E\u3010\u3014\u3016\u3018\u301D\uFF04\uFF08\uFF1C\uFF3B\uFF5B\uFF5F\uFF62\uFFE1\uFFE5\u00A3\u00A5";

		private static Dictionary<uint, BreakInfo> s_breakInfo;

		private float m_maxTextWidth;
		private string m_rawText;
		private string m_wrappedText;

		public GUIDialog()
		{
		}

		public float MaxTextWidth
		{
			get { return m_maxTextWidth; }
			set
			{
				m_maxTextWidth = value;
				Wrap();
			}
		}

		public override GUIText Legend
		{
			get { return base.Legend; }
			set
			{
				base.Legend = value;
				m_rawText = value != null ? value.Text : null;
				m_wrappedText = null;
				Wrap();
			}
		}

		private void Wrap()
		{
			GUIText legend = Legend;
			if (legend == null)
			{
				return;
			}
			if (m_wrappedText == null || legend.Text != m_wrappedText)
			{
				m_rawText = legend.Text;
			}

			if (m_maxTextWidth > 0.0f)
			{
				m_wrappedText = EAWordWrap
					? WordWrap(m_rawText, legend.Font, m_maxTextWidth, Prohibition.On, NoHangulWrap.On)
					: WordWrap(m_rawText, legend.Font, m_maxTextWidth, Prohibition.Off, NoHangulWrap.Off);
			}
			else
			{
				m_wrappedText = m_rawText;
			}
			legend.Text = m_wrappedText;
		}

		/// Breaks _text into lines no wider than _maxWidth where it can (a single word wider than that keeps its own line).
		/// Prohibition.On turns on East Asian breaking (between characters, with the start and end rules);
		/// NoHangulWrap.On keeps Hangul words whole.
		private static string WordWrap(string _text, Font _font, float _maxWidth, Prohibition _prohibition, NoHangulWrap _noHangulWrap)
		{
			StringBuilder result = new StringBuilder();
			string[] paragraphs = _text.Split('\n');
			for (int p = 0; p < paragraphs.Length; ++p)
			{
				if (p > 0)
				{
					result.Append('\n');
				}
				WrapParagraph(paragraphs[p], _font, _maxWidth, _prohibition, _noHangulWrap, result);
			}
			return result.ToString();
		}

		private static void WrapParagraph(string _text, Font _font, float _maxWidth, Prohibition _prohibition, NoHangulWrap _noHangulWrap, StringBuilder _result)
		{
			// cut the paragraph into pieces that may not be broken
			List<string> pieces = new List<string>();
			int start = 0;
			for (int i = 1; i < _text.Length; ++i)
			{
				if (CanBreakBefore(_text, i, _prohibition, _noHangulWrap))
				{
					pieces.Add(_text.Substring(start, i - start));
					start = i;
				}
			}
			if (start < _text.Length)
			{
				pieces.Add(_text.Substring(start));
			}

			// fill the lines
			string line = string.Empty;
			bool first = true;
			foreach (string piece in pieces)
			{
				string candidate = line + piece;
				if (line.Trim().Length == 0 || _font.MeasureString(candidate.TrimEnd()).x <= _maxWidth)
				{
					line = candidate;
				}
				else
				{
					if (!first)
					{
						_result.Append('\n');
					}
					_result.Append(line.TrimEnd());
					first = false;
					line = piece.TrimStart();
				}
			}
			if (!first)
			{
				_result.Append('\n');
			}
			_result.Append(line.TrimEnd());
		}

		private static bool CanBreakBefore(string _text, int _index, Prohibition _prohibition, NoHangulWrap _noHangulWrap)
		{
			char previous = _text[_index - 1];
			char current = _text[_index];

			if (char.IsWhiteSpace(current))
			{
				return false;
			}
			if (char.IsWhiteSpace(previous))
			{
				return true;
			}
			if (_prohibition == Prohibition.Off)
			{
				return false;
			}
			if (!IsEastAsian(previous, _noHangulWrap) && !IsEastAsian(current, _noHangulWrap))
			{
				return false;
			}

			BreakInfo info;
			if (BreakInfoTable.TryGetValue(current, out info) && info.IsNonBeginningCharacter)
			{
				return false;
			}
			if (BreakInfoTable.TryGetValue(previous, out info) && info.IsNonEndingCharacter)
			{
				return false;
			}
			return true;
		}

		/// Characters a line may break before or after: CJK ideographs, kana, CJK punctuation, full width forms, and Hangul unless NoHangulWrap.
		private static bool IsEastAsian(char _c, NoHangulWrap _noHangulWrap)
		{
			bool hangul = (_c >= '\u1100' && _c <= '\u11FF') || (_c >= '\u3130' && _c <= '\u318F') || (_c >= '\uAC00' && _c <= '\uD7AF');
			if (hangul)
			{
				return _noHangulWrap == NoHangulWrap.Off;
			}
			return (_c >= '\u2E80' && _c <= '\u9FFF') || (_c >= '\uF900' && _c <= '\uFAFF') || (_c >= '\uFE30' && _c <= '\uFE4F') || (_c >= '\uFF00' && _c <= '\uFFEF');
		}

		private static Dictionary<uint, BreakInfo> BreakInfoTable
		{
			get
			{
				if (s_breakInfo == null)
				{
					s_breakInfo = new Dictionary<uint, BreakInfo>();
					foreach (char c in NonBeginningCharacters)
					{
						s_breakInfo[c] = new BreakInfo(c, true, false);
					}
					foreach (char c in NonEndingCharacters)
					{
						s_breakInfo[c] = new BreakInfo(c, false, true);
					}
				}
				return s_breakInfo;
			}
		}
	}
}
