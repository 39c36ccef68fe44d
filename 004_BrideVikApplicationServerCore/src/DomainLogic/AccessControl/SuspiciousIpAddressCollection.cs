/*
 * Keeps one SuspiciousIpAddress per address string, created on that address's first bad call, and
 * answers whether an address may connect. A lock on the instance guards the dictionary. Every
 * change stamps LastModifiedOn so readers can tell whether the list changed. Enumeration returns a
 * copied list, so callers can iterate while other threads register calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Core.DomainLogic.AccessControl;

namespace BrideVik.ApplicationServer.Core.DomainLogic.AccessControl
{
  /// <summary>
  /// This class is used for collecting unsecure calls to the Web Interface Service
  /// and control it's access later on.
  /// </summary>
  public class SuspiciousIpAddressCollection : IEnumerable<SuspiciousIpAddress>
  {
    private readonly Dictionary<string, SuspiciousIpAddress> m_SuspiciousIpAddresses;
    private DateTime m_LastModifiedOn;

    public SuspiciousIpAddressCollection()
    {
      m_SuspiciousIpAddresses = new Dictionary<string, SuspiciousIpAddress>();
      m_LastModifiedOn = DateTime.Now;
    }

    public DateTime LastModifiedOn
    {
      get
      {
        lock (this)
        {
          return m_LastModifiedOn;
        }
      }
    }

    public bool IsIpAddressAllowed(string ipAddress)
    {
      // A null or empty address, or one never registered, is allowed.
      if (string.IsNullOrEmpty(ipAddress)) return true;

      lock (this)
      {
        SuspiciousIpAddress suspiciousIpAddress;
        m_SuspiciousIpAddresses.TryGetValue(ipAddress, out suspiciousIpAddress);
        if (suspiciousIpAddress == null) return true;
        if (suspiciousIpAddress.IsBlocked) return false;
        return true;
      }              
    }

    /// <summary>
    /// Lookup and creation share one lock, so two threads cannot both add the same address. The
    /// timestamp is then added under the entry's own lock. A null address makes the dictionary
    /// lookup throw.
    /// </summary>
    public void RegisterBadCall(string ipAddress)
    {
      SuspiciousIpAddress suspiciousIpAddress;
      lock (this)
      {
        m_SuspiciousIpAddresses.TryGetValue(ipAddress, out suspiciousIpAddress);

        if (suspiciousIpAddress == null)
        {
          suspiciousIpAddress = new SuspiciousIpAddress(ipAddress);
          m_SuspiciousIpAddresses.Add(ipAddress, suspiciousIpAddress);
        }
      }

      AppTracer.WriteLineCritical("SuspiciousIpAddress", "", ipAddress);      
      suspiciousIpAddress.AddBadCall(DateTime.Now);
      m_LastModifiedOn = DateTime.Now;
    }

    public void ClearAll()
    {
      lock (this)
      {
        m_SuspiciousIpAddresses.Clear();
        m_LastModifiedOn = DateTime.Now;
      }
    }

    public void ClearIpAddress(string address)
    {
      lock (this)
      {
        // Removing an address that is not in the list changes nothing but still updates
        // LastModifiedOn.
        m_SuspiciousIpAddresses.Remove(address);
        m_LastModifiedOn = DateTime.Now;
      }
    }

    public int Count
    {
      get
      {
        return m_SuspiciousIpAddresses.Count;
      }
    }

    public IEnumerator<SuspiciousIpAddress> GetEnumerator()
    {
      // Very important because of threading!
      lock (this)
      {
        // The copy is made inside the lock, so the returned enumerator is unaffected by later adds
        // or removals.
        return m_SuspiciousIpAddresses.Values.ToList().GetEnumerator();
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
