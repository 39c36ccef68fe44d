/*
 * Helpers shared by the adapter bases: interface checks that compare types by simple name and
 * ignore namespace, and builders for end point operation results, including conversion from a
 * driver's result.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public static class AdapterUtilities
    {
        public static bool IsInterfaceEqual(Type serviceType, Type componentType)
        {
            // Compares Name only, so two interfaces both named IFoo in different namespaces count
            // as equal.
            return serviceType.Name == componentType.Name;
        }

        public static bool IsInterfaceImplemented(Type serviceType, object instance)
        {
            foreach (var interfaceType in instance.GetType().GetInterfaces())
            {
                if (interfaceType.Name == serviceType.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One shared instance is handed out each time, so callers must not modify it.
        /// </summary>
        private static readonly EndPointOperationResult m_Succeeded = new EndPointOperationResult { IsSucceeded = true };

        public static EndPointOperationResult GetSucceededResult()
        {
            return m_Succeeded;
        }

        public static EndPointOperationResult GetErrorResult(string errorMessage)
        {
            return new EndPointOperationResult { IsSucceeded = false, ErrorMessage = errorMessage };
        }

        public static EndPointOperationResult ToEndPointOperationResult(this OnlineOperationResult result)
        {
            // Copies the success flag, message and error id one to one.
            return new EndPointOperationResult
            {
                IsSucceeded = result.IsSucceeded,
                ErrorMessage = result.ErrorMessage,
                ErrorId = result.ErrorId
            };
        }
    }
}
