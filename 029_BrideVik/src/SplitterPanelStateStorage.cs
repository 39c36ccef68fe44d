/*
 * Keeps panel states in one process-wide dictionary keyed by name, and every access locks that
 * dictionary. SaveState overwrites any earlier entry with the same name. GetState returns the
 * stored entry or the caller's default. GetAllStates returns a copy, so callers can enumerate it
 * without holding the lock.
 */
using System;
using System.Collections.Generic;

namespace BrideVik
{
    /// <summary>
    /// Statischer Speicher fuer SplitterPanel-State-Objekte
    /// </summary>
    public static class SplitterPanelStateStorage
    {
        private static Dictionary<string, SplitterPanelState> m_SplitterStateStorage = new Dictionary<string, SplitterPanelState>();

        public static void SaveState(string name, SplitterPanelState state)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            lock (m_SplitterStateStorage)
            {
                m_SplitterStateStorage[name] = state;
            }
        }

        public static IDictionary<string, SplitterPanelState> GetAllStates()
        {
            lock (m_SplitterStateStorage)
            {
                // The copy is taken inside the lock, so later saves do not appear in the returned
                // dictionary.
                return new Dictionary<string, SplitterPanelState>(m_SplitterStateStorage);
            }
        }

        public static SplitterPanelState GetState(string name, SplitterPanelState defaultState)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (defaultState == null)
            {
                throw new ArgumentNullException(nameof(defaultState));
            }

            lock (m_SplitterStateStorage)
            {
                // A missing name returns defaultState without storing it; only SaveState adds
                // entries.
                if (m_SplitterStateStorage.TryGetValue(name, out SplitterPanelState value))
                {
                    return value;
                }
            }

            return defaultState;
        }
    }
}
