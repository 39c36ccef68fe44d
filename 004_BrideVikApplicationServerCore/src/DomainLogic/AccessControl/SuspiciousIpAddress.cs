/*
 * Holds the bad-call timestamps recorded for one address and converts them to a configuration
 * object. Every read or write of the call list locks the instance, and BadCalls hands out a copied
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.AccessControl
{
  public sealed class SuspiciousIpAddress
  {
    private readonly List<BadCall> m_BadCalls;

    public SuspiciousIpAddress(string ipAddress)
    {
      IpAddress = ipAddress;
      m_BadCalls = new List<BadCall>();
    }

    public string IpAddress { get; private set; }

    public IEnumerable<BadCall> BadCalls
    {
      get
      {
        lock (this)
        {
          // Very important! Because of threading issues and accessing collections
          //                  from two different threads.
          return m_BadCalls.ToList();
        }
      } 
    }

    public int BadCallsCount
    {
      get
      {
        lock (this)
        {
          return m_BadCalls.Count;
        }
      }
    }

    /// <summary>
    /// Returns false for every address, so the collection's IsIpAddressAllowed also allows every
    /// registered address.
    /// </summary>
    public bool IsBlocked
    {
      get
      {
        return false;
      }
    }
    
    public void AddBadCall(DateTime accessedOn)
    {
      lock (this)
      {
        var badCall = new BadCall(accessedOn);
        m_BadCalls.Add(badCall);
      }
    }

    #region Configuration

    public ConfigurationSuspiciousIpAddress CreateConfigurationSuspiciousIpAddress()
    {
      // The nested BadCallsCount read locks this instance again, which works because Monitor locks
      // are re-entrant on one thread. Last() is the most recently added call, and LastAccessedOn
      // stays unset when there are no calls.
      lock (this)
      {
        var suspiciousIpAddress = new ConfigurationSuspiciousIpAddress();
        suspiciousIpAddress.IpAddress = IpAddress;
        suspiciousIpAddress.IsBlocked = IsBlocked;
        suspiciousIpAddress.BadCallsCount = BadCallsCount;
        if (BadCallsCount > 0)
        {
          suspiciousIpAddress.LastAccessedOn = m_BadCalls.Last().AccessedOn;    
        }
        
        return suspiciousIpAddress;
      }      
    }

    #endregion

    public class BadCall
    {
      public DateTime AccessedOn { get; private set; }

      internal BadCall(DateTime accessedOn)
      {
        AccessedOn = accessedOn;
      }
    }
  }
}
