/*
 * Declares two hooks: one takes an action to invoke, the other adds text entries tagged with their
 * source name, source type and assembly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BrideVik
{
	public interface ITextServiceSupport
	{
		void BeginInvoke(Action method);
		void AddEntries(Dictionary<string, TextEntry> enties, string sourceName,
						TextLanguageSourceType sourceType, Assembly assembly,
						string alternativeRootResourceName);
	}
}
