/*
 * Tracks which users are active in which applications and traces a start and a finish event for
 * each pair. RegisterMonitoringActivity adds an entry the first time a user and application are
 * seen and refreshes its timestamp afterwards. A timer removes entries that have been idle for
 * more than 5 seconds. Both paths lock the same list, so registration and expiry never interleave.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    public sealed class UserSessionListener : IDisposable
    {
        private readonly System.Threading.Timer m_ExpirationCheckerTimer = null;
        private const int m_CheckInSeconds = 3;
        private List<UserMonitoringActivity> m_CurrentMonitoringActivities;

        public UserSessionListener()
        {
            // The timer fires every 3000 ms. With the 5 second idle limit, a finish is traced
            // roughly 5 to 8 seconds after the last registration, depending on where the check
            // falls.
            m_ExpirationCheckerTimer = new System.Threading.Timer(new System.Threading.TimerCallback(TimerTask), null, m_CheckInSeconds * 1000, m_CheckInSeconds * 1000);
            this.m_CurrentMonitoringActivities = new List<UserMonitoringActivity>();
        }

        public void RegisterMonitoringActivity(string userName, string applicationName)
        {
            lock (this.m_CurrentMonitoringActivities)
            {
                // Entries are keyed by both names, so one user in two applications has two
                // entries, each with its own start and finish trace.
                UserMonitoringActivity activity = m_CurrentMonitoringActivities.FirstOrDefault((a) => a.UserName == userName && a.ApplicationName == applicationName);
                if (activity == null)
                {
                    activity = new UserMonitoringActivity(userName, applicationName);
                    m_CurrentMonitoringActivities.Add(activity);
                    AppTracer.WriteLineInformation("UserStartsConnection", applicationName, userName);
                }
                else
                {
                    activity.UpdateLastActivityOn();
                }
            }
        }

        private void TimerTask(object state)
        {
            lock (this.m_CurrentMonitoringActivities)
            {
                // Iterating over a ToArray copy lets entries be removed from the list inside the
                // loop.
                foreach (UserMonitoringActivity activity in this.m_CurrentMonitoringActivities.ToArray())
                {
                    if (activity.IsMonitoringFinished())
                    {
                        this.m_CurrentMonitoringActivities.Remove(activity);
                        AppTracer.WriteLineInformation("UserFinishesConnection", activity.ApplicationName, activity.UserName);
                    }
                }
            }
        }

        public void Dispose()
        {
            // Only the timer is stopped. Remaining entries stay in the list and get no finish
            // trace.
            m_ExpirationCheckerTimer.Dispose();
        }

        /// <summary>
        /// One entry per user and application pair. LastActivityOn is written and read under the
        /// entry's own lock.
        /// </summary>
        internal class UserMonitoringActivity
        {
            public string UserName { get; private set; }

            public string ApplicationName { get; private set; }

            public DateTime LastActivityOn { get; private set; }

            public UserMonitoringActivity(string userName, string applicationName)
            {
                this.UserName = userName;
                this.ApplicationName = applicationName;
                this.LastActivityOn = DateTime.Now;
            }

            public void UpdateLastActivityOn()
            {
                lock (this)
                {
                    this.LastActivityOn = DateTime.Now;
                }
            }

            public bool IsMonitoringFinished()
            {
                lock (this)
                {
                    // TimeSpan(0, 0, 0, 5) is 5 seconds, measured with local DateTime.Now. For
                    // example, an entry last refreshed at t = 0 s and checked at t = 6 s is
                    // finished, but one checked at t = 3 s is not.
                    if (DateTime.Now - this.LastActivityOn > new TimeSpan(0, 0, 0, 5))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
    }
}
