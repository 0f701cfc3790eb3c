/*
 * Runs the media encoder service as a console program. Main routes logger events to the console,
 * starts one service instance, then polls every 200 ms until Escape is pressed or the service
 * stops running, and finally stops it.
 */
using System;
using System.Threading;
using MediaEncoderService;

namespace MESConsoleDebugger
{
  class Program
  {
    private static MediaEncoderService.MediaEncoderService mes = null;

    private static
    void
    StartUp()
    {
      Console.WriteLine( "Starting Media Encoder Service in Console Mode." );
      Console.WriteLine( "Press <ESC> to Quit." );
      Console.WriteLine();

      // Stops any earlier instance first, so that only one runs at a time.
      if( mes != null )
      {
        ShutDown();
      }

      mes = new MediaEncoderService.MediaEncoderService();
      mes.DoStart();
    }

    private static
    void
    ShutDown()
    {
      Console.WriteLine();
      Console.WriteLine( "Closing Services." );
      Console.WriteLine();

      if( mes != null )
      {
        mes.DoStop();
        mes = null;
      }
    }

    private static
    void
    LogEventCallback( Object sender, LogEventArgs e )
    {
      Console.Write( e.Message );
    }

    private static
    void
    Main( String[] args )
    {
      Logger.LogEvent += new EventHandler< LogEventArgs >( LogEventCallback );

      Logger.WriteToFile = false;

      StartUp();

      Boolean escapePressed = false;

      while( !escapePressed )
      {
        if( Console.KeyAvailable )
        {
          // ReadKey(true) takes the key without echoing it to the console.
          if( Console.ReadKey( true ).Key == ConsoleKey.Escape )
          {
            escapePressed = true;
          }
        }

        // The loop also ends if the service stops on its own.
        if( !mes.Running )
        {
          escapePressed = true;
        }

        if( !escapePressed )
        {
          Thread.Sleep( 200 );
        }
      }

      ShutDown();
    }
  }
}
