/*
 * Shows challenge state as plain text banners: the current trick at the top, up to three upcoming
 * tricks at top left, the time left at bottom left in timed mode, and failure text in tutorial or
 * debug mode. It only remembers the current trick index, which the sequence, correct and incorrect
 * callbacks set. Tricks are read through the lookup handed to OnReadyForTrick. Status and score
 * updates are ignored.
 */
using System;
using GUIEngine;
using FrontEnd;
public class TricksTextGUI : ITricksGUI
{
    protected int m_currentTrickIndex;
    protected bool m_displayFailureReason;
    protected GUIBanner m_upcomingTricksBanner;
    protected GUIBanner m_tricksBanner;
    protected GUIBanner m_timeBanner;
    protected GUIBanner m_failureBanner;

    public TricksTextGUI()
    {
    }

    public void Init(bool _timed, bool _tutorialMode, bool _debugMode)
    {
        m_tricksBanner = new GUIBanner(null, new GUIText(GUIFonts.Large, " "));
        m_tricksBanner.Colour = GUIColour.Yellow;
        GUI.Add(m_tricksBanner, GUILocation.Top);

        m_upcomingTricksBanner = new GUIBanner(null, new GUIText(GUIFonts.Large, " "));
        m_upcomingTricksBanner.Colour = GUIColour.Yellow;
        GUI.Add(m_upcomingTricksBanner, GUILocation.TopLeft);

        if (_timed)
        {
            m_timeBanner = new GUIBanner(null, new GUIText(GUIFonts.Large, " "));
            m_timeBanner.Colour = GUIColour.Yellow;
            GUI.Add(m_timeBanner, GUILocation.BottomLeft);
        }

        // Failure text is shown only in tutorial or debug mode.
        m_displayFailureReason = _tutorialMode || _debugMode;
    }

    public void Advance()
    {
    }

    public void OnSequenceChanged(Func<int, TrickSequenceElement> _getTrick)
    {

        // Stays -1 until the next correct or incorrect callback supplies a real index.
        m_currentTrickIndex = -1;
    }

    public void OnTrickCorrect(int _newIndex)
    {

        m_currentTrickIndex = _newIndex;
    }

    public void OnTrickIncorrect(int _newIndex)
    {
        m_currentTrickIndex = _newIndex;
    }

    /// <summary>
    /// Does nothing when Init has not run or FadeAndDestroy has cleared the banners. The trick
    /// banner keeps its old text when the current slot is empty. Upcoming tricks are read at
    /// offsets 2, 4 and 6, stopping at the first gap. A non-null slot just before one of them means
    /// it starts a new group, so a divider is drawn. For example, index 5 reads 7, 9 and 11,
    /// checking 6, 8 and 10 for dividers.
    /// </summary>
    public void OnReadyForTrick(Func<int, TrickSequenceElement> _getTrick)
    {        
        if(m_tricksBanner == null || m_upcomingTricksBanner == null)
        {
            return;
        }

        String newText = String.Empty;
        TrickSequenceElement currentTrick = _getTrick(m_currentTrickIndex);
        if (currentTrick != null)
        {
            m_tricksBanner.Text = String.Format("{0}", currentTrick.m_id);
        }

        for (int loop = 2; loop < 8; loop += 2)
        {
            TrickSequenceElement upcomingTrick = _getTrick(m_currentTrickIndex + loop);
            if (upcomingTrick != null)
            {
                TrickSequenceElement backingTrick = _getTrick(m_currentTrickIndex + loop - 1);
                if (backingTrick != null)
                {
                    newText += "\n----------";
                }

                if(upcomingTrick.m_hideIcon)
                {
                    newText += "\n??????????";
                }
                else
                {
                    newText += "\n" + upcomingTrick.m_id;
                }
            }
            else
            {
                break;
            }
        }

        m_upcomingTricksBanner.Text = newText;
    }

    public void OnTimeChanged(float _newTimeLeft)
    {
        if (m_timeBanner != null)
        {
            m_timeBanner.Text = _newTimeLeft.ToString("0.0");
        }
    }

    /// <summary>
    /// Each call replaces the banner. The old one is cleared with no fade, and a new one is made
    /// unless _text is null, so null just clears the text.
    /// </summary>
    public void UpdateFailureReason(string _text)
    {
        if (m_displayFailureReason)
        {
            ClearBanner(ref m_failureBanner, 0.0f);
            if(_text != null)
            {
                m_failureBanner = new GUIBanner(null, new GUIText(GUIFonts.Small, _text));
                m_failureBanner.Colour = GUIColour.White;
                GUI.Add(m_failureBanner, GUILocation.Top);
            }
        }
    }

    public void UpdateStatusText(string _text)
    {
    }

    public void UpdateScore(int _score)
    {
    }

    public void FadeAndDestroy(float _fadeTime)
    {
        ClearBanner(ref m_tricksBanner, _fadeTime);
        ClearBanner(ref m_upcomingTricksBanner, _fadeTime);
        ClearBanner(ref m_timeBanner, _fadeTime);
        ClearBanner(ref m_failureBanner, _fadeTime);
    }

    /// <summary>
    /// Sets both LifeTime and FadeOut to _fadeTime, then drops the reference through ref. The
    /// caller's field becomes null, so later calls skip it.
    /// </summary>
    protected void ClearBanner(ref GUIBanner _banner, float _fadeTime)
    {
        if (_banner != null)
        {
            _banner.LifeTime = _fadeTime;
            _banner.FadeOut = _fadeTime;
            _banner = null;
        }
    }
}
