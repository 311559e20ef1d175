/*
 * Builds a right-anchored score panel of stacked rows, each with a small yellow legend above a
 * large white value. MiniGameScoringGUI owns the banner, a running vertical offset and the widest
 * legend width. CreateNewRow adds a divider line between rows, builds a row, lets Attach place it
 * and widen the shared width, and repositions earlier rows when that width grows. A row whose
 * legend later widens calls back through m_refreshAllRows so the GUI stores the new width and
 * repositions the other rows. Init creates the container that rows are added to, so it has to run
 * before CreateNewRow.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Container class for each row of scoring.
/// </summary>
public class MiniGameScoringRow
{
	/// <summary>
	/// Invoked by the Legend setter only when a new legend is wider than m_containerWidth, passing
	/// this row and the new width.
	/// </summary>
	public System.Action<MiniGameScoringRow, float> m_refreshAllRows;
	private const string c_timeFormat = "0.0";
	private const float c_defaultXOffset = -20f;
	/// <summary>
	/// With the 0.6 offset in UpdateFlashing, brightness swings between 0.2 and 1.0 of white.
	/// </summary>
	private const float c_flashScale = 0.4f;
	private GUIEngine.GUIText m_legend = null;
	private GUIEngine.GUIText m_value = null;
	/// <summary>
	/// Filled only for RightFixedDP: for each digit, how much narrower it is than the widest digit.
	/// </summary>
	private float[] m_numberOffsets = null;
	/// <summary>
	/// X translation of the legend; RepositionValue also uses it as the base for placing the value.
	/// </summary>
	private float m_legendXOffset = 0f;
	/// <summary>
	/// Widest legend width this row knows of; it only grows through the Legend setter, or is
	/// replaced by RecalculatePositions.
	/// </summary>
	private float m_containerWidth = 0f;
	private bool m_flashing = false;
	private float m_flashingPhase = 0f;
	private string m_format = string.Empty;

	internal MiniGameScoringRow(string _legend, AlignType _legendAlignType, AlignType _valueAlignType, System.Action<MiniGameScoringRow, float> _refreshFunction)
	{
		m_refreshAllRows = _refreshFunction;

		LegendAlign = _legendAlignType;
		ValueAlign = _valueAlignType;

		//Legend
		m_legend = new GUIEngine.GUIText(FrontEnd.GUIFonts.Medium, _legend);
		m_legend.Colour = GUIEngine.GUIColour.Yellow;

		//Value 
		m_value = new GUIEngine.GUIText(FrontEnd.GUIFonts.VeryLarge, string.Empty);
		m_value.Colour = GUIEngine.GUIColour.White;

		// Each digit is measured by putting it in the value text. If '1' is 10 wide and the widest
		// digit is 14, m_numberOffsets[1] becomes 4.
		if (ValueAlign == AlignType.RightFixedDP)
		{
			//Store constant offset values
			m_numberOffsets = new float[10];
			float maxWidth = 0f;
			for (int i = 0 ; i < 10 ; i++)
			{
				m_value.Text = i.ToString();
				m_numberOffsets[i] = m_value.Size.x;
				maxWidth = System.Math.Max(maxWidth, m_value.Size.x);
			}
			for (int i = 0 ; i < 10 ; i++)
			{
				m_numberOffsets[i] = maxWidth - m_numberOffsets[i];
			}

			// Clears the digit left behind by the measuring loop.
			m_value.Text = string.Empty;
		}
	}

	private AlignType LegendAlign { get; set; }
	private AlignType ValueAlign { get; set; }

	/// <summary>
	/// Passed to IFormattable.ToString; an empty string gives the type's default formatting.
	/// </summary>
	public void SetFormat(string _format) { m_format = _format; }

	/// <summary>
	/// Set how the value is formatted
	/// </summary>
	/// <param name="_format">Type of format for the value</param>
	public void SetFormat(FormatType _format)
	{
		// Only Time maps to a format ("0.0", one decimal place); ScoreLarge, ScoreSmall and
		// NoFormat all fall through to the empty format.
		switch(_format)
		{
			case FormatType.Time:
				SetFormat(c_timeFormat);
				break;
			default:
				SetFormat(string.Empty);
				break;
		}
	}

	/// <summary>
	/// Change text and refresh
	/// </summary>
	public string Legend
	{
		get
		{
			return m_legend.Text;
		}
		set
		{
			// Only a wider legend triggers the callback, and the callback skips its caller, so
			// this row repositions itself afterwards. A narrower legend never shrinks the
			// container width.
			if (m_legend.Text != value)
			{
				m_legend.Text = value;
				if (m_legend.Size.x > m_containerWidth)
				{
					m_containerWidth = m_legend.Size.x;
					m_refreshAllRows(this, m_containerWidth);
				}
				RepositionLegend();
			}
		}
	}

	/// <summary>
	/// Sets the value (not formatted).
	/// </summary>
	/// <param name="_value">Value string</param>
	public void SetValue(string _value)
	{
		m_value.Text = _value;
		RepositionValue();
	}

	/// <summary>
	/// Formats the specified value with the preset format.
	/// </summary>
	/// <param name="_value">Value</param>
	public void FormatValue(System.IFormattable _value)
	{
		// A null format provider makes ToString use the current culture.
		SetValue(_value.ToString(m_format, null));
	}

	/// <summary>
	/// Call once per frame. _on starts flashing, and the phase advances by deltaTime × frequency
	/// cycles. When _on is false, the flash runs until the phase passes 1, then stops with the
	/// phase at 0, so the brightness ends at full white. At phase 0 the brightness is 1.0; at phase
	/// 0.5 it is 0.2. Returns whether the row is still flashing.
	/// </summary>
	public bool UpdateFlashing(bool _on, float _frequency)
	{
		if (_on)
		{
			m_flashing = true;
		}
		
		if (m_flashing)
		{
			m_flashingPhase += Time.deltaTime * _frequency;
			if (m_flashingPhase > 1f)
			{
				--m_flashingPhase;
				if (!_on)
				{
					m_flashing = false;
					m_flashingPhase = 0f;
				}
			}
			
			m_value.Colour = GUIEngine.GUIColour.White * ((float)System.Math.Cos(m_flashingPhase * 2.0 * System.Math.PI) * c_flashScale + 0.6f);
		}
		
		return m_flashing;
	}
	
	/// <summary>
	/// Clears the flag at once, leaving the value's colour and phase as they were.
	/// </summary>
	public void StopFlashing()
	{
		m_flashing = false;
	}

	/// <summary>
	/// Adds this row's legend width to the shared maximum and advances io_yOffset by the legend
	/// height and then the value height. The value text is set to a single space, so its height is
	/// measured from a non-empty string.
	/// </summary>
	public void Attach(GUIEngine.GUIBanner _container, ref float io_yOffset, ref float io_maxWidth)
	{
		io_maxWidth = System.Math.Max(io_maxWidth, m_legend.Size.x);

		string legendString = m_legend.Text;
		m_legend.Text = string.Empty;
		_container.Layout.Add(m_legend, GUIEngine.GUILocation.TopRight, new Vector2(c_defaultXOffset, io_yOffset));

		m_legend.Text = legendString;
		io_yOffset += m_legend.Size.y;
		_container.Layout.Add(m_value, GUIEngine.GUILocation.TopRight, new Vector2(c_defaultXOffset, io_yOffset));
		m_value.Text = " ";
		io_yOffset += m_value.Size.y;

		RecalculatePositions(io_maxWidth);
	}

	public void RecalculatePositions(float _containerWidth) 
	{
		m_containerWidth = _containerWidth;
		RepositionLegend();
	}

	/// <summary>
	/// Offsets are negative because the texts hang left of a top-right anchor. Right puts the
	/// legend's right edge at the anchor. Left puts its left edge at -containerWidth. Centre
	/// centres it: a container of 100 and a legend of 60 give -80. The value is repositioned
	/// afterwards because it depends on m_legendXOffset.
	/// </summary>
	private void RepositionLegend()
	{
		switch (LegendAlign)
		{
			case AlignType.Right:
			case AlignType.RightFixedDP:
				m_legendXOffset = -m_legend.Size.x;
				break;
			case AlignType.Left:
				m_legendXOffset = -m_containerWidth;
				break;
			case AlignType.Centre:
				m_legendXOffset = -0.5f * (m_legend.Size.x + m_containerWidth);
				break;
		}

		m_legend.Translation = new Vector2(m_legendXOffset, 0f);

		RepositionValue();
	}

	/// <summary>
	/// The value starts with its right edge on the anchor. Left and Centre take the more negative
	/// of that and the legend-aligned offset: a value 50 wide under a legend at -100 starts at
	/// -100, while a value 150 wide stays at -150.
	/// </summary>
	private void RepositionValue()
	{
		float valueXOffset = -m_value.Size.x;
		switch (ValueAlign)
		{
			case AlignType.Right:
				valueXOffset += m_legendXOffset + m_legend.Size.x;
				break;
			case AlignType.Left:
				valueXOffset = System.Math.Min(valueXOffset, m_legendXOffset);
				break;
			case AlignType.Centre:
				valueXOffset = System.Math.Min(valueXOffset,
					m_legendXOffset + 0.5f * (m_legend.Size.x - m_value.Size.x));
				break;
			case AlignType.RightFixedDP:
				valueXOffset += m_legendXOffset + m_legend.Size.x;

				//Add on any numbers after the decimal point
				float addedOn = 0f;
				// IndexOf gives -1 when there is no '.', so i starts at 0 and the loop is skipped.
				// For "12.5" only the '5' is visited, and its narrowness is subtracted so decimal
				// columns line up as if every digit were widest.
				for (int i = m_value.Text.IndexOf('.') + 1 ; i > 0 && i < m_value.Text.Length ; i++)
				{
					int val = (int)char.GetNumericValue(m_value.Text, i);
					addedOn += m_numberOffsets[val];
				}
				valueXOffset -= addedOn;
				break;
		}

		m_value.Translation = new Vector2(valueXOffset, 0f);
	}
	/// <summary>
	/// Right and RightFixedDP place the legend identically; they differ only in how the value is
	/// placed.
	/// </summary>
	public enum AlignType
	{
		Left = 0,
		Right,
		RightFixedDP,
		Centre,
	}
	
	public enum FormatType
	{
		ScoreLarge = 0,
		ScoreSmall,
		Time,
		NoFormat,
	}
}

/// <summary>
/// MiniGame Score GUI (i.e. time, coverage)
/// </summary>
public class MiniGameScoringGUI
{
	private const float c_linePaddingAbove = 4.8f;
	private const float c_linePaddingRight = 8.0f;
	/// <summary>
	/// In non-challenge mode the first row starts one sixth of the GUI height down.
	/// </summary>
	private const float c_freeplayTopPaddingMult = 0.16666667f;
	private GUIEngine.GUIBanner m_container = null;
	private List<MiniGameScoringRow> m_rows = new List<MiniGameScoringRow>(2);
	private GUIEngine.GUIEffect m_fadeEffect = new GUIEngine.GUIFadeInOutEffect();
	/// <summary>
	/// Y position for the next line or row, advanced by each divider and each Attach.
	/// </summary>
	private float m_yOffset = 0f;
	private float m_maxWidth = 0f;

	/// <summary>
	/// A divider goes before every row except the first. oldWidth detects whether Attach widened
	/// the panel; only rows already in the list are recalculated, because the new row positioned
	/// itself in Attach and is added afterwards.
	/// </summary>
	public MiniGameScoringRow CreateNewRow(string _legend, MiniGameScoringRow.AlignType _legendAlignType, MiniGameScoringRow.AlignType _valueAlignType)
	{
		//Line
		if (m_rows.Count > 0)
		{
			m_yOffset += c_linePaddingAbove;
			GUIEngine.GUIImage line = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_Score_HorizLine"));
			m_container.Layout.Add(line, GUIEngine.GUILocation.TopRight, new Vector2(-c_linePaddingRight, m_yOffset));
			m_yOffset += line.Size.y;
		}

		float oldWidth = m_maxWidth;
		MiniGameScoringRow newRow = new MiniGameScoringRow(_legend, _legendAlignType, _valueAlignType, RefreshAllRows);
		newRow.Attach(m_container, ref m_yOffset, ref m_maxWidth);

		if (oldWidth < m_maxWidth)
		{
			foreach (MiniGameScoringRow row in m_rows)
			{
				row.RecalculatePositions(m_maxWidth);
			}
		}

		m_rows.Add(newRow);

		return newRow;
	}

	/// <summary>
	/// Creates a fresh full-screen banner and resets the layout cursor. _visible sets the starting
	/// alpha and the fade effect's state to match.
	/// </summary>
	public void Init(bool _visible, bool _challenge)
	{
		m_container = new GUIEngine.GUIBanner((GUIEngine.GUIImage)null, (GUIEngine.GUIText)null);
		m_container.TextPadding = new Vector2(5.0f, 2.0f);
		m_container.ASize = new Vector2(Screen.width, Screen.height);
		
		m_yOffset = _challenge ? 0f : (c_freeplayTopPaddingMult * FrontEnd.GUI.Bounds.Height);
		m_maxWidth = 0f;

		if(_visible)
		{
			m_container.Alpha = 1.0f;
			m_fadeEffect.Set();
		}
		else
		{
			m_container.Alpha = 0.0f;
			m_fadeEffect.Reset();
		}

		m_container.AddEffect(m_fadeEffect);
		FrontEnd.GUI.Add(m_container, GUIEngine.GUILocation.TopRight);
	}
	
	public void Show(bool _show, float _time)
	{
		// The same duration is used for fading in and fading out.
		m_fadeEffect.SetTransitionDurations(_time, _time);
		m_fadeEffect.Show(_show);
	}
	
	/// <summary>
	/// The caller is skipped because the Legend setter repositions that row itself right after this
	/// returns.
	/// </summary>
	private void RefreshAllRows(MiniGameScoringRow _caller, float _newWidth)
	{
		m_maxWidth = _newWidth;
		foreach (MiniGameScoringRow row in m_rows)
		{
			if (row != _caller)
			{
				row.RecalculatePositions(m_maxWidth);
			}
		}
	}
	
	public void FadeAndDestroy(float _fadeTime)
	{
		ClearBanner(ref m_container, _fadeTime);
	}
	
	/// <summary>
	/// Gives the banner a lifetime and fade-out of _fadeTime, then nulls the caller's reference
	/// through ref; m_rows is left untouched.
	/// </summary>
	protected void ClearBanner(ref GUIEngine.GUIBanner _banner, float _fadeTime)
	{
		if(_banner != null)
		{
			_banner.LifeTime = _fadeTime;
			_banner.FadeOut = _fadeTime;
			_banner = null;
		}
	}
}
