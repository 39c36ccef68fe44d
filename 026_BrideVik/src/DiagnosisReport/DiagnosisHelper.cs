/*
 * Static entry point that wires the unhandled-exception events of the current AppDomain and of WPF
 * dispatchers to one registered IDiagnosisHandler. ReportUnhandledAppDomainExceptions attaches the
 * AppDomain event once, can install a DefaultDiagnosisHandler and registers the calling thread's
 * dispatcher. Each raised exception then goes through HandleUnhandledException to that handler, or
 * ends the process with exit code -1 when none is registered. All registration state sits behind
 * one lock object, which is also held while the handler runs.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Threading;

namespace BrideVik.DiagnosisReport
{
   public static class DiagnosisHelper
   {
      //********************************************************************
      [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
      public static void ReportUnhandledAppDomainExceptions(string reportsDirectory, String baseName, Boolean includeDispatcher = true)
      {
         // Repeated calls are allowed: the AppDomain event is attached only on the first call,
         // while the handler and the dispatcher registration are redone each time.
         lock (m_LockObject)
         {
            if (m_AppDomain == null)
            {
               // add unhadled exception handler - silently, when unexpected things are happening
               AppDomain.CurrentDomain.UnhandledException += m_AppDomain_UnhandledException;
               m_AppDomain = AppDomain.CurrentDomain;
            }

            // An empty base name keeps whatever handler is already registered, possibly none.
            if (!String.IsNullOrEmpty(baseName))
            {
               SetDefaultDiagnosisHandler(reportsDirectory, baseName);
            }

         // on dispatcher
            if (includeDispatcher)
            {
               ReportUnhandledDispatcherExceptions();
            }
         }
      }
      [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
      public static void DetachListening()
      {
         // Only the AppDomain event is removed; dispatcher registrations and the registered
         // handler stay in place.
         if (m_AppDomain != null)
         {
            AppDomain.CurrentDomain.UnhandledException -= m_AppDomain_UnhandledException;
         }
      }

      public static void ReportUnhandledDispatcherExceptions()
      {
         lock (m_LockObject)
         {
            // CurrentDispatcher belongs to the calling thread and is created if that thread has
            // none, so each UI thread must call this itself to have its exceptions reported.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            if (!m_RegisteredDispatchers.Contains(dispatcher))
            {
               // The ShutdownFinished subscription removes and unhooks the dispatcher when its
               // thread shuts down.
               m_RegisteredDispatchers.Add(dispatcher);

               // add unhadled exception handler - silently, when unexpected things are happening
               dispatcher.UnhandledException += currentDispatcher_UnhandledException;

               // add dispatcher termination handler
               dispatcher.ShutdownFinished += currentDispatcher_ShutdownFinished;
            }
         }
      }
      public static void RegisterDiagnosisHandler(IDiagnosisHandler handler)
      {
         lock (m_LockObject)
         {
            m_RegisteredDiagnosisHandler = handler;
         }
      }
      public static IDiagnosisHandler SetDefaultDiagnosisHandler(string reportsDirectory, String baseName)
      {
         lock (m_LockObject)
         {
            // This handler gets no feedback context, so a fatal error shows no message box,
            // although reports and termination still happen. Monitor locks are re-entrant, so the
            // nested lock in RegisterDiagnosisHandler does not block.
            var diagnosisHandler = new DefaultDiagnosisHandler(null, reportsDirectory, baseName);
            RegisterDiagnosisHandler(diagnosisHandler);
            return diagnosisHandler;
         }
      }
      public static IDiagnosisHandler GetDiagnosisHandler()
      {
         lock (m_LockObject)
         {
            return m_RegisteredDiagnosisHandler;
         }
      }
      public static void CreateDiagnosisReports(Exception e = null)
      {
         lock (m_LockObject)
         {
            if (m_RegisteredDiagnosisHandler != null)
            {
               m_RegisteredDiagnosisHandler.CreateDiagnosis(e);
            }
            else
            {
               // With nothing registered, a one-off handler uses the manager defaults: the fixed
               // base name and a folder under common application data.
               IDiagnosisHandler diag = new DefaultDiagnosisHandler(null, null, null);
               diag.CreateDiagnosis(e);
            }
         }
      }
      public static void HandleUnhandledException(Exception e)
      {
         // The lock stays held while the handler runs, so a fault on another thread waits here
         // until the first handling ends, which for the default handler means the process is
         // killed.
         lock (m_LockObject)
         {
            if (m_RegisteredDiagnosisHandler != null)
            {
               m_RegisteredDiagnosisHandler.HandleException(e);
            }
            else if (e != null)
            {
               // hard termination
               Environment.Exit(-1);
            }
         }
      }
      //********************************************************************

      //********************************************************************
      private static void currentDispatcher_ShutdownFinished(Object sender, EventArgs e)
      {
         // detach event
         lock (m_LockObject)
         {
            Dispatcher dispatcher = (Dispatcher)sender;
            m_RegisteredDispatchers.Remove(dispatcher);
            dispatcher.UnhandledException -= currentDispatcher_UnhandledException;
            dispatcher.ShutdownFinished -= currentDispatcher_ShutdownFinished;
         }
      }
      private static void currentDispatcher_UnhandledException(Object sender, DispatcherUnhandledExceptionEventArgs e)
      {
         // Once marked handled here, the dispatcher does not pass the exception on, so it is not
         // reported a second time through the AppDomain event.
         if (!IsDebuggerAttached())
         {
            // handle it
            e.Handled = true;
            HandleUnhandledException(e.Exception);
         }
      }
      private static void m_AppDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
      {
         // ExceptionObject need not be an Exception; in that case null is passed on, and with no
         // handler registered the process is not exited.
         if (!IsDebuggerAttached())
         {
            // handle it
            HandleUnhandledException(e.ExceptionObject as Exception);
         }
      }
      //********************************************************************

      //********************************************************************
      internal static Boolean IsDebuggerAttached()
      {
         // Always false, so every debugger check in these classes lets the handling proceed.
         return false;
      }
      //********************************************************************

      private static readonly WeakReferenceCollection<Dispatcher> m_RegisteredDispatchers = new WeakReferenceCollection<Dispatcher>();
      private static readonly Object m_LockObject = new Object();
      private static volatile IDiagnosisHandler m_RegisteredDiagnosisHandler;
      /// <summary>
      /// Non-null once the AppDomain event has been attached; this prevents attaching it twice.
      /// </summary>
      private static AppDomain m_AppDomain;
   }
}
