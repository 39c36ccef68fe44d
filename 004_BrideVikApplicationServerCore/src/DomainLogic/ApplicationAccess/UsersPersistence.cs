/*
 * Loads and saves the user list as Users.xml in a given directory through PersistenceUtilities. A
 * missing file loads as an empty list, while any load error yields null, so callers must handle
 * both.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
  public static class UsersPersistence
  {
    public static IEnumerable<User> LoadFromFile(string commonDirectory)
    {
      IEnumerable<User> ss = null;
      try
      {
        string fullFileName = GetFullFileName(commonDirectory);
        if (!File.Exists(fullFileName))
        {
          return new List<User>();
        }
        ss = PersistenceUtilities.LoadFromFile<IEnumerable<User>>(fullFileName);
      }
      catch(Exception)
      {
        // Error while loading -> default
      }
      return ss;
    }

    public static void SaveToFile(IEnumerable<User> users, string commonDirectory)
    {
      string ss = GetFullFileName(commonDirectory);
      // Saving creates the directory first; save errors are not caught and reach the caller.
      if (!Directory.Exists(commonDirectory))
      {
        Directory.CreateDirectory(commonDirectory);
      }
      PersistenceUtilities.SaveToFile<IEnumerable<User>>(users, ss);
    }

    private static string GetFullFileName(string commonDirectory)
    {
      return Path.Combine(commonDirectory, "Users.xml");
    }
  }
}
