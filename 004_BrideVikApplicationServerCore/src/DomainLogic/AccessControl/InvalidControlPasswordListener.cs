/*
 * Counts wrong control-password entries per user and refuses control once more than five are
 * recorded. The block lifts only after an hour passes without a wrong entry. Each user gets a
 * logger, created on the first wrong entry and kept in a dictionary guarded by a lock on the
 * listener. The logger updates its own count and timestamp under its own lock.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;

namespace BrideVik.ApplicationServer.Core.DomainLogic.AccessControl
{
  public sealed class InvalidControlPasswordListener
  {
    private const int m_MaxRetries = 5;
    private static readonly TimeSpan m_BlockTimeSpan = new TimeSpan(1,0,0);

    private Dictionary<User, InvalidControlPasswordLogger> m_InvalidControlPasswordLoggers;

    public InvalidControlPasswordListener()
    {
      m_InvalidControlPasswordLoggers = new Dictionary<User, InvalidControlPasswordLogger>();
    }

    /// <summary>
    /// A wrong entry is counted before the block check, so entries one to five return
    /// InvalidPassword and the sixth already returns UserForbidden (count 6 &gt; 5). While the user
    /// is blocked, even the correct password returns UserForbidden.
    /// </summary>
    public IsControlGrantedResult IsControlGranted(User user, string enteredControlPassword)
    {
      if (user == null)
      {
        return IsControlGrantedResult.UserForbidden;
      }

      string controlPassword;
      lock (user)
      {
        controlPassword = user.ControlPassword;
      }

      bool isValidPassword = true;
      if (controlPassword != enteredControlPassword)
      {
        RegisterInvalidPassword(user);
        isValidPassword = false;
      }

      if (IsControlBlocked(user))
      {
        return IsControlGrantedResult.UserForbidden;
      }
      if (isValidPassword)
      {
        return IsControlGrantedResult.Success;
      }

      return IsControlGrantedResult.InvalidPassword;
    }

    private void RegisterInvalidPassword(User user)
    {
      if (user == null)
      {
        return;
      }

      lock (this)
      {
        InvalidControlPasswordLogger logger;
        if (!m_InvalidControlPasswordLoggers.TryGetValue(user, out logger))
        {
          logger = new InvalidControlPasswordLogger();
          m_InvalidControlPasswordLoggers.Add(user, logger);
        }
        logger.IncrementInvalidCount();
      }
    }

    private bool IsControlBlocked(User user)
    {
      lock (this)
      {
        InvalidControlPasswordLogger logger;
        if (!m_InvalidControlPasswordLoggers.TryGetValue(user, out logger))
        {
          return false;
        }

        // Expiry is measured from the last wrong entry. A wrong entry refreshes that time before
        // this check, so only a correct entry made more than an hour later removes the logger and
        // restarts counting from zero.
        if (DateTime.Now - logger.LastInvalidAccessedOn > m_BlockTimeSpan)
        {
          m_InvalidControlPasswordLoggers.Remove(user);
          return false;
        }

        return logger.InvalidCount > m_MaxRetries;
      }
    }

    /// <summary>
    /// Removes the user's count at once, which ends any block.
    /// </summary>
    public void Reset(User user)
    {
      if (user == null)
      {
        return;
      }

      lock (this)
      {
        m_InvalidControlPasswordLoggers.Remove(user);
      }
    }

    public class InvalidControlPasswordLogger
    {
      public DateTime LastInvalidAccessedOn
      {
        get { return m_LastInvalidAccessedOn; }
      }

      public int InvalidCount
      {
        get { return m_InvalidCount; }
      }

      public void IncrementInvalidCount()
      {
        lock (this)
        {
          m_InvalidCount++;
          m_LastInvalidAccessedOn = DateTime.Now;
        }
      }

      /// <summary>
      /// Increments happen under the logger's lock; volatile makes the unlocked InvalidCount reads
      /// see the latest value.
      /// </summary>
      private volatile int m_InvalidCount;
      private DateTime m_LastInvalidAccessedOn;
    }
  }
}
