/*
 * Shared constants for the messages archive table name and the base name of its files.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public static class MessageHandlingUtilities
    {
        public const String MessagesTableArchiveName = "{1F746605-77A5-4D61-926A-E251036C231B}";
        public const String MessagesTableArchiveBaseFileName = "Messages";
    }
}
