/*
 * Gathers the outcome of one reachability run: an optional state for each service plus one entry
 * per checked end point, stamped with the local creation time. IsSucceeded folds all of these into
 * one flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// Outcome of one reachability check. A null partner state was not checked (unknown).
    /// </summary>
    public sealed class CommunicationPartnerStates
    {
        public CommunicationPartnerStates()
        {
            CreatedOnLocal = DateTime.Now;
            EndPoints = new List<KeyValuePair<ConfigurationEndPoint, CommunicationPartnerState<bool>>>();
        }

        public DateTime CreatedOnLocal { get; }

        public CommunicationPartnerState<bool> Gateway { get; set; }

        public CommunicationPartnerState<bool> OnlineService { get; set; }

        public CommunicationPartnerState<bool> MessagingService { get; set; }

        public List<KeyValuePair<ConfigurationEndPoint, CommunicationPartnerState<bool>>> EndPoints { get; }

        /// <summary>True when every partner that was checked is up.</summary>
        public bool IsSucceeded
        {
            get
            {
                var all = new[] { Gateway, OnlineService, MessagingService }.Concat(EndPoints.Select(a => a.Value));
                // Nulls are skipped, so a run in which nothing was checked gives true. For
                // example, Gateway up, OnlineService null and one end point down gives false.
                return all.Where(a => a != null).All(a => a.State);
            }
        }
    }
}
