namespace BrideVik.TaskExecution
{
   /// <summary>
   /// Provides the result of the execution of the task. <br />
   /// The execution results in a state and a text that describes the result in more detail.
   /// </summary>
   public class TaskExecutionResult
   {
      /// <summary>
      /// Gets the state of the execution.
      /// </summary>
      public TaskExecutionResultType State
      {
         // Set only by the constructors, so a result cannot change after it is created.
         get;
         private set;
      }

      /// <summary>
      /// Gets a text that describes the result in more detail.
      /// </summary>
      public IMultiLanguageText ResultText
      {
         get;
         private set;
      }

      /// <summary>
      /// Gets a text that describes the detailed error.
      /// </summary>
      public IMultiLanguageText DetailedErrorText
      {
         // Left null by the constructor that takes a state; only the error constructor fills it.
         get;
         private set;
      }



      /// <summary>
      /// Initializes a new instance of the <b>TaskExecutionResult</b> class.
      /// </summary>
      /// <param name="state">The state of the execution.</param>
      /// <param name="resultText">The text that describes the result in more detail.</param>
      public TaskExecutionResult(TaskExecutionResultType state, IMultiLanguageText resultText)
      {
         State = state;
         ResultText = resultText;
      }

      /// <summary>
      /// Initializes a new instance of the <b>TaskExecutionResult</b> class.
      /// </summary>
      /// <param name="errorText">The text that describes the result in more detail.</param>
      ///  <param name="detailedErrorText">The text that describes the detailed error.</param>
      public TaskExecutionResult(IMultiLanguageText errorText, IMultiLanguageText detailedErrorText)
      {
         State = TaskExecutionResultType.Error;
         ResultText = errorText;
         DetailedErrorText = detailedErrorText;
      }
   }
}
