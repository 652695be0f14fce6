/*
 * Drives the PKHunter plugin through the runner's Game and, where a test needs a website, a
 * Killboard server on a free loopback port, and judges the plugin only by what reaches the
 * console. The constructor points Console at a StringWriter. Start sets KILLBOARD_URL and builds a
 * Game, which loads and starts the plugin. Play runs commands directly and returns the output
 * since the mark it sets. WaitFor reads from that same mark, so it must follow a Play. It pumps
 * the message loop and prints the view again with show until text arrives that comes later than
 * the command that caused it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Decal;
using PKHunter;
using Xunit;

// plays the plugin through the Decal stand-in, as the runner does, against the killboard stand-in
public class PluginTests
{
    /// <summary>
    /// Receives all console output, including the plugin's chat text, since AddChatText in the
    /// runner's host only writes to the console.
    /// </summary>
    private readonly StringWriter output = new StringWriter();
    /// <summary>
    /// Length of the output before the latest Play; Play returns and WaitFor searches only what was
    /// written after it.
    /// </summary>
    private int mark;
    /// <summary>
    /// File of kill lines that the latest Killboard serves from and appends accepted kills to; the
    /// update test reads it back.
    /// </summary>
    private string store;

    public PluginTests()
    {
        Console.SetOut( output );
    }

    /// <summary>
    /// Port 0 lets the system choose an unused loopback port, which is released again and returned
    /// as an HTTP prefix; a test that starts no Killboard on it gets an address where nothing
    /// listens.
    /// </summary>
    private static string FreeAddress()
    {
        TcpListener free = new TcpListener( IPAddress.Loopback, 0 );
        free.Start();
        int port = ( ( IPEndPoint )free.LocalEndpoint ).Port;
        free.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    // starts the killboard stand-in announcing the version and holding the kills
    private string Killboard( string version, params string[] kills )
    {
        string address = FreeAddress();
        // GetTempFileName creates an empty file, and WriteAllLines then writes one kill per line,
        // each an element that the player details page parses with XElement.Parse.
        store = Path.GetTempFileName();
        File.WriteAllLines( store, kills );
        new Killboard( address, version, store ).Start();
        return address;
    }

    private Game Start( string website )
    {
        // Set before the Game is built, because the Game's constructor already runs the plugin's
        // Startup; a null value removes the variable.
        Environment.SetEnvironmentVariable( "KILLBOARD_URL", website );
        return new Game( typeof( PluginCore ).Assembly.Location );
    }

    // the character logs in and the killboard stand-in refuses it
    private Game LoggedIn( params string[] kills )
    {
        Game game = Start( Killboard( "1.0", kills ) );
        // Logs in as guid 0x50000001, name Me, level 100, server Frostfell, landcell 0x12340010;
        // the runner also adds Me to the world as a player.
        Play( game, "login 0x50000001 Me 100 Frostfell 0x12340010" );
        // The refusal only comes back after a web request, so it is waited for rather than read
        // from Play's result.
        WaitFor( game, "is not authorized" );
        return game;
    }

    // plays the commands and answers what they printed
    private string Play( Game game, params string[] lines )
    {
        mark = output.ToString().Length;
        foreach ( string line in lines ) game.Run( line );
        return output.ToString().Substring( mark );
    }

    // runs the message loop, showing the view, until the text is printed
    private string WaitFor( Game game, string text )
    {
        // Polls every 20 ms for at most 10 seconds; DoEvents lets work queued on this thread's
        // message loop run between polls.
        for ( DateTime end = DateTime.Now.AddSeconds( 10 ); !output.ToString().Substring( mark ).Contains( text ) && DateTime.Now < end; )
        {
            Thread.Sleep( 20 );
            Application.DoEvents();
            game.Run( "show" );
        }
        // On a timeout this fails with the captured text in the message instead of returning
        // quietly.
        Assert.Contains( text, output.ToString().Substring( mark ) );
        return output.ToString().Substring( mark );
    }

    [ Fact ]
    public void LoadsWithItsViewAndLogsHandlerErrors()
    {
        // With no website address, the view and the buttons that need no request can be checked.
        Game game = Start( null );
        Assert.Contains( "ListWitness: 0 rows", Play( game, "show" ) );
        // Selection 0 is passed to the plugin as it stands; its answer arrives as chat text.
        Assert.Contains( "PKHunter: You have no player selected.", Play( game, "select 0", "click ButtonStatsSelectedPlayer" ) );

        string errorLog = Path.Combine( Path.GetDirectoryName( typeof( PluginCore ).Assembly.Location ), "errorLog.txt" );
        // Deleted first, so the check below sees only what the next click writes.
        File.Delete( errorLog );
        // 0x999 was never added, so the world's indexer gives null for it, and the plugin is
        // expected to write the resulting NullReferenceException to errorLog.txt beside its
        // assembly.
        Play( game, "select 0x999", "click ButtonStatsSelectedPlayer" );
        Assert.Contains( "NullReferenceException", File.ReadAllText( errorLog ) );
    }

    [ Fact ]
    public void LoginIsWelcomedAndRefusedAndConnectAsksAgain()
    {
        Game game = LoggedIn();
        Assert.Contains( "PKHunter: Welcome to PKHunter!", output.ToString() );
        // a click while the request is open leaves its answer to it
        Play( game, "click ButtonConnect", "click ButtonCheckUpdate" );
        // The expected text quotes the character name given at login.
        WaitFor( game, "\"Me\", is not authorized" );
    }

    [ Fact ]
    public void CheckUpdateComparesTheAnnouncedVersion()
    {
        // Announces the plugin assembly's own version, so the comparison should find the plugin
        // current.
        Game game = Start( Killboard( typeof( PluginCore ).Assembly.GetName().Version.ToString() ) );
        Play( game, "click ButtonCheckUpdate" );
        WaitFor( game, "You are running the current version of PKHunter" );

        // A second Game and Killboard on another free port, announcing a version the test expects
        // to be reported as newer.
        game = Start( Killboard( "9.9.9.9" ) );
        Play( game, "click ButtonCheckUpdate" );
        WaitFor( game, "A newer version of PKHunter is available!  Upgrade to 9.9.9.9" );
    }

    [ Fact ]
    public void StatsFillTheStatsList()
    {
        // The Killboard counts a kill for k, or for s when k is empty, and a death for v: Me gets
        // one kill from the first line and one death from the second, and Bob gets two kills from
        // the second and third lines.
        Game game = LoggedIn( "<k k=\"Me\" v=\"Bob\" s=\"Me\" />", "<k k=\"\" v=\"Me\" s=\"Bob\" />", "<k k=\"Bob\" v=\"Ann\" s=\"Bob\" />" );
        Play( game, "click ButtonStatsMe" );
        // Each row prints every cell's text with its colour name; White is a ListCell's starting
        // colour.
        WaitFor( game, "ListStats: 2 rows\n  Kills (White) | 1 (White)\n  Deaths (White) | 1 (White)" );

        Play( game, "player 0x50000002 Bob 80 Pat 0x50000009 10 20", "select 0x50000002", "click ButtonStatsSelectedPlayer" );
        WaitFor( game, "Kills (White) | 2 (White)" );

        // Cat is in no stored line, so the Killboard answers with a leading 0 and a no-record
        // message, which the test expects as a failed row and as chat text.
        Play( game, "player 0x50000003 Cat 80 Pat 0x50000009 10 20", "select 0x50000003", "click ButtonStatsSelectedPlayer" );
        WaitFor( game, "Check for details (White) |  failed." );
        WaitFor( game, "No record of Cat" );

        // A corpse object is selected, so the plugin must refuse to look it up as a player.
        Play( game, "corpse 0x70000001 Ann Bob", "select 0x70000001" );
        Assert.Contains( "Your current selection is not a player.", Play( game, "click ButtonStatsSelectedPlayer" ) );
    }

    [ Fact ]
    public void AnUnreachableWebsiteShowsTheErrorRows()
    {
        // Nothing listens on this address, so every request fails to connect.
        Game game = Start( FreeAddress() );
        Play( game, "login 0x50000001 Me 100 Frostfell 0x12340010" );
        string shown = WaitFor( game, "Further automatic online attempts disabled.  Press 'connect' on the 'About' tab to try to reconnect." );
        Assert.Contains( "error occurred during a PKHunter request.", shown );
        Assert.Contains( "ListWitness: 3 rows\n  Could not connect to website (White)", shown );
    }

    [ Fact ]
    public void KillsAreListedCountedAndFixedByTheirCorpses()
    {
        Game game = LoggedIn();
        Play( game, "player 0x50000002 Ann 11 Pat 0x50000009 10 20", "player 0x50000003 Bob 12 Pat 0x50000009 10 20" );
        // Ann kills Bob with no corpse yet: the row starts Unverified in yellow and one update is
        // waiting.
        Assert.Matches( "ListWitness: 1 rows\n  -Unverified- \\(Yellow\\) \\| Ann \\(White\\) \\| Bob \\(White\\) \\| .*\nLabelPendingUpdates: Waiting: 1\n", Play( game, "kill 0x50000002 0x50000003", "show" ) );
        // The corpse of Bob, killed by Ann, makes the same row show Ann in black.
        Assert.Contains( "  Ann (Black) | Ann (White) | Bob (White)", Play( game, "corpse 0x70000001 Bob Ann", "show" ) );

        // Me kills Ann twice, so ListKilled shows one row for Ann with a count of 2.
        Play( game, "kill 0x50000001 0x50000002", "kill 0x50000001 0x50000002" );
        Assert.Contains( "ListKilled: 1 rows\n  Ann (White) | 2 (White)", Play( game, "show" ) );
        Assert.Contains( "ListKilledBy: 1 rows\n  Bob (White) | 1 (White)", Play( game, "kill 0x50000003 0x50000001", "show" ) );

        // Cat kills Cat, and the corpse names suicide as the killer; the row is expected to read
        // Suicide in red.
        Play( game, "player 0x50000004 Cat 13 Pat 0x50000009 10 20", "kill 0x50000004 0x50000004", "corpse 0x70000002 Cat suicide" );
        Assert.Contains( "  -Suicide- (Red) | Cat (White) | Cat (White)", Play( game, "show" ) );
    }

    [ Fact ]
    public void UpdatesCarryTheAppraisedKillsSignedBehindTheLicenceCheck()
    {
        Game game = LoggedIn();
        // Sets the plugin's private onlineKey field on its static instance through reflection
        // before the update is sent.
        typeof( PluginCore ).GetField( "onlineKey", BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( PluginCore.instance, "7777" );
        Play( game, "player 0x50000002 Ann 11 Pat 0x50000009 10 20", "player 0x50000003 Bob 12 Pat 0x50000009 10 20",
                    "player 0x50000004 Cat 13 Pat 0x50000009 10 20", "player 0x50000005 Dan 14 Pat 0x50000009 10 20",
                    "kill 0x50000002 0x50000003", "kill 0x50000004 0x50000005", "corpse 0x70000001 Bob Ann", "click ButtonSendUpdate" );
        // The send is complete when both lists are empty and nothing is waiting.
        WaitFor( game, "ListWitness: 0 rows\nLabelPendingUpdates: Waiting: 0" );

        string[] sent = File.ReadAllLines( store );
        // Only lines whose f matched the MD5 of their attributes plus rand are appended, so both
        // kills passed that check.
        Assert.Equal( 2, sent.Length );
        Assert.Matches( "^<k k=\"Ann\" kl=\"11\" .* v=\"Bob\" vl=\"12\" .* s=\"Ann\" sl=\"11\" .* f=\"\\w{32}\" />$", sent[ 0 ] );
        // Cat killing Dan had no corpse, so the stored line has an empty killer, level 0 and Cat
        // as the source.
        Assert.Matches( "^<k k=\"\" kl=\"0\" .* v=\"Dan\" vl=\"14\" .* s=\"Cat\" sl=\"13\" ", sent[ 1 ] );

        Play( game, "kill 0x50000002 0x50000004" );
        // End runs the plugin's Shutdown; the kill made after the send is then expected as the
        // store's last line.
        game.End();
        Assert.Contains( "v=\"Cat\"", File.ReadAllLines( store ).Last() );
    }

    [ Fact ]
    public void SortButtonsSortTheirLists()
    {
        Game game = LoggedIn();
        Play( game, "player 0x50000002 Zed 11 Pat 0x50000009 10 20", "player 0x50000003 Amy 12 Pat 0x50000009 10 20",
                    "kill 0x50000001 0x50000003", "kill 0x50000001 0x50000002", "kill 0x50000001 0x50000002" );
        // Sorting by count puts the larger count first: Zed with 2, then Amy with 1.
        Assert.Contains( "ListKilled: 2 rows\n  Zed (White) | 2 (White)\n  Amy (White) | 1 (White)", Play( game, "click ButtonKilledSortCount", "show" ) );
        // Sorting by killer orders the rows by name: Amy, then Zed.
        Assert.Contains( "ListKilled: 2 rows\n  Amy (White) | 1 (White)\n  Zed (White) | 2 (White)", Play( game, "click ButtonKilledSortKiller", "show" ) );

        // Zed kills Bob, and the corpse names Zed, so this row is verified before the witness list
        // is sorted by victim.
        Play( game, "player 0x50000004 Bob 13 Pat 0x50000009 10 20", "kill 0x50000002 0x50000004", "corpse 0x70000001 Bob Zed", "click ButtonWitnessSortVictim" );
        // Sorted by victim the four rows run Amy, Bob, Zed, Zed, so Me's kill of Amy comes first
        // and Zed's kill of Bob second.
        Assert.Matches( "ListWitness: 4 rows\n  -Unverified- \\(Yellow\\) \\| Me \\(White\\) \\| Amy .*\n  Zed \\(Black\\) \\| Zed \\(White\\) \\| Bob ", Play( game, "show" ) );
    }
}
