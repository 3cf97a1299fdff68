namespace BelneVel.HMI
{
   using System;
   using System.Globalization;
   using System.Collections;
   using Microsoft.VisualBasic;


   /// <summary>
   /// Starts any program
   /// </summary>
   public class Program
   {
      /// <summary>
      /// To create an instance of the class Program, it is necessary to give the path of the
      /// executable. 
      /// </summary>
      public Program( string pathToExecutable )
      {
         this.CheckNotNull( pathToExecutable );
         this.pathToExecutable = pathToExecutable;
      }


      /// <summary>
      /// Use this property to get the command line used by <see> Start </see> and <see>Activate</see>
      /// The format of <see> CommandLine </see> is: "Path-to-executable" Arguments
      /// <example>
      /// "c:\folder\win32program.exe" /P param1
      /// </example>
      /// The path is within double quotes to handle paths that
      /// contain spaces.
      /// </summary>
      public string CommandLine { get
                                  {
                                    return String.Format( CultureInfo.InvariantCulture, "\"{0}\" {1}", 
                                                          pathToExecutable, Arguments );
                                  }
                                }


      /// <summary>
      /// Use this property to get or to set additional parameters that are
      /// used to start the program.
      /// </summary>
      public string Arguments { get
                                {
                                  return arguments;
                                }
                                set
                                {
                                  this.CheckNotNull( value );
                                  arguments = value;
                                } }


      /// <summary>
      /// Retrieves information about if the program was started or activated
      /// before.
      /// </summary>
      private bool WasAllreadyStarted { get 
                                       { return ( ProcessIDsOfStartedPrograms[pathToExecutable] != null ); } }


      /// <summary>
      /// Starts the program the first time and activates the program nexttimes the method
      /// is called.
      /// Use <see>Arguments</see> to specify additional parameters used to start the program.
      /// </summary>
      public void Activate()
      {
         if ( WasAllreadyStarted )
         {
            try
            {
               Interaction.AppActivate( (int)ProcessIDsOfStartedPrograms[pathToExecutable] );
            }
            catch ( System.ArgumentException ) // our program was closed by the user
            {
               Start();
            }
         }
         else
         {
            Start();
         }
      }


      /// <summary>
      /// Start the program using <see>CommandLine</see>.
      /// </summary>
      private void Start()
      {
         int processId = Interaction.Shell( CommandLine, AppWinStyle.NormalFocus, false, -1 );
         if ( processId > 0 )
         {
            ProcessIDsOfStartedPrograms[pathToExecutable] = processId;
         }
      }


      /// <summary>
      /// Check to make sure that this string is not Null and return an error
      /// if it is.
      /// </summary>
      /// <param name="parameterValue">String
      /// The value to check to make sure that it is not null</param>
      private void CheckNotNull( string parameterValue )
      {
         if ( parameterValue == null )
         {
            throw new ArgumentNullException( );
         }
      }


      /// <summary>
      /// Path to the program to start.
      /// </summary>
      private readonly string pathToExecutable;


      /// <summary>
      /// Collects information about ProcessIDs of already started programs.
      /// </summary>
      private static Hashtable ProcessIDsOfStartedPrograms = new Hashtable();


      /// <summary>
      /// Additional arguments that are used to start the program.
      /// </summary>
      private string arguments = "";
   }

}
