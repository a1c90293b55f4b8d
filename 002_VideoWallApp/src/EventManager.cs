/*
 * Provides one process-wide publish-subscribe hub with a fixed set of event kinds, each backed by
 * its own EventHandler event. RegEvent and UnRegEvent add or remove a handler for an EVENT_ID.
 * PostEvent wraps its arguments in ValueArgs<object[]> and invokes that ID's handlers
 * synchronously on the posting thread, with the manager as sender. Nothing is queued, so a handler
 * sees only posts made after it registers. Each call logs a + line on entry and a - line on exit.
 */
using System;
using ConnLib.Log;
using Utility;

namespace VideoWallApp
{
    /// <summary>
    /// EventManager for Singleton
    /// </summary>
    sealed internal class EventManager
    {
        /// <summary>
        /// EVENT_ID
        /// </summary>
        public enum EVENT_ID
        {
            /// <summary>
            /// RegEvent, UnRegEvent and PostEvent each switch over these values. A new ID needs a
            /// matching event and a case in all three, or it is silently ignored.
            /// </summary>
            SAMPLE = 0,           /* Sample */
            UPDATE_STATE,         /* Update state */
            EXECUTE_COMMAND,      /* Execute Command */
            SHOW_MESSAGE,         /* Show message */
            SHOW_MASK,            /* Show Mask */
        }

        /// <summary>
        /// Singleton
        /// </summary>
        public static EventManager Singleton
        {
            get
            {
                // The instance is checked before and after taking the lock, so concurrent first
                // calls create only one manager while later calls skip the lock.
                if (m_objInstance == null)
                {
                    lock (m_objInstanceLock)
                    {
                        if (m_objInstance == null)
                        {
                            m_objInstance = new EventManager();
                        }
                    }
                }
                return m_objInstance;
            }
        }

        /// <summary>
        /// Event
        /// </summary>
        event EventHandler OnSampleEvent;
        /// <summary>
        /// These events are private, so outside code reaches them only through RegEvent, UnRegEvent
        /// and PostEvent.
        /// </summary>
        event EventHandler OnMessageEvent;
        event EventHandler OnCommandEvent;
        event EventHandler OnMaskEvent;
        event EventHandler OnUpdateEvent;

        /// <summary>
        /// RegEvent
        /// </summary>
        public void RegEvent(EVENT_ID eEID, EventHandler eHandler)
        {
            PrintLog.Log("+ RegEvent EventID={0}", eEID);

            // A null handler is only logged, and nothing is registered.
            if (eHandler == null)
            {
                PrintLog.Log("RegEvent failed!!");
            }
            else
            {
                switch (eEID)
                {
                    case EVENT_ID.SAMPLE:
                        {
                            // Adding uses delegate combination, so registering the same handler
                            // twice makes it run twice per post.
                            OnSampleEvent += eHandler;
                            break;
                        }
                    case EVENT_ID.UPDATE_STATE:
                        {
                            OnUpdateEvent += eHandler;
                            break;
                        }
                    case EVENT_ID.EXECUTE_COMMAND:
                        {
                            OnCommandEvent += eHandler;
                            break;
                        }
                    case EVENT_ID.SHOW_MESSAGE:
                        {
                            OnMessageEvent += eHandler;
                            break;
                        }
                    case EVENT_ID.SHOW_MASK:
                        {
                            OnMaskEvent += eHandler;
                            break;
                        }
                }
            }

            PrintLog.Log("-");
        }

        /// <summary>
        /// UnRegEvent
        /// </summary>
        public void UnRegEvent(EVENT_ID eEID, EventHandler eHandler)
        {
            PrintLog.Log("+ UnRegEvent EventID={0}", eEID);

            if (eHandler == null)
            {
                PrintLog.Log("UnRegEvent failed!!");
            }
            else
            {
                switch (eEID)
                {
                    case EVENT_ID.SAMPLE:
                        {
                            // Removing a handler that was never added leaves the event unchanged.
                            OnSampleEvent -= eHandler;
                            break;
                        }
                    case EVENT_ID.UPDATE_STATE:
                        {
                            OnUpdateEvent -= eHandler;
                            break;
                        }
                    case EVENT_ID.EXECUTE_COMMAND:
                        {
                            OnCommandEvent -= eHandler;
                            break;
                        }
                    case EVENT_ID.SHOW_MESSAGE:
                        {
                            OnMessageEvent -= eHandler;
                            break;
                        }
                    case EVENT_ID.SHOW_MASK:
                        {
                            OnMaskEvent -= eHandler;
                            break;
                        }
                }
            }

            PrintLog.Log("-");
        }

        /// <summary>
        /// Post Event Services
        /// </summary>
        public void PostEvent(EVENT_ID eEID, params object[] objParam)
        {
            PrintLog.Log("+ PostEvent EventID={0}", eEID);

            // Handlers receive the params array as posted. For example, PostEvent(SHOW_MESSAGE,
            // msg) hands them a one-element array holding msg, and a post with no extra arguments
            // hands them an empty array.
            ValueArgs<object[]> args = new ValueArgs<object[]>(objParam);

            switch (eEID)
            {
                case EVENT_ID.SAMPLE:
                    {
                        // The null check skips posting when no handler is registered, because
                        // invoking an event with no handlers would throw.
                        if (OnSampleEvent != null)
                        {
                            OnSampleEvent(this, args);
                        }
                        break;
                    }
                case EVENT_ID.UPDATE_STATE:
                    {
                        if (OnUpdateEvent != null)
                        {
                            OnUpdateEvent(this, args);
                        }
                        break;
                    }
                case EVENT_ID.EXECUTE_COMMAND:
                    {
                        if (OnCommandEvent != null)
                        {
                            OnCommandEvent(this, args);
                        }
                        break;
                    }
                case EVENT_ID.SHOW_MESSAGE:
                    {
                        if (OnMessageEvent != null)
                        {
                            OnMessageEvent(this, args);
                        }
                        break;
                    }
                case EVENT_ID.SHOW_MASK:
                    {
                        if (OnMaskEvent != null)
                        {
                            OnMaskEvent(this, args);
                        }
                        break;
                    }
            }

            PrintLog.Log("-");
        }

        #region instance
        /// <summary>
        /// Mutex to get lock of singleton.
        /// </summary>
        private static object m_objInstanceLock = new object();

        /// <summary>
        /// Instance
        /// </summary>
        private static volatile EventManager m_objInstance = null;
        #endregion
    }
}
