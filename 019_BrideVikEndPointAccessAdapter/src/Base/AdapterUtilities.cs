/*
 * Static helpers that compare types by simple name and build EndPointOperationResult values,
 * including a conversion from the driver's OnlineOperationResult.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public static class AdapterUtilities
    {
        /// <summary>
        /// Only Name is compared, not namespace or assembly, so two distinct interfaces with the
        /// same name count as equal.
        /// </summary>
        public static bool IsInterfaceEqual(Type serviceType, Type componentType)
        {
            return serviceType.Name == componentType.Name;
        }

        /// <summary>
        /// Uses the same name-only comparison against every interface the instance's runtime type
        /// implements.
        /// </summary>
        public static bool IsInterfaceImplemented(Type serviceType, object instance)
        {
            var interfaces = instance.GetType().GetInterfaces();
            foreach (var i in interfaces)
            {
                if (i.Name == serviceType.Name)
                {
                    return true;
                }
            }
            return false;
        }

        public static EndPointOperationResult GetSucceededResult()
        {
            // Every call returns the same shared instance rather than a new object.
            return m_Succeeded;
        }

        public static EndPointOperationResult GetErrorResult(string errorMessage)
        {
            return new EndPointOperationResult
            {
                IsSucceeded = false,
                 ErrorMessage = errorMessage,
            };
        }

        /// <summary>
        /// Copies success flag, message and ErrorId; AccessAdapterBase uses this extension on
        /// driver results.
        /// </summary>
        public static EndPointOperationResult ToEndPointOperationResult(this OnlineOperationResult result)
        {
            return new EndPointOperationResult
            {
                IsSucceeded = result.IsSucceeded,
                ErrorMessage = result.ErrorMessage,
                ErrorId = result.ErrorId
            };
        }

        private static readonly EndPointOperationResult m_Succeeded = 
            new EndPointOperationResult 
                      { IsSucceeded = true };
    }
}
