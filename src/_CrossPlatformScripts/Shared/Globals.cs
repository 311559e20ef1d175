/*
 * Gives each GameEventID one shared GameEvent, a flag that Send raises and WasReceived reports
 * once and lowers, so several Sends before a check count as one.
 */
using System.Collections.Generic;

namespace GameCodeShared
{
    // Some simple class wrappers to centralise stateful prefs flags
    public class GameEvent
    {
        bool m_state;
        public GameEvent()
        {
            // Nothing
        }
        public void Send()
        {
            m_state = true;
        }
        public bool WasReceived()
        {
            if (m_state)
            {
                m_state = false;
                return true;
            }
            return false;
        }
    }

    // Shared weak global places to access things
    public static class Globals
    {
        static Dictionary<GameEventID, GameEvent> m_events = new Dictionary<GameEventID, GameEvent>();

        /// <summary>
        /// Creates the event on first lookup, so sender and receiver get the same object whichever
        /// asks first.
        /// </summary>
        public static GameEvent FindEvent(GameEventID _id)
        {
            GameEvent event_id;
            if (!m_events.TryGetValue(_id, out event_id))
            {
                event_id = new GameEvent();
                m_events.Add(_id, event_id);
            }
            return event_id;
        }
    }
}
