/*
 * Records player-versus-player kills seen in the game client, shows them in plugin lists, and
 * uploads them to a killboard web service. A kill starts as an echoed network message handled by
 * KilledPlayer, which stores a Kill, adds an unverified row and bumps the per-name tallies. Later,
 * the victim's corpse, handled in handleCorpse, supplies the real killer through FixKill, while
 * identify replies fill in details through mWorld_ChangeObject. Web traffic goes through
 * PerformRequest, which allows one request at a time, and ends in Webrequest_End, which dispatches
 * on lastRequest. Login triggers Connect, whose reply sets onlineKey; only a valid key lets
 * SendUpdate run, and a non-200 result resets it so uploads stop until the user reconnects.
 */
namespace PKHunter
{
	using System;
	using System.Text;
	using System.IO;
	using System.Net;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Security.Cryptography;
	using System.IO.Compression;
	using System.Xml.XPath;
	using System.Collections.Specialized;
	using System.Collections.Generic;
	
	using Decal.Adapter;
	using Decal.Adapter.Wrappers;
	using Decal.Interop.Net;
	using Decal.Interop.Filters;
	
	using Timer = System.Windows.Forms.Timer;
	using WorldObject = Decal.Interop.Filters.WorldObject;
	using LongValueKey = Decal.Interop.Filters.LongValueKey;
	using StringValueKey = Decal.Interop.Filters.StringValueKey;
	using WorldChangeType = Decal.Interop.Filters.WorldChangeType;
	using ControlEventArgs = Decal.Adapter.ControlEventArgs;
	
	
	[ WireUpControlEvents ]
	[ View( "PKHunter.ViewXML.mainView.xml" ) ]
	public partial class PluginCore : PluginBase
	{


		/// <summary>
		/// Victim name mapped to the local time their kill was seen; the value is set to null once
		/// the corpse has named the killer, and handleCorpse drops entries older than five seconds.
		/// </summary>
		private Dictionary<string,object> waitingForCorpse = new Dictionary<string,object>();
	
		/// <summary>
		/// Player name mapped to the role ("killshot", "victim" or "killer") for which an identify
		/// request was sent; mWorld_ChangeObject removes the entry when the reply arrives.
		/// </summary>
		private Dictionary<string, object> waitingForIdent = new Dictionary<string,object>();
	
		private EchoFilter echoFilter = null;



        /// <summary>
        /// Index of the text slot inside a list cell, used as the second indexer on every cell read
        /// or written.
        /// </summary>
        private const int LIST_TEXT = 0;
        private const int LIST_ICON = 1;

        /// <summary>
        /// Column layout of the witnessed list; COLUMN_TIME + 1 is passed to SortList as the column
        /// count so all four cells move together.
        /// </summary>
        private const int COLUMN_KILLER = 0;
        private const int COLUMN_KILL_SHOT = 1;
        private const int COLUMN_VICTIM = 2;
        private const int COLUMN_TIME = 3;

		/// <summary>
		/// Column layout shared by the killed and killed-by tallies: the name, then a count kept as
		/// decimal text.
		/// </summary>
		private const int COLUMN_NAME = 0;
		private const int COLUMN_COUNT = 1;

		/// <summary>
		/// Values kept in lastRequest; REQUEST_NONE means no request is in flight, and it is the
		/// only state in which PerformRequest will start another.
		/// </summary>
		private const int REQUEST_NONE = 0;
		private const int REQUEST_VERSION = 1;
		private const int REQUEST_ONLINE = 3;
		private const int REQUEST_SEND_UPDATE = 4;
		private const int REQUEST_GET_STATS = 5;


        /// <summary>
        /// Base address for every request. Page names are appended directly, so the value needs a
        /// trailing slash, as the fallback has. The environment variable is read once, when the
        /// plugin object is built.
        /// </summary>
        private readonly string WEBSITE = Environment.GetEnvironmentVariable( "KILLBOARD_URL" ) ?? "http://killboard.example/";
        

        private Decal.Interop.Net.WebRequest webRequest;

		/// <summary>
		/// Character stats source behind the name, level, monarch and server getters, so it must
		/// stay alive until Shutdown's final update has been built.
		/// </summary>
		private CharacterStats mCharStats = null;
		
		/// <summary>
		/// GUID of the logged-in character, set in mCharStats_LoginComplete; it stays 0 until then,
		/// so kills seen earlier are not matched to this character.
		/// </summary>
		public int m_Me = 0;
		
		/// <summary>
		/// Windows Forms timer that polls for the async result every 100 ms; it is created for each
		/// async request and set to null once the result is handled.
		/// </summary>
		private Timer webTimer;

		/// <summary>
		/// Kills recorded since the last successful upload, shown in LabelPendingUpdates.
		/// </summary>
		private int waitingUpdates = 0;

		private int lastRequest = REQUEST_NONE;
		/// <summary>
		/// Handoff between webRequest_Completed and webRequest_Check: lastResponseText stays null
		/// until a result or an error arrives, and that change is what the timer polls for.
		/// </summary>
		private int lastResponseCode;
		private string lastResponseText;

		/// <summary>
		/// Session key from the server; "0" means network use is off. IsEnabled checks it, updates
		/// send it as the rand field, and each Kill receives it when its XML is built.
		/// </summary>
		private string onlineKey = "0";
		private DateTime requestStartTime = DateTime.Now;
		/// <summary>
		/// Local epoch seconds minus the server's, computed on connect and passed to each Kill when
		/// its XML is built.
		/// </summary>
		private int serverTimeOffset = 0;

		/// <summary>
		/// Kills not yet uploaded; emptied after a successful update or after any failed request.
		/// </summary>
		protected List<Kill> kills = new List<Kill>();
		
		private World mWorld = null;

        /// <summary>
        /// Joins Path and the file name with no separator inserted.
        /// </summary>
        public string errorLogFile
        {
            get
            {
                return Path + "errorLog.txt";
            }
        }

		/// <summary>
		/// Publishes the static instance first, then wires character stats (whose LoginComplete
		/// triggers Connect), world events and echo messages. One try covers all steps, so a
		/// failure skips the remaining hooks and is only logged.
		/// </summary>
		protected override void Startup()
		{

            try
            {
                instance = this;
                initCharStats();
                initWorldFilter();
                initChatEvents();
                initEchoEvents();
            }
            catch (Exception e)
            {
                // error logging
                errorLogging.LogError( errorLogFile, e );
            }
		}
		
		/// <summary>
		/// The final upload runs synchronously and before the COM objects are released, because
		/// sending it reads the server and character name through mCharStats. Separate try blocks
		/// keep a failed upload from skipping the teardown.
		/// </summary>
		protected override void Shutdown()
		{
			try
			{
				SendUpdate( false );
			}
			catch ( Exception e )
			{
                // error logging
                errorLogging.LogError( errorLogFile, e );
            }
			
			try
			{
				destroyChatEvents();
				destroyCharStats();
				destroyWorldFilter();
				destroyEchoEvents();
			}
			catch ( Exception e )
			{
                // error logging
                errorLogging.LogError( errorLogFile, e );
            }
		}

		// /////////////////////////////////////////
		// Event Handlers
		// /////////////////////////////////////////
		[ ControlEvent( "ButtonKilledBySortKiller", "Click" ) ]
		[ ControlEvent( "ButtonWitnessSortKiller", "Click" ) ]
		[ ControlEvent( "ButtonWitnessSortVictim", "Click" ) ]
		[ ControlEvent( "ButtonSendUpdate", "Click" ) ]
		[ ControlEvent( "ButtonCheckUpdate", "Click" ) ]
		[ ControlEvent( "ButtonConnect", "Click" ) ]
		[ ControlEvent( "ButtonStatsMe", "Click" ) ]
		[ ControlEvent( "ButtonStatsSelectedPlayer", "Click" ) ]
		[ ControlEvent( "ButtonKilledSortCount", "Click" ) ]
		[ ControlEvent( "ButtonKilledSortKiller", "Click" ) ]
		[ ControlEvent( "ButtonKilledBySortCount", "Click" ) ]
        private void onClick( object sender, ControlEventArgs args )
        {
            // Routes each wired button click by its control id to a sort, an upload, a version
            // check, a connect or a stats lookup. Sort calls pass the last column index + 1, so
            // whole rows move. Any exception, including a count that fails to parse while sorting,
            // is logged rather than raised into the host.
            try
            {
                PushButtonWrapper button = ( PushButtonWrapper )sender;

                switch ( args.Id )
                {
                    
                    case BUTTON_SORT_KILLED_BY_KILLER: // kills sort by killer
                        {
                            DEBUG( "kills sort by killer" );
                            SortList( listKilled, COLUMN_COUNT + 1, COLUMN_NAME, false );
                        } break;

                    case BUTTON_SORT_KILLED_BY_COUNT: // kills sort by count
                        {
                            DEBUG( "kills sort by count" );
                            SortList( listKilled, COLUMN_COUNT + 1, COLUMN_COUNT, true );
                        } break;

                    case BUTTON_SORT_WITNESSED_BY_KILLER: // witnessed sort by killer
                        {
                            DEBUG( "witnessed by sort by killer" );
                            SortList( listWitnessed, COLUMN_TIME + 1, COLUMN_KILLER, false );
                        } break;

                    case BUTTON_SORT_WITNESSED_BY_VICTIM: // witnessed sort by victim
                        {
                            DEBUG( "witnessed by sort by victim" );
                            SortList( listWitnessed, COLUMN_TIME + 1, COLUMN_VICTIM, false );
                        } break;
                    
                    case BUTTON_SEND: // send now
                        {
                            SendUpdate( true );
                        } break;
                    
                    case BUTTON_SORT_KILLED_BY_BY_KILLER: // killed by sort by killer
                        {
                            DEBUG( "killed by sort by killer" );
                            SortList( listKilledBy, COLUMN_COUNT + 1, COLUMN_NAME, false );
                        } break;

                    case BUTTON_SORT_KILLED_BY_BY_COUNT: // killed by sort by count
                        {
                            DEBUG( "killed by sort by count" );
                            SortList( listKilledBy, COLUMN_COUNT + 1, COLUMN_COUNT, true );
                        } break;

                    case BUTTON_CHECK_UPDATE:
                        CheckVersion();
                        break;

                    case BUTTON_CONNECT:
                    {
						// Connect only runs when no valid key is held, so pressing the button
						// while online does nothing.
						if ( !IsEnabled() )
	                    	Connect();
                    } break;

                    case BUTTON_STATS_SELECTED:
                    {
                        // A selection of 0 is treated as nothing selected; otherwise the GUID is
                        // resolved in the world filter, and only a player object is looked up by
                        // name.
                        int selection = Host.Actions.CurrentSelection;
                        if ( selection != 0 )
                        {
                            WorldObject player = mWorld[ selection ];
                            if ( player.ObjectClass == eObjectClass.Player )
                            {
                                GetStats( player.Name );
                            }
                            else
                            {
                                PKOut( "Your current selection is not a player." );
                            }
                        }
                        else
                        {
                            PKOut( "You have no player selected." );
                        }
                    } break;

                    case BUTTON_STATS_SELF:
                    {
                        GetStats( getCharacterName() );
                    } break;

                    default:
                        {
                            DEBUG( "clicked on unknown button" );
                        } break;

                }
            }
            catch ( Exception e )
            {
                // error logging
                errorLogging.LogError( errorLogFile, e );
            }

        }

		private void initEchoEvents()
		{
			// Keeps the host's echo filter so destroyEchoEvents can release it.
			echoFilter = Host.EchoFilter;
			echoFilter.EchoMessage += new EchoMessageEventHandler( echoFilter_EchoMessage );
		}

		private void destroyEchoEvents()
		{
			Marshal.ReleaseComObject( echoFilter );
			echoFilter = null;
		}

		void echoFilter_EchoMessage( IMessage pMsg )
		{
			// Only one message type is acted on; its fields are read by name in KilledPlayer, and
			// every other type passes through untouched.
			switch ( pMsg.Type )
			{
				case 414:
				{
					KilledPlayer( pMsg );
				}
				break;
			}
		}
		
		private bool IsInside( long landblock )
		{
			// True when any bit of the landcell's second-lowest byte is set: 0x12340105 masks to
			// 0x0100 and counts as inside, while 0x12340023 masks to 0 and counts as outside.
			return ( ( landblock & 0x0000FF00 ) != 0 );
		}
		
		private void KilledPlayer( IMessage e )
		{
			try
			{
				// Both IDs come from the message as GUIDs and are resolved through the world
				// filter; unless both sides are known player objects, the message is ignored.
				int killed = Convert.ToInt32( e.get_Value( "killed" ) );
				int killer = Convert.ToInt32( e.get_Value( "killer" ) );
		
		
				WorldObject killerObject = mWorld[ killer ];
				WorldObject killedObject = mWorld[ killed ];

				if ( null != killerObject && killedObject != null
				     && killerObject.ObjectClass == eObjectClass.Player
				     && killedObject.ObjectClass == eObjectClass.Player )
				{
	
						string killerName = killerObject.Name;
						string killedName = killedObject.Name;
						
						int killerLevel = 0;
						int killedLevel = 0;
	
						DateTime currentTime = DateTime.Now;

						// A corpse is expected only for other victims; handleCorpse uses this
						// timestamp to find the kill again.
						if ( killed != m_Me )
						{
							waitingForCorpse[ killedName ] = currentTime;
						}

						// This character's own level comes from character stats; other players use
						// the creature level property when the object has it and stay at 0
						// otherwise.
						if ( killer == m_Me )
						{
							killerLevel = getCharacterLevel();
						}
						else
						{
							if ( killerObject.LongExists( LongValueKey.keyCreatureLevel, out killerLevel ) )
							{
								killerLevel = killerObject.Longs( LongValueKey.keyCreatureLevel, 0 );
							}
						}

						// Without identify data, the name is queued with its role and an identify
						// request is sent; mWorld_ChangeObject applies the reply to the stored
						// Kill.
						if ( !killerObject.HasIdData )
						{
							waitingForIdent[ killerName ] = "killshot";
							Host.Actions.RequestId( killerObject.GUID );
						}


						if ( killed == m_Me )
						{
							killedLevel = getCharacterLevel();
						}
						else
						{
							if ( killedObject.LongExists( LongValueKey.keyCreatureLevel, out killedLevel ) )
							{
								killedLevel = killedObject.Longs( LongValueKey.keyCreatureLevel, 0 );
							}
						}


						if ( !killedObject.HasIdData )
						{
							waitingForIdent[ killedName ] = "victim";
							Host.Actions.RequestId( killedObject.GUID );
						}

						DEBUG( String.Format( "Witnessed GUID:{0:X} \"{1}\" kill GUID:{2:X} \"{3}\" i am {4:X}",
							                  killer, killerName,
							                  killed, killedName,
							                  m_Me ) );
						
						
						// Coordinates stay NaN indoors; outdoors they are taken from the killer's
						// position.
						double ns = Double.NaN;
						double ew = Double.NaN;
						
						if ( !IsInside( Host.Actions.Landcell ) ) killerObject.Coordinates( ref ns, ref ew );


                        // The Kill and the list row share currentTime. FixKill later matches the
                        // Kill on this exact value and the row on its hh:mm:ss text.
                        kills.Add( new Kill( killedObject, killerObject, Host.Actions.Landcell, currentTime ) );
						SetUpdateText( "Waiting: " + ( ++waitingUpdates ) );
						
						// The message's killer is shown in the kill-shot column; the killer column
						// stays unverified until the corpse names the real killer.
						AddKill( null, killedName, killerLevel, killedLevel, killerName, ( float )ns, ( float )ew, Host.Actions.Landcell, currentTime );
						

						// Tallies only count kills between this character and someone else; kills
						// between two other players go to neither list.
						if ( killer == m_Me && killed != m_Me )
						{
							WeKilledPlayer( killedName );
						}
						else if ( killed == m_Me && killer != m_Me )
						{
							KilledByPlayer( killerName );
						}

				}
			}
			catch ( Exception ex )
			{ 
				DEBUG( "An exception happened in KilledPlayer( 0x%x )" );
                // error logging
                errorLogging.LogError( errorLogFile, ex );
			}
		}

        /// <summary>
        /// Appends one witnessed row, with the killer marked unverified in yellow. The time text
        /// uses the 12-hour hh:mm:ss pattern, so FixKill must format with the same pattern to find
        /// the row again.
        /// </summary>
        private void AddKill( string killerName, string victimName, int killerLevel, int victimLevel, string killShot, float ns, float ew, int landCell, DateTime time )
		{
			try
			{
                    ListRow row = listWitnessed.Add();
					row[ COLUMN_KILLER ][ LIST_TEXT ] = "-Unverified-";
					row[ COLUMN_KILL_SHOT ][ LIST_TEXT ] = killShot;
					row[ COLUMN_VICTIM ][ LIST_TEXT ] = victimName;
					row[ COLUMN_TIME ][ LIST_TEXT ] = time.ToString( "hh:mm:ss" );
                    row[ COLUMN_KILLER ].Color = System.Drawing.Color.Yellow;
			}
			catch ( Exception e )
			{
				DEBUG( "An exception happened in AddKill" );
                // error logging
                errorLogging.LogError( errorLogFile, e );
            }
		}

		/// <summary>
		/// Swaps in the killer named by the corpse. Every stored Kill with the exact time and
		/// victim is updated, using the world object when one was found and the bare name
		/// otherwise. In the list, only the first matching row from the top is changed; because hh
		/// is a 12-hour field, 01:05:07 and 13:05:07 give the same text.
		/// </summary>
		private void FixKill( WorldObject killer, string realKiller, string victimName, DateTime timeOfKill )
		{
			foreach ( Kill kill in kills )
			{
				if ( kill.time == timeOfKill && kill.victim.Equals( victimName ) )
				{
					DEBUG( "Kill of " + victimName + " at " + timeOfKill + " updated with real killer \"" + realKiller + "\"" );
					if ( null != killer ) kill.UpdateWithRealKiller( killer );
					else kill.killer = realKiller;
				}
			}



			string time = timeOfKill.ToString( "hh:mm:ss" );
			
			// The exact, case-sensitive text "suicide" shows as a red -Suicide- marker; any other
			// name replaces the unverified text in black.
			bool isSuicide = realKiller.Equals( "suicide" );
			
			for ( int row = 0; row < listWitnessed.RowCount; ++row )
			{
				string aVictim = listWitnessed[ row ][ COLUMN_VICTIM ][ LIST_TEXT ].ToString();
				string aTime = listWitnessed[ row ][ COLUMN_TIME ][ LIST_TEXT ].ToString();
				
				if ( aVictim.Equals( victimName ) && time.Equals( aTime ) )
				{
					if ( isSuicide )
					{
						listWitnessed[ row ][ COLUMN_KILLER ][ LIST_TEXT ] = "-Suicide-";
						listWitnessed[ row ][ COLUMN_KILLER ].Color = System.Drawing.Color.Red;
					}
					else
					{
						listWitnessed[ row ][ COLUMN_KILLER ][ LIST_TEXT ] = realKiller;
						listWitnessed[ row ][ COLUMN_KILLER ].Color = System.Drawing.Color.Black;
					}
					
					break;
				}
			}
		}

		private void WeKilledPlayer( string victimName )
		{
			UpdateList( victimName, listKilled );
		}
		
		/// <summary>
		/// Adds one to the count of every row whose name matches exactly, or appends a new row with
		/// count "1" when none does. Counts are stored as text and parsed back with int.Parse.
		/// Example: with rows Ann 2 and Bob 1, name Ann gives Ann 3, and name Cy appends Cy 1.
		/// </summary>
		private void UpdateList( string name, ListWrapper list )
		{
			bool found = false;
		
			for ( int row = 0; row < list.RowCount; ++row )
			{
				string listName = list[ row ][ COLUMN_NAME ][ LIST_TEXT ].ToString();
				
				if ( listName.Equals( name ) )
				{
					found = true;

					int currentCount = int.Parse( list[ row ][ COLUMN_COUNT ][ LIST_TEXT ].ToString() ) + 1;
					list[ row ][ COLUMN_COUNT ][ LIST_TEXT ] = currentCount.ToString();
				}
			}
			
			if ( !found )
			{
				ListRow row = list.Add();
				
				row[ COLUMN_NAME ][ LIST_TEXT ] = name;
				row[ COLUMN_COUNT ][ LIST_TEXT ] = "1";
			}
		}

		// sorts the rows in place, by name A to Z or by count highest first, each row keeping its cells and colours
		private void SortList( ListWrapper list, int columns, int sortColumn, bool byCount )
		{
			// Bubble sort over the rows: each pass walks from the bottom up and swaps out-of-order
			// neighbours, so after pass n the top n rows are final. Example by count with 1, 3, 2:
			// pass 1 leaves 3 and 2 in place, then swaps 1 and 3, giving 3, 1, 2; pass 2 swaps 1
			// and 2, giving 3, 2, 1. With zero or one row, no pass runs.
			for ( int sorted = 1; sorted < list.RowCount; ++sorted )
			{
				for ( int row = list.RowCount - 1; row >= sorted; --row )
				{
					string above = list[ row - 1 ][ sortColumn ][ LIST_TEXT ].ToString();
					string below = list[ row ][ sortColumn ][ LIST_TEXT ].ToString();

					// Names compare ignoring case; counts compare as integers, so 10 sorts above
					// 9, which a text comparison would not do.
					if ( byCount ? int.Parse( above ) < int.Parse( below ) : String.Compare( above, below, true ) > 0 )
					{
						// Callers pass the last column index + 1 as the column count; a smaller
						// value would leave the trailing cells behind when rows swap.
						for ( int column = 0; column < columns; ++column )
						{
							object text = list[ row ][ column ][ LIST_TEXT ];
							System.Drawing.Color color = list[ row ][ column ].Color;
							list[ row ][ column ][ LIST_TEXT ] = list[ row - 1 ][ column ][ LIST_TEXT ];
							list[ row ][ column ].Color = list[ row - 1 ][ column ].Color;
							list[ row - 1 ][ column ][ LIST_TEXT ] = text;
							list[ row - 1 ][ column ].Color = color;
						}
					}
				}
			}
		}

		private void KilledByPlayer( string killerName )
		{
			UpdateList( killerName, listKilledBy );
		}

		// ICHATEVENTS

		// ICHARACTERSTATS
		private void initCharStats()
		{
			// LoginComplete is the only character event subscribed; the other mCharStats_ handlers
			// are not attached here.
			mCharStats = Host.CharacterStats;
			mCharStats.LoginComplete += new LoginCompleteEventHandler( mCharStats_LoginComplete );
		}

		private void destroyCharStats()
		{
			Marshal.ReleaseComObject( mCharStats );
			mCharStats = null;
		}

		private void mCharStats_StatusMessage( int lType, string bstrText )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_Spellbook_Delete( int SpellDeleted )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_Spellbook_Add( int SpellAdded )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_Logoff( PlayerLogoffType Type )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_LoginComplete()
		{
            // Records this character's GUID before connecting, so kill messages can be compared
            // against it.
            m_Me = mCharStats.Character;
			Connect();
		}
		
		public string getCharacterName()
		{
			return mCharStats.Name;
		}
		
		public int getCharacterLevel()
		{
			return mCharStats.Level;
		}
		
		public string getMonarch()
		{
			// A missing monarch yields an empty string, so the update field is never null.
			return mCharStats.Monarch == null ? "" : mCharStats.Monarch.Name;
		}
		
		public string getServerName()
		{
			return mCharStats.Server;
		}

		private void mCharStats_Login( int Character )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_Death( string bstrText )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ChangeXPS( PlayerXPType Change, int Amount )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ChangeVital( PlayerVitalType Change, int Amount )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ChangeSpellbar( PlayerAddRemoveType Change, int Tab, int Slot, int SpellID )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ChangeShortcut( PlayerAddRemoveType Change, int Slot, int ObjectID )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ChangeSettings( int Settings )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ChangePortalMode( PlayerPortalType Change )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ChangePlayer( PlayerModifyType Change, int StatID )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ChangeFellowship( PlayerFellowshipType Change, int Character )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ChangeEnchantments( PlayerAddRemoveType Change, Enchantment Enchantment )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_CastSpell( PlayerCastType Type, int SpellID, int TargetID )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mCharStats_ActionComplete()
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		// INetworkEvents
		protected void Connect()
		{
			// A random number is added as a field; PerformRequest then appends the server, player
			// and version.
			NameValueCollection collection = new NameValueCollection();
			collection.Add( "rand", ( new Random() ).Next().ToString() );
			
			PerformRequest( REQUEST_ONLINE, "isenabled.php", "POST", collection, true );
		}
		
		public void CheckVersion()
		{
			NameValueCollection collection = new NameValueCollection();
			collection.Add( "rand", ( new Random() ).Next().ToString() );
			PerformRequest( REQUEST_VERSION, "check_version.php", "POST", collection, true );
		}

        public void GetStats( string statsForPlayer )
        {
			// The stats list shows a placeholder until ProcessStatsResults replaces it. If another
			// request is still in flight, PerformRequest returns without sending, and the
			// placeholder stays.
			listStats.Clear();
            ListRow row = listStats.Add();
            row[ 0 ][ LIST_TEXT ] = "Looking up....";
            
			NameValueCollection collection = new NameValueCollection();
			collection.Add( "rand", ( new Random() ).Next().ToString() );
			collection.Add( "search", statsForPlayer );
			
			PerformRequest( REQUEST_GET_STATS, "plugin_player_details.php", "POST", collection, true );
		}



		/// <summary>
		/// Sends one form POST to WEBSITE + page, adding server, player and version to the caller's
		/// collection. Only one request may be in flight: lastRequest records its type and
		/// Webrequest_End resets it. Async requests finish through webRequest_Completed and the
		/// polling timer; sync ones call Webrequest_End directly. Code and text are preset to 400
		/// and null, so nothing stale is taken for a new result.
		/// </summary>
		protected void PerformRequest( int type, string page, string method, NameValueCollection collection, Boolean async )
		{
			try
			{
				if ( lastRequest != REQUEST_NONE )
				{
					USER_DEBUG( "last web request has not finished.  last request was " + lastRequest );
					return;
				}

				collection.Add( "server", getServerName() );
				collection.Add( "player", getCharacterName() );
				
				collection.Add( "version", GetVersion() );
				
				// Sets the process-wide idle timeout for pooled connections to 5000 ms.
				ServicePointManager.MaxServicePointIdleTime = 5000;
				
				requestStartTime = DateTime.Now;
				lastRequest = type;
				
				lastResponseCode = 400;
				lastResponseText = null;
				
				
				String url = WEBSITE + page;
				

				WebClient client = new WebClient();
				
				if ( async )
				{
					DEBUG( "Async request starting: " + url );

					// The result is applied by webRequest_Check on a Windows Forms timer tick,
					// which runs on the UI thread that owns the message loop.
					webTimer = new Timer();
					webTimer.Interval = 100;
					webTimer.Tick += new EventHandler( webRequest_Check );
					webTimer.Start();


					client.UploadValuesCompleted += new UploadValuesCompletedEventHandler( webRequest_Completed );
					client.UploadValuesAsync(new Uri( url ), method, collection );
				}
				else
				{
					DEBUG( "Sync request starting: " + url );

					byte[] response = client.UploadValues( url, method, collection );

                    // Response bytes are decoded as ASCII, so non-ASCII bytes become '?'.
                    string strText = Encoding.ASCII.GetString( response );

					Webrequest_End( 200, strText );
				}
			}
			catch ( WebException e )
			{
				USER_DEBUG( e );

				// A WebException carries the HTTP status when the server answered; otherwise 400
				// is used. Either way the error goes through Webrequest_End, so the pending state
				// is cleared.
				HttpWebResponse errorResponse = e.Response as HttpWebResponse;

				Webrequest_End( null != errorResponse ? ( int )( errorResponse.StatusCode ) : 400,
				                null != e.Response ? e.Response.ToString() : e.Message );
			}
			catch ( Exception e )
			{
				USER_DEBUG( e );
				// Any other failure resets the pending state without calling Webrequest_End, so
				// the lists and the key stay as they were.
				lastRequest = REQUEST_NONE;
				
				lastResponseCode = 400;
				lastResponseText = null;
			}
		}

		private void webRequest_Check( object sender, EventArgs e )
		{
			// A non-null text means webRequest_Completed has stored a result. The handler is then
			// detached and the timer stopped, so Webrequest_End runs once per request.
			if ( lastResponseText != null )
			{
				Webrequest_End( lastResponseCode, lastResponseText );
				webTimer.Tick -= new EventHandler( webRequest_Check );
				webTimer.Stop();
				webTimer = null;
			}
		}

		
		/// <summary>
		/// Builds and posts all pending kills, and does nothing unless IsEnabled holds. The payload
		/// is gzip-compressed XML wrapped in a kills element, Base64 encoded, with an MD5 check
		/// over the Base64 text.
		/// </summary>
		protected void SendUpdate( Boolean async )
		{
			if ( !IsEnabled() ) return;
			
			DEBUG( "Sending update..." );

			Byte[] bytes = null;
			string sBytes = "";
			long updateLength = 0;
			long updateSLength = 0;
			
			MD5CryptoServiceProvider hasher = new MD5CryptoServiceProvider();
			
			try
			{
				System.IO.MemoryStream outputStream = new System.IO.MemoryStream();
				System.IO.Compression.GZipStream gzipStream = new System.IO.Compression.GZipStream( outputStream, System.IO.Compression.CompressionMode.Compress );
				StreamWriter writer = new StreamWriter( gzipStream );
				
				writer.Write( "<kills>" );

				foreach ( Kill kill in kills )
				{
					string killXml = kill.GetKillXML( hasher, serverTimeOffset, onlineKey );
                    writer.Write( killXml );
				}
                writer.Write("</kills>");

				// Closing the writer closes the gzip stream, which writes its final block.
				// MemoryStream.ToArray still works after the close and returns the complete data.
				writer.Close();

				// key holds the compressed byte count and len the Base64 length: 30 compressed
				// bytes give a 40-character string, since Base64 emits 4 characters per 3 bytes,
				// rounded up.
				updateLength = outputStream.ToArray().Length;

				sBytes = Convert.ToBase64String( outputStream.ToArray() );
				updateSLength = sBytes.Length;
			}
			catch ( Exception e )
			{
				DEBUG( "Exeption while building request" );
				DEBUG( e );
				return;
			}
			
			NameValueCollection collection = new NameValueCollection();
			collection.Add( "update", sBytes );

			string check = "";
			bytes = hasher.ComputeHash(Encoding.ASCII.GetBytes( sBytes ) );
			// Lowercase hex of the MD5 digest, two digits per byte, giving 32 characters.
			for ( int i = 0; i < bytes.Length; ++i ) check += bytes[i].ToString( "x2" ).ToLower();
			collection.Add( "check", check );
            collection.Add( "key", "" + updateLength );
            collection.Add( "len", "" + updateSLength );
			
			collection.Add( "me", "" + m_Me );
			collection.Add( "rand", onlineKey );
			
			// Level and monarch are only sent with async updates, so the synchronous update in
			// Shutdown omits them.
			if ( async )
			{
				collection.Add( "level", getCharacterLevel().ToString() );
				collection.Add( "monarch", getMonarch() );
			}

			PerformRequest( REQUEST_SEND_UPDATE, "update.php", "POST", collection, async );
		}

		private void webRequest_Completed( object sender, UploadValuesCompletedEventArgs e )
		{
			try
			{
				// On error, the status comes from the HTTP response when there is one, else 400.
				// The error text is stored so the timer still sees a non-null text and ends the
				// request.
				if ( e.Error != null )
				{
					WebException webError = e.Error as WebException;
					HttpWebResponse errorResponse = null != webError ? webError.Response as HttpWebResponse : null;

					lastResponseCode = null != errorResponse ? ( int )errorResponse.StatusCode : 400;
					lastResponseText = e.Error.ToString();
				}
				else
				{
					Byte[] response = e.Result;

                    string strText = Encoding.ASCII.GetString( response );

					lastResponseCode = 200;
					lastResponseText = strText;
				}
			}
			catch ( Exception exp )
			{
				DEBUG( exp );
			}
		}
		
		private Boolean IsEnabled()
		{
			// A valid key has at least two characters and does not start with '0': "0" and "05"
			// fail, "7" fails on length, and "a1" passes.
			return onlineKey != null && onlineKey.Length > 1 && '0' != onlineKey[ 0 ];
		}
		
		private void CheckResponse( String response )
		{
			// The trimmed server reply becomes the key; anything that fails IsEnabled is
			// normalised to "0".
			onlineKey = response.Trim();
	
			if ( !IsEnabled() )
			{
				onlineKey = "0";
			}
		}

        private void ProcessStatsResults( string strText )
        {
			listStats.Clear();
            string[] lines;
            // A reply that is empty or starts with '0' counts as a failure. Otherwise each
            // newline-separated line is split on tabs into name and value columns; lines Kills TAB
            // 12 and Deaths TAB 3 give two rows.
            if ( strText.Length > 0 && strText[ 0 ] != '0' )
            {
                lines = strText.Split( '\n' );
                foreach ( string line in lines )
                {
                    string[] values = line.Split( '\t' );
                    ListRow row = listStats.Add();
                    row[ 0 ][ LIST_TEXT ] = values[ 0 ];
                    if ( values.Length > 1 ) row[ 1 ][ LIST_TEXT ] = values[ 1 ];
                }
            }
            else
            {
                // On failure, a header row and an empty row come first, then each reply line in
                // the second column.
                ListRow row = listStats.Add();
                row[ 0 ][ LIST_TEXT ] = "Check for details";
                row[ 1 ][ LIST_TEXT ] = " failed.";
                row = listStats.Add();
                lines = strText.Split( '\n' );
                foreach ( string line in lines )
                {
                    row = listStats.Add();
                    row[ 1 ][ LIST_TEXT ] = line;
                }
                
            }
        }
		
		/// <summary>
		/// Applies a finished request. A 200 is handled according to the type in lastRequest. Any
		/// other code clears all three kill lists, writes the error into the witnessed list, drops
		/// pending kills and sets onlineKey to "0", so uploads stop until Connect succeeds. The
		/// finally block always clears the pending state so the next PerformRequest can start.
		/// </summary>
		private void Webrequest_End( int nResultCode, string strText )
		{
			try
			{
				TimeSpan ts = DateTime.Now - requestStartTime;
				
				DEBUG( "Last web request took " + ts.TotalMilliseconds + "ms (" + ts.TotalSeconds + "s)" );
				

				if ( 200 == nResultCode )
				{
					switch ( lastRequest )
					{
						case REQUEST_NONE:
							break;
							
						case REQUEST_VERSION:
						{
							strText = strText.Trim();

							// Compares the assembly version string with the server's trimmed
							// reply; any difference is reported as a newer version.
							if ( GetVersion().Equals( strText ) )
							{
								WriteToChat( "You are running the current version of PKHunter " + strText );
								
							}
							else
							{
								WriteToChat( "A newer version of PKHunter is available!  Upgrade to " + strText + " at http://killboard.example/" );
							}
						} break;
						
						case 2:
							break;
						
						case REQUEST_ONLINE:
						{
							DEBUG( "Server received your update, sends back response: " + strText );
							
							// A valid reply has exactly three space-separated parts: the key, the
							// rating text and the server time in epoch seconds. Any other shape
							// counts as a failed connection.
							string[] results = strText.Split( ' ' );
							
							if ( results.Length == 3 )
							{
								PKOut( "Welcome to PKHunter!" );
								onlineKey = results[ 0 ];
								
								CheckResponse( onlineKey );
								
								if ( IsEnabled() )
								{
									string percent = results[ 1 ];
									int serverTime = int.Parse( results[ 2 ] );
									
									
									// Local epoch seconds come from DateTime.Now, which is local
									// clock time rather than UTC. Example: a local 1000500 and a
									// server 1000000 give an offset of 500.
									TimeSpan sinceEpoch = ( DateTime.Now - new DateTime( 1970, 1, 1 ) );
		
									int localTime = ( int )sinceEpoch.TotalSeconds;
									
									serverTimeOffset = localTime - serverTime;
									
									PKOut( "Your current PK Rating on " + getServerName() + " is " + percent + "." );
									
									DEBUG( "Server time is " + serverTime + " localTime is " + localTime + " offset = " + serverTimeOffset );
								}
								else
								{
									String character = getCharacterName();
									
									PKOut( "This character, \"" + character + "\", is not authorized to use PKHunter. " );
									PKOut( "Please see the PKHunter website at http://killboard.example/ for more information." );
								}
							}
							else
							{
								PKOut( "A connection to PKHunter could not be made by the plugin." );
								PKOut( "Please see the PKHunter website at http://killboard.example/ for more information." );
							}
						} break;
						
						case REQUEST_SEND_UPDATE:
						{
							// The update reply becomes the new key; a reply that fails IsEnabled
							// turns uploads off.
							CheckResponse( strText );
							
							// After a successful upload, the witnessed rows and pending kills are
							// dropped and the counter is reset.
							listWitnessed.Clear();

							kills.Clear();
							waitingUpdates = 0;
							SetUpdateText( "Waiting: 0" );
						} break;

						case REQUEST_GET_STATS:
						{
							ProcessStatsResults( strText );
                        } break;
						
						default:
							DEBUG( "Unknown web request " + lastRequest + " was performed" );
							break;
					}
				}
				else
				{
					DEBUG( "An error occurred during the webrequest:  http error " + nResultCode );

					listKilled.Clear();
					listKilledBy.Clear();
					listWitnessed.Clear();

                    ListRow row = listWitnessed.Add();
                    row[ 0 ][ LIST_TEXT ] = "Could not connect to website";
					row = listWitnessed.Add();
                    row[ 0 ][ LIST_TEXT ] = "Error was: " + nResultCode;
					row = listWitnessed.Add();
                    row[ 0 ][ LIST_TEXT ] = "Please try again later.";

					WriteToChat( "A " + nResultCode + " error occurred during a PKHunter request." );
					WriteToChat( "Further automatic online attempts disabled.  Press 'connect' on the 'About' tab to try to reconnect." );
					SetUpdateText( "" );
					
					kills.Clear();
					waitingUpdates = 0;

					// disable network access, user can attempt to reconnect manually
					onlineKey = "0";
				}
			}
			finally
			{
				lastRequest = REQUEST_NONE;

                lastResponseCode = 400;
                lastResponseText = null;
			}
		}
		
		private void initChatEvents()
		{
		}
		
		private void destroyChatEvents()
		{
			CommandLineText -= new EventHandler<ChatParserInterceptEventArgs>( PluginCore_CommandLineText );
			ChatBoxMessage -= new EventHandler<ChatTextInterceptEventArgs>( PluginCore_ChatBoxMessage );
		}

		private void PluginCore_CommandLineText( object sender, ChatParserInterceptEventArgs e )
		{
		}
		
		private void PluginCore_ChatBoxMessage( object sender, ChatTextInterceptEventArgs e )
		{
		}

        private void WriteToChat(string message)
		{
            try
            {
                Host.Actions.AddChatText( message, 5 );
            }
            catch ( Exception e )
            {
                // error logging
                errorLogging.LogError( errorLogFile, e );
            }
		}

        private void PKOut(string message)
        {
            try
            {
                // Same as WriteToChat, with a prefix naming the plugin.
                Host.Actions.AddChatText( "PKHunter: " + message, 5 );
            }
            catch ( Exception e )
            {
                // error logging
                errorLogging.LogError( errorLogFile, e );
            }
        }

		/// <summary>
		/// Both debug sinks have empty bodies, so their messages are discarded.
		/// </summary>
		public void DEBUG(object message)
		{
		}
		
		private void USER_DEBUG(object message)
        {
        }


		private void initWorldFilter()
		{
			// Only CreateObject and ChangeObject are subscribed; together they feed corpses into
			// handleCorpse and identify replies into the Kill updates.
			mWorld = Host.World;
			mWorld.CreateObject += new CreateObjectEventHandler( mWorld_CreateObject );
			mWorld.ChangeObject += new ChangeObjectEventHandler( mWorld_ChangeObject );
		}

		private void destroyWorldFilter()
		{
			Marshal.ReleaseComObject( mWorld );
			mWorld = null;
		}

		private void mWorld_AcceptTrade( int trader )
		{
		}

        private void mWorld_AddTradeItem(int Item, int side)
        {
        }

		private void mWorld_ChangeObject( WorldObject item, WorldChangeType Change )
		{
			// Only identify replies are handled. Corpse names go to handleCorpse; other names are
			// applied only when queued in waitingForIdent.
			if ( Change == WorldChangeType.IdentReceived )
			{
				string itemName = item.Strings( StringValueKey.keyName, "" );
				
				bool foundName = false;
				
				try
				{
					// The indexer throws for an absent name; the exception is caught, and
					// foundName stays false.
					foundName = null != waitingForIdent[ itemName ];
				}
				catch ( Exception )
				{
				}

                if (itemName.StartsWith("Corpse of "))
                {
                    handleCorpse( item );
                }
                else if ( foundName )
				{
					// Each Kill takes at most one update, checked in the order victim, kill shot,
					// killer; the count is only logged.
					int killsUpdated = 0;
				
					foreach ( Kill kill in kills )
					{
						if ( kill.victim.Equals( itemName ) )
						{
							kill.UpdateVictim( item );
							killsUpdated++;
						}
						else if ( kill.killshot.Equals( itemName ) )
						{
							kill.UpdateKillShot( item );
							killsUpdated++;
						}
						else if ( itemName.Equals( kill.killer ) )
						{
							kill.UpdateWithRealKiller( item );
							killsUpdated++;
						}
					}
					
					DEBUG( "Got ident for " + itemName + ", updated " + killsUpdated + " kill records." );
					
					// The name leaves the queue after one reply, so later identify data for it is
					// ignored until KilledPlayer queues it again.
					waitingForIdent.Remove( itemName );
				}
			}
		}

		private void mWorld_CreateObject( WorldObject item )
		{
            // A corpse that already carries identify data is handled now; otherwise an identify
            // request is sent, and the reply comes back through mWorld_ChangeObject.
            string itemName = item.Strings(StringValueKey.keyName, "");
            if (itemName.StartsWith("Corpse of "))
            {
                if (item.HasIdData)
                {
                    handleCorpse(item);
                }
                else
                {
                    Host.Actions.RequestId(item.GUID);
                }
            }
        }

        /// <summary>
        /// Matches a corpse to a witnessed kill by victim name and reads the real killer from its
        /// full description. Example: "Corpse of Ann" gives the victim Ann, and the description
        /// "Killed By Bob." gives the killer Bob once the prefix and the last character are cut.
        /// Corpses with no pending timestamp are skipped, but the expiry sweep at the end runs for
        /// every corpse.
        /// </summary>
        private void handleCorpse(WorldObject item)
        {
			string itemName = item.Strings( StringValueKey.keyName, "" );
			
			string victim = itemName.Substring( "Corpse of ".Length );

			object killTime = null;

            try
            {
                // An absent name throws and is caught, leaving killTime null.
                killTime = waitingForCorpse[victim];
            }
            catch (Exception ex)
            {

            }

            if (killTime != null)
            {
                DEBUG("Saw update of corpse: " + victim);
                string description;
                if (item.StringExists(StringValueKey.keyFullDescription, out description))
                {
                    string use = item.Strings(StringValueKey.keyFullDescription, "");

                    // The description must start with the 10-character "Killed By " prefix and end
                    // with one trailing character, which the next step removes.
                    String killer = use.Substring("Killed By ".Length);

                    WorldObject realKiller = null;

                    killer = killer.Remove(killer.Length - 1);

                    int killerLevel = 0;

                    DEBUG("\"" + victim + "\" was killed by \"" + killer + "\"");

                    try
                    {
                        // The killer is found by exact name in the world; when level data is
                        // missing, an identify request is queued under the role killer. If nobody
                        // is found, FixKill gets only the name.
                        WorldIterator iter = mWorld.get_ByName(killer);
                        if (iter.Next(ref realKiller))
                        {
                            if (realKiller.LongExists(LongValueKey.keyCreatureLevel, out killerLevel))
                            {
                                killerLevel = realKiller.Longs(LongValueKey.keyCreatureLevel, 0);
                            }
                            else
                            {
                                waitingForIdent[killer] = "killer";
                                Host.Actions.RequestId(realKiller.GUID);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DEBUG("could not get level for killer \"" + killer + "\"");
                        DEBUG(e);
                    }


                    FixKill(realKiller, killer, victim, (DateTime)killTime);
                    // The key stays with a null value, so later corpses of the same victim skip
                    // it, and the sweep below leaves null entries alone.
                    waitingForCorpse[victim] = null;
                }
            }

            // Iterates over a copy because removing from a Dictionary while enumerating it throws.
            // Timestamps more than five seconds old are dropped, so a corpse seen later than that
            // no longer updates the kill.
            foreach (KeyValuePair<string, object> p in new List<KeyValuePair<string, object>>(waitingForCorpse))
            {
                if (p.Value == null) continue;

                DateTime dt = (DateTime)p.Value;

                TimeSpan span = DateTime.Now - dt;

                if (span.TotalSeconds > 5)
                {
                    waitingForCorpse.Remove(p.Key);
                }
            }
		}

		private void mWorld_DeclineTrade( int trader )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mWorld_EndTrade( int reason )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mWorld_EnterTrade( int trader, int tradee )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mWorld_FailToAddTradeItem( int Item, int reason )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mWorld_MoveObject( WorldObject pObject )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mWorld_ReleaseDone()
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mWorld_ReleaseObject( WorldObject pObject )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		private void mWorld_ResetTrade( int trader )
		{
			throw new Exception( "The method or operation is not implemented." );
		}
		
        private void SetUpdateText(String text)
		{
			LabelPendingUpdates.Text = text;
		}

		public string GetVersion()
		{
			// The version of the plugin's assembly as text, sent with each request and compared in
			// the version check.
			return GetType().Module.Assembly.GetName().Version.ToString();
		}

		/// <summary>
		/// Set in Startup to the running plugin object.
		/// </summary>
		public static PluginCore instance;
	
		/// <summary>
		/// Control ids compared with args.Id in onClick.
		/// </summary>
		private const int BUTTON_SORT_KILLED_BY_KILLER = 1501;
		private const int BUTTON_SORT_KILLED_BY_COUNT = 1502;
		
		private const int BUTTON_SORT_KILLED_BY_BY_KILLER = 1601;
		private const int BUTTON_SORT_KILLED_BY_BY_COUNT = 1602;
		
		private const int BUTTON_SORT_WITNESSED_BY_KILLER = 1401;
		private const int BUTTON_SORT_WITNESSED_BY_VICTIM = 1402;

		private const int BUTTON_SEND = 1405;
		
		private const int BUTTON_CHECK_UPDATE = 1701;
		private const int BUTTON_CONNECT = 1702;
        private const int BUTTON_STATS_SELECTED = 1801;
        private const int BUTTON_STATS_SELF = 1802;

        [ControlReference("ButtonKilledSortKiller")]
        private PushButtonWrapper ButtonKilledSortKiller;
        
        [ControlReference("ButtonKilledSortCount")]
        private PushButtonWrapper ButtonKilledSortCount;

        [ControlReference("ButtonKilledBySortKiller")]
        private PushButtonWrapper ButtonKilledBySortKiller;
        
        [ControlReference("ButtonKilledBySortCount")]
        private PushButtonWrapper ButtonKilledBySortCount;

        [ControlReference("ButtonWitnessSortKiller")]
        private PushButtonWrapper ButtonWitnessSortKiller;
        
        [ControlReference("ButtonWitnessSortVictim")]
        private PushButtonWrapper ButtonWitnessSortVictim;

		[ControlReference("ButtonSendUpdate")]
        private PushButtonWrapper ButtonSendUpdate;
        
        [ControlReference("ButtonConnect")]
        private PushButtonWrapper ButtonConnect;

        [ControlReference("ButtonCheckUpdate")]
        private PushButtonWrapper ButtonCheckUpdate;

        [ControlReference("ButtonStatsSelectedPlayer")]
        private PushButtonWrapper ButtonStatsSelectedPlayer;

        [ControlReference("ButtonStatsMe")]
        private PushButtonWrapper ButtonStatsMe;

        [ControlReference("LabelPendingUpdates")]
        private StaticWrapper LabelPendingUpdates;

        /// <summary>
        /// Name and count tally of players this character killed; listKilledBy holds the players
        /// who killed it.
        /// </summary>
        [ControlReference("ListKilled")]
        private ListWrapper listKilled;
        
        [ControlReference("ListKilledBy")]
        private ListWrapper listKilledBy;
        
        /// <summary>
        /// Witnessed kills, with columns for killer, kill shot, victim and hh:mm:ss time; also
        /// reused for error messages when a request fails.
        /// </summary>
        [ControlReference("ListWitness")]
        private ListWrapper listWitnessed;

        /// <summary>
        /// The stats reply in two columns, or a placeholder or failure text.
        /// </summary>
        [ControlReference("ListStats")]
        private ListWrapper listStats;

	}
}
