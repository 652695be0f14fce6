// The runner: loads a plugin as Decal would and plays the game from typed commands, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Interop.Filters;
using ControlEventArgs = Decal.Adapter.ControlEventArgs;
using Message = Decal.Interop.Filters.Message;

namespace Decal
{
    public class Game
    {
        // each command and its arguments: n a number, s a word
        private static readonly Dictionary<string, string> commands = new Dictionary<string, string>
        {
            { "login", "nsnsn" }, { "player", "nsnsnnn" }, { "kill", "nn" }, { "corpse", "nss" },
            { "select", "n" }, { "click", "s" }, { "show", "" }
        };

        private readonly PluginBase plugin;
        private readonly PluginHost host = new PluginHost();
        private readonly Dictionary<string, ControlWrapper> controls = new Dictionary<string, ControlWrapper>();

        public Game( string pluginFile )
        {
            Assembly assembly = Assembly.LoadFrom( pluginFile );
            Type type = assembly.GetTypes().First( t => t.IsSubclassOf( typeof( PluginBase ) ) );
            plugin = ( PluginBase )Activator.CreateInstance( type );
            plugin.Host = host;
            plugin.Path = System.IO.Path.GetDirectoryName( System.IO.Path.GetFullPath( pluginFile ) ) + System.IO.Path.DirectorySeparatorChar;

            XDocument view = XDocument.Load( assembly.GetManifestResourceStream( type.GetCustomAttribute<ViewAttribute>().Resource ) );
            foreach ( XElement element in view.Descendants().Where( e => e.Attribute( "name" ) != null ) )
            {
                string kind = element.Name.LocalName;
                // Every named element that is not a list or a label becomes a push button here,
                // whereas Decal builds each kind of control the view names.
                ControlWrapper control = kind == "list" ? new ListWrapper { Columns = ( int )element.Attribute( "columns" ) }
                    : kind == "label" ? new StaticWrapper { Text = ( string )element.Attribute( "text" ) }
                    : ( ControlWrapper )new PushButtonWrapper();
                control.Id = ( int? )element.Attribute( "id" ) ?? 0;
                controls[ ( string )element.Attribute( "name" ) ] = control;
            }

            BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach ( FieldInfo field in type.GetFields( members ) )
                foreach ( ControlReferenceAttribute reference in field.GetCustomAttributes<ControlReferenceAttribute>() )
                    field.SetValue( plugin, controls[ reference.Control ] );

            if ( type.IsDefined( typeof( WireUpControlEventsAttribute ) ) )
                foreach ( MethodInfo method in type.GetMethods( members ) )
                    foreach ( ControlEventAttribute handler in method.GetCustomAttributes<ControlEventAttribute>().Where( a => a.EventName == "Click" ) )
                        controls[ handler.Control ].Click += ( EventHandler<ControlEventArgs> )Delegate.CreateDelegate( typeof( EventHandler<ControlEventArgs> ), plugin, method );

            plugin.Start();
        }

        public void Run( string line )
        {
            string[] words = line.Split( ( char[] )null, StringSplitOptions.RemoveEmptyEntries );
            string arguments;
            if ( words.Length == 0 ) return;
            if ( !commands.TryGetValue( words[ 0 ], out arguments ) || arguments.Length != words.Length - 1 )
            {
                Console.WriteLine( "unknown command: " + line );
                return;
            }

            int[] n = new int[ words.Length ];
            for ( int i = 1; i < words.Length; ++i )
            {
                if ( arguments[ i - 1 ] == 'n' && !( words[ i ].StartsWith( "0x" )
                    ? int.TryParse( words[ i ].Substring( 2 ), NumberStyles.HexNumber, null, out n[ i ] )
                    : int.TryParse( words[ i ], out n[ i ] ) ) )
                {
                    Console.WriteLine( "bad number: " + words[ i ] );
                    return;
                }
            }

            switch ( words[ 0 ] )
            {
                case "login":
                    AddPlayer( n[ 1 ], words[ 2 ], n[ 3 ], "", 0, 0, 0 );
                    host.CharacterStats.Character = n[ 1 ];
                    host.CharacterStats.Name = words[ 2 ];
                    host.CharacterStats.Level = n[ 3 ];
                    host.CharacterStats.Server = words[ 4 ];
                    host.Actions.Landcell = n[ 5 ];
                    host.CharacterStats.Login();
                    break;

                case "player":
                    AddPlayer( n[ 1 ], words[ 2 ], n[ 3 ], words[ 4 ], n[ 5 ], n[ 6 ], n[ 7 ] );
                    break;

                case "kill":
                    host.EchoFilter.Receive( new Message( 414, new Dictionary<string, object> { { "killer", n[ 1 ] }, { "killed", n[ 2 ] } } ) );
                    break;

                case "corpse":
                    WorldObject corpse = new WorldObject { GUID = n[ 1 ], Name = "Corpse of " + words[ 2 ], ObjectClass = eObjectClass.Corpse };
                    corpse.strings[ ( int )StringValueKey.keyFullDescription ] = "Killed By " + words[ 3 ] + ".";
                    host.World.Add( corpse );
                    break;

                case "select":
                    host.Actions.CurrentSelection = n[ 1 ];
                    break;

                case "click":
                    ControlWrapper control;
                    if ( !controls.TryGetValue( words[ 1 ], out control ) ) Console.WriteLine( "unknown control: " + words[ 1 ] );
                    else control.Click?.Invoke( control, new ControlEventArgs( control.Id ) );
                    break;

                case "show":
                    foreach ( KeyValuePair<string, ControlWrapper> pair in controls )
                    {
                        ListWrapper list = pair.Value as ListWrapper;
                        if ( pair.Value is StaticWrapper ) Console.WriteLine( pair.Key + ": " + ( ( StaticWrapper )pair.Value ).Text );
                        if ( list == null ) continue;
                        Console.WriteLine( pair.Key + ": " + list.RowCount + " rows" );
                        foreach ( ListRow row in list.Rows )
                            Console.WriteLine( "  " + string.Join( " | ", row.Cells.Select( cell => cell[ 0 ] + " (" + cell.Color.Name + ")" ) ) );
                    }
                    break;
            }

            // the game answers the appraisals asked for while the command ran
            while ( host.Actions.IdRequests.Count > 0 )
            {
                WorldObject item = host.World[ host.Actions.IdRequests.Dequeue() ];
                if ( item != null ) host.World.Identify( item );
            }
        }

        public void End()
        {
            plugin.Stop();
        }

        private void AddPlayer( int guid, string name, int level, string patron, int monarch, int northSouth, int eastWest )
        {
            WorldObject player = new WorldObject { GUID = guid, Name = name, ObjectClass = eObjectClass.Player, northSouth = northSouth, eastWest = eastWest };
            player.longs[ ( int )LongValueKey.keyCreatureLevel ] = level;
            player.longs[ 218103820 ] = monarch;
            player.strings[ 35 ] = patron;
            host.World.Add( player );
        }

        // mono Decal.exe PATH/TO/PLUGIN.dll, under xvfb-run -a
        [ STAThread ]
        public static void Main( string[] args )
        {
            Control invoker = new Control();
            invoker.CreateControl();
            Game game = new Game( args[ 0 ] );

            new Thread( () =>
            {
                string line;
                while ( ( line = Console.ReadLine() ) != null )
                {
                    invoker.Invoke( new Action( () =>
                    {
                        try { game.Run( line ); }
                        catch ( Exception e ) { Console.WriteLine( "the plugin threw: " + e ); }
                    } ) );
                }
                invoker.Invoke( new Action( () => { game.End(); Application.Exit(); } ) );
            } ) { IsBackground = true }.Start();

            Application.Run();
        }
    }
}
