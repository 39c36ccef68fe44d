/*
 * Splitter child contract: an active flag and a title, each with a change event.
 */
using System;


namespace BrideVik
{
	public interface ISplitterChild
	{
		bool IsActive { get; }
		IMultiLanguageText Title { get; }

		event EventHandler IsActiveChanged;
		event EventHandler TitleChanged;
	}
}
