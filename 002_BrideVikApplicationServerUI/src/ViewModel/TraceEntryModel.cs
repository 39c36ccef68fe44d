using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace BrideVik.ApplicationServer.UI.ViewModel
{
  /// <summary>
  /// Data Binding class for <see cref="AppTraceEntry"/> objects.
  /// </summary>
  public class TraceEntryModel
  {
    #region Fields

    private AppTraceEntry m_AppTraceEntry;

    private static BitmapSource m_InformationBitmapSource;
    private static BitmapSource m_CriticalBitmapSource;
    private static BitmapSource m_OperationBitmapSource;
    private string m_Message;

    #endregion

    /// <summary>
    /// The icons load once per process and are shared by every entry.
    /// </summary>
    static TraceEntryModel()
    {
      m_InformationBitmapSource = CreateImage("Severity_Information.png");
      m_CriticalBitmapSource = CreateImage("Severity_Critical.png");
      m_OperationBitmapSource = CreateImage("Severity_Operation.png");
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="traceEntry">AppTraceEntry</param>
    public TraceEntryModel(AppTraceEntry traceEntry)
    {
      m_AppTraceEntry = traceEntry;
    }

    /// <summary>
    /// Clears the cached text so the next read of Message renders it in the new language; no change
    /// notification is raised here.
    /// </summary>
    public void LanguageChanged()
    {
      m_Message = null;
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    public long Id
    {
      get { return m_AppTraceEntry.Id; }
    }

    /// <summary>
    /// Gets the AppTraceEntry's TimeStamp.
    /// </summary>
    public DateTime TimeStamp
    {
      get { return m_AppTraceEntry.TimeStamp; }
    }
    public string TimeStampText
    {
      // Formatted with the current culture, with no conversion to local time.
      get { return (m_AppTraceEntry.TimeStamp).ToString(CultureInfo.CurrentCulture); }
    }

    /// <summary>
    /// Gets the AppTraceEntry's Message Property.
    /// </summary>
    public string Message
    {
      get
      {
        // Null or empty counts as not cached, so an empty message is re-read on every access.
        if (string.IsNullOrEmpty(m_Message))
        {
          if(AppTraceCategoryId.IsMultilingual(m_AppTraceEntry.TraceCategory))
          {
            // this message is rendered multilingual and can have parameters
            try
            {
              // A parse failure shows a fixed marker text instead of throwing inside a binding.
              m_Message = MultilingualAppTraceMessage.FromPersistenceString(m_AppTraceEntry.Message, TextService.UiInstance, "ServerTrace.");
            }
            catch(Exception)
            {
              m_Message = "<Parse error>";
            }
          }
          else
          {
            // not a multilinual message, this is used for the simulator and nativ applications
            m_Message = m_AppTraceEntry.Message;
          }
        }
        return m_Message;
      } 
    }

    /// <summary>
    /// Gets the AppTraceEntry's Application Property.
    /// </summary>
    public string Application
    {
      get { return m_AppTraceEntry.Group; }
    }

    /// <summary>
    /// Gets the AppTraceEntry's User Property.
    /// </summary>
    public string User
    {
      get { return m_AppTraceEntry.SubGroup; }
    }

    /// <summary>
    /// Gets the AppTraceEntry's Category Property.
    /// </summary>
    public int Category
    {
      get { return m_AppTraceEntry.TraceCategory; }
    }

    /// <summary>
    /// Gets the AppTraceEntry's AppTraceSeverity Property.
    /// </summary>
    public AppTraceSeverity Severity
    {
      get { return AppTraceCategoryId.GetAppTraceSeverity(m_AppTraceEntry.TraceCategory); }
    }

    public string SeverityText
    {
      get { return TextService.GetUiInstanceString("Logs.Severity." + this.Severity); }
    }

    /// <summary>
    /// Gets the AppTraceEntry's AppTraceSeverity Property as an image.
    /// </summary>
    public BitmapSource SeverityImage
    {
      get
      {
        switch (Severity)
        {
          case AppTraceSeverity.Information:
            return m_InformationBitmapSource;
          case AppTraceSeverity.Operation:
            return m_OperationBitmapSource;
          case AppTraceSeverity.Critical:
            return m_CriticalBitmapSource;
          default:
            // Each AppTraceSeverity needs its own case and icon; any other value throws.
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    private static BitmapSource CreateImage(string imageFile)
    {
      AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
      // A pack URI to a resource of this assembly, shaped like "/<assembly
      // name>;component/_Resources/Severity_Information.png".
      Uri imageUri = new Uri("/" + assemblyName.Name + ";component/" + @"_Resources/" + imageFile, UriKind.Relative);
      
      BitmapImage image = new BitmapImage();
      image.BeginInit();
      image.UriSource = imageUri;
      image.EndInit();
      return image;
    }
  }
}
