using System;
using System.Collections.Generic;

namespace BrideVik.Online.ControlLogix._Utilities
{
    /// <summary>
    /// Class thread safe variables
    /// </summary>
    public class LargeTagsHolder
    {
        /// <summary>
        /// Variables
        /// </summary>
        private HashSet<string> m_LargeVariables  = new HashSet<string>();
        /// <summary>
        /// Volatile so a flag set under one lock is seen by readers on other threads without taking
        /// the lock.
        /// </summary>
        private volatile bool m_IsMultipleServiceRequestDenied;

        public bool IsMultipleServiceRequestDenied
        {
            get { return m_IsMultipleServiceRequestDenied; }
            set { m_IsMultipleServiceRequestDenied = value; }
        }

        /// <summary>
        /// Add variable name to dictionary from large variable
        /// </summary>
        /// <param name="largeVariable">Large variable; like arr1(153)</param>
        public void RegisterVariable(string largeVariable)
        {
            // The set itself is the lock target, so registration and lookup never see it
            // mid-update.
            lock (m_LargeVariables)
            {
                m_LargeVariables.Add(largeVariable);
            }
        }
        
        /// <summary>
        /// Check if the variable is Registered 
        /// </summary>
        /// <param name="variable"></param>
        /// <returns>True if the variable is registered</returns>
        public bool IsRegistered(string variable)
        {
            lock (m_LargeVariables)
            {
                return m_LargeVariables.Contains(variable);
            }
        }
    }
}
