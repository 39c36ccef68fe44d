/*
 * Loads localized text entries from XML, read either from a file on disk or from a resource
 * embedded in an assembly, into a dictionary keyed by entry id. It also posts work to a WPF
 * dispatcher. The XML holds TextGroup elements whose child elements carry name and value
 * attributes, and each child becomes a TextEntry under its group name. The instance methods use
 * the dispatcher captured at construction, while the static CreateTexts overload reads a file by
 * path and logs failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;
using BrideVik;
using System.Windows.Threading;

namespace BrideVik
{
   public sealed class SpecificTextServiceSupport : ITextServiceSupport
   {
      /// <summary>
      /// Without a dispatcher argument the constructing thread's dispatcher is used, so the
      /// instance should be created on the thread whose queue BeginInvoke must target.
      /// </summary>
      public SpecificTextServiceSupport(Dispatcher dispatcher = null)
      {
         m_Dispatcher = dispatcher;
         if (m_Dispatcher == null)
         {
            m_Dispatcher = Dispatcher.CurrentDispatcher;
         }
      }

      public void BeginInvoke(Action method)
      {
         // Normal is the priority BeginInvoke(Delegate) uses; Mono implements only this overload.
         m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, method);
      }
      public void AddEntries(Dictionary<String, TextEntry> enties, String sourceName, TextLanguageSourceType sourceType, Assembly assembly, String alternativeRootResourceName)
      {
         if (enties == null)
         {
            throw new ArgumentNullException("enties");
         }
         // The stream is disposed even when parsing throws. Errors from opening or parsing reach
         // the caller here, unlike in the static overload.
         using (Stream stream = CreateStream(sourceName, sourceType, assembly, alternativeRootResourceName))
         {
            CreateTexts(enties, stream, sourceName);
         }
      }

      public static void CreateTexts(Dictionary<String, TextEntry> entries, String fileName)
      {
         // Any failure, such as a missing file or malformed XML, is only logged, and entries keeps
         // whatever was added before the failure.
         try
         {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
               CreateTexts(entries, stream, fileName);
            }
         }
         catch(Exception e)
         {
            AppTracer.WriteLine(e);
         }
      }

      //********************************************************************
      private static void CreateTexts(Dictionary<String, TextEntry> texts, Stream stream, String debuggingSourceName)
      {
         using (XmlReader xmlReader = GetXmlReaderWithoutComments(stream))
         {
            XmlDocument document = new XmlDocument();
            document.Load(xmlReader);

            // GetElementsByTagName matches TextGroup elements at any depth below the root, not
            // just direct children.
            foreach (XmlElement rootNode in document.DocumentElement.GetElementsByTagName("TextGroup"))
            {
               String groupName = rootNode.GetAttribute("name");

               foreach (XmlNode xmlNode in rootNode.ChildNodes)
               {
                  XmlElement node = xmlNode as XmlElement;
                  // Any non-element child, such as a text or CDATA node, aborts the whole load.
                  if (node == null)
                  {
                     throw new NotSupportedException("XmlElement expected in " + debuggingSourceName + " (" + groupName + "):" + Environment.NewLine + xmlNode.OuterXml);
                  }
                  // GetAttribute returns an empty string, not null, when the attribute is missing.
                  String id = node.GetAttribute("name");
                  String text = node.GetAttribute("value");
                  
                  //do not throw if key exists
                  TextEntry entry = new TextEntry(groupName, id, text);
                  // Entries already present win, so when several sources fill one dictionary, the
                  // text loaded first is kept for a shared id.
                  if (!texts.ContainsKey(entry.Id))
                  {
                     texts.Add(entry.Id, entry);
                  }
               }
            }
         }
      }
      private static XmlReader GetXmlReaderWithoutComments(Stream stream)
      {
         // Dropping whitespace and comment nodes is required, because CreateTexts rejects every
         // non-element child of a group.
         XmlReaderSettings settings = new XmlReaderSettings();
         settings.IgnoreWhitespace = true;
         settings.IgnoreComments = true;
         return XmlReader.Create(stream, settings);
      }

      private Stream CreateStream(String sourceName, TextLanguageSourceType sourceType, Assembly assembly, String alternativeRootResourceName)
      {
         Stream stream = null;
         if (sourceType == TextLanguageSourceType.File)
         {
            // File sources are paths; a missing file gives an empty stream here instead of an
            // exception.
            if (File.Exists(sourceName))
            {
               stream = new FileStream(sourceName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            else
            {
               //return empty stream
               stream = new MemoryStream();
            }
         }
         else
         {
            // The resource name is root, a dot, then the source name: root Texts.Lib with source
            // de.xml gives Texts.Lib.de.xml. Without an alternative root, the assembly's simple
            // name is used.
            String rootName = alternativeRootResourceName;

            if (String.IsNullOrEmpty(rootName))
            {
               rootName = assembly.GetName().Name;
            }

            stream = assembly.GetManifestResourceStream(rootName + "." + sourceName);
         }

         // Only the resource branch can produce null, when the assembly has no resource of that
         // name.
         if (stream == null)
         {
            throw new NotSupportedException();
         }

         return stream;
      }
      //********************************************************************

      private readonly Dispatcher m_Dispatcher;
   }
}
