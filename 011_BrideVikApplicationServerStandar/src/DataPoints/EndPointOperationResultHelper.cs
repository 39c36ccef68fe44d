/*
 * Factories for the two shapes of EndPointOperationResult that the writers use: a bare success,
 * and a failure carrying a message.
 */
using System;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public static class EndPointOperationResultHelper
    {
        public static EndPointOperationResult CreateSucceededResult()
        {
            return new EndPointOperationResult
            {
                IsSucceeded = true
            };
        }

        /// <summary>
        /// Rejects a null message, so every error result built here has ErrorMessage set.
        /// </summary>
        public static EndPointOperationResult CreateErrorResult([NotNull] string errorText)
        {
            if (errorText == null)
            {
                throw new ArgumentNullException(nameof(errorText));
            }
            return new EndPointOperationResult
            {
                IsSucceeded = false,
                ErrorMessage = errorText
            };
        }
    }
}
