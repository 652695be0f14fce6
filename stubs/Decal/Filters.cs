// A stand-in for the game client's side of Decal: the character, the world's objects and the server's messages.
using System.Collections.Generic;
using System.Linq;

namespace Decal.Interop.Filters
{
    public enum eObjectClass { Unknown, Player, Corpse }
    public enum LongValueKey { keyCreatureLevel = 25 }
    public enum StringValueKey { keyName = 1, keyFullDescription = 16 }
    public enum WorldChangeType { IdentReceived }

    // named by the plugin's handlers, which are not hooked
    public enum PlayerLogoffType { }
    public enum PlayerXPType { }
    public enum PlayerVitalType { }
    public enum PlayerAddRemoveType { }
    public enum PlayerPortalType { }
    public enum PlayerModifyType { }
    public enum PlayerFellowshipType { }
    public enum PlayerCastType { }
    public class Enchantment { }

    public delegate void LoginCompleteEventHandler();
    public delegate void CreateObjectEventHandler( WorldObject pObject );
    public delegate void ChangeObjectEventHandler( WorldObject pObject, WorldChangeType Change );
    public delegate void EchoMessageEventHandler( IMessage pMsg );

    public class AllegianceInfo
    {
        public string Name { get; internal set; }
    }

    public class CharacterStats
    {
        public int Character { get; internal set; }
        public string Name { get; internal set; }
        public int Level { get; internal set; }
        public string Server { get; internal set; }
        public AllegianceInfo Monarch { get; internal set; }

        public event LoginCompleteEventHandler LoginComplete;

        internal void Login() { LoginComplete?.Invoke(); }
    }

    public class WorldObject
    {
        // what an appraisal reveals
        internal readonly Dictionary<int, int> longs = new Dictionary<int, int>();
        internal readonly Dictionary<int, string> strings = new Dictionary<int, string>();
        internal double northSouth, eastWest;

        public string Name { get; internal set; }
        public int GUID { get; internal set; }
        public eObjectClass ObjectClass { get; internal set; }
        public bool HasIdData { get; internal set; }

        public bool LongExists( LongValueKey key, out int value )
        {
            value = 0;
            return HasIdData && longs.TryGetValue( ( int )key, out value );
        }

        public int Longs( LongValueKey key, int defaultValue )
        {
            int value;
            return LongExists( key, out value ) ? value : defaultValue;
        }

        public bool StringExists( StringValueKey key, out string value )
        {
            value = key == StringValueKey.keyName ? Name : null;
            return value != null || HasIdData && strings.TryGetValue( ( int )key, out value );
        }

        public string Strings( StringValueKey key, string defaultValue )
        {
            string value;
            return StringExists( key, out value ) ? value : defaultValue;
        }

        public void Coordinates( ref double ns, ref double ew )
        {
            ns = northSouth;
            ew = eastWest;
        }
    }

    public class WorldIterator
    {
        private readonly IEnumerator<WorldObject> objects;

        internal WorldIterator( IEnumerable<WorldObject> objects ) { this.objects = objects.GetEnumerator(); }

        public bool Next( ref WorldObject item )
        {
            if ( !objects.MoveNext() ) return false;
            item = objects.Current;
            return true;
        }
    }

    public class World
    {
        /// <summary>
        /// Objects are only ever added here and there is no ReleaseObject event, unlike Decal's
        /// world filter, which drops objects the client releases.
        /// </summary>
        internal readonly Dictionary<int, WorldObject> objects = new Dictionary<int, WorldObject>();

        public event CreateObjectEventHandler CreateObject;
        public event ChangeObjectEventHandler ChangeObject;

        public WorldObject this[ int guid ]
        {
            get
            {
                WorldObject item;
                return objects.TryGetValue( guid, out item ) ? item : null;
            }
        }

        public WorldIterator get_ByName( string name )
        {
            return new WorldIterator( objects.Values.Where( item => item.Name == name ).ToList() );
        }

        internal void Add( WorldObject item )
        {
            objects[ item.GUID ] = item;
            CreateObject?.Invoke( item );
        }

        internal void Identify( WorldObject item )
        {
            // Only sets the flag: the appraisal data is whatever the runner stored when it made
            // the object, while under Decal it is filled from the server's reply before
            // IdentReceived is raised.
            item.HasIdData = true;
            ChangeObject?.Invoke( item, WorldChangeType.IdentReceived );
        }
    }

    public interface IMessage
    {
        int Type { get; }
        object get_Value( string name );
    }

    internal class Message : IMessage
    {
        private readonly Dictionary<string, object> fields;

        internal Message( int type, Dictionary<string, object> fields )
        {
            Type = type;
            this.fields = fields;
        }

        public int Type { get; private set; }
        public object get_Value( string name ) { return fields[ name ]; }
    }

    public class EchoFilter
    {
        public event EchoMessageEventHandler EchoMessage;

        internal void Receive( IMessage message ) { EchoMessage?.Invoke( message ); }
    }
}

namespace Decal.Interop.Net
{
    public class WebRequest { }
}
