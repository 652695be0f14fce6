// A stand-in for the Decal host's adapter: the plugin base class, its attributes and the view's control wrappers.
using System;
using System.Collections.Generic;
using System.Drawing;
using Decal.Interop.Filters;

namespace Decal.Adapter
{
    public abstract class PluginBase
    {
        public Wrappers.PluginHost Host { get; internal set; }

        // the plugin's folder, ending in a separator
        public string Path { get; internal set; }

        /// <summary>
        /// Nothing here ever raises these two events, whereas Decal raises them when the player
        /// types a command and when chat text arrives.
        /// </summary>
        public event EventHandler<ChatParserInterceptEventArgs> CommandLineText;
        public event EventHandler<ChatTextInterceptEventArgs> ChatBoxMessage;

        protected abstract void Startup();
        protected abstract void Shutdown();

        internal void Start() { Startup(); }
        internal void Stop() { Shutdown(); }
    }

    public class ChatParserInterceptEventArgs : EventArgs { }
    public class ChatTextInterceptEventArgs : EventArgs { }

    public class ControlEventArgs : EventArgs
    {
        public ControlEventArgs( int id ) { Id = id; }
        public int Id { get; private set; }
    }

    [ AttributeUsage( AttributeTargets.Class ) ]
    public class WireUpControlEventsAttribute : Attribute { }

    [ AttributeUsage( AttributeTargets.Class ) ]
    public class ViewAttribute : Attribute
    {
        public ViewAttribute( string resource ) { Resource = resource; }
        public string Resource { get; private set; }
    }

    [ AttributeUsage( AttributeTargets.Field ) ]
    public class ControlReferenceAttribute : Attribute
    {
        public ControlReferenceAttribute( string control ) { Control = control; }
        public string Control { get; private set; }
    }

    [ AttributeUsage( AttributeTargets.Method, AllowMultiple = true ) ]
    public class ControlEventAttribute : Attribute
    {
        public ControlEventAttribute( string control, string eventName ) { Control = control; EventName = eventName; }
        public string Control { get; private set; }
        public string EventName { get; private set; }
    }
}

namespace Decal.Adapter.Wrappers
{
    public class PluginHost
    {
        public HooksWrapper Actions { get; } = new HooksWrapper();
        public CharacterStats CharacterStats { get; } = new CharacterStats();
        public World World { get; } = new World();
        public EchoFilter EchoFilter { get; } = new EchoFilter();
    }

    public class HooksWrapper
    {
        // appraisals asked for, answered once the current event has returned
        internal readonly Queue<int> IdRequests = new Queue<int>();

        public int CurrentSelection { get; internal set; }
        public int Landcell { get; internal set; }

        /// <summary>
        /// Prints the text to the console and ignores the colour, where Decal's AddChatText shows
        /// it in the game's chat window in that colour.
        /// </summary>
        public void AddChatText( string text, int color ) { Console.WriteLine( text ); }
        /// <summary>
        /// Only queues the guid for the runner to answer after the current command, rather than
        /// asking the game server for an appraisal as Decal does.
        /// </summary>
        public void RequestId( int guid ) { IdRequests.Enqueue( guid ); }
    }

    public class ControlWrapper
    {
        public int Id { get; internal set; }
        internal EventHandler<ControlEventArgs> Click;
    }

    public class PushButtonWrapper : ControlWrapper { }

    public class StaticWrapper : ControlWrapper
    {
        public string Text { get; set; }
    }

    public class ListWrapper : ControlWrapper
    {
        internal readonly List<ListRow> Rows = new List<ListRow>();
        internal int Columns;

        public int RowCount { get { return Rows.Count; } }
        public ListRow this[ int row ] { get { return Rows[ row ]; } }

        public ListRow Add()
        {
            ListRow row = new ListRow( Columns );
            Rows.Add( row );
            return row;
        }

        public void Clear() { Rows.Clear(); }
    }

    public class ListRow
    {
        internal readonly ListCell[] Cells;

        internal ListRow( int columns )
        {
            Cells = new ListCell[ columns ];
            for ( int i = 0; i < columns; ++i ) Cells[ i ] = new ListCell();
        }

        public ListCell this[ int column ] { get { return Cells[ column ]; } }
    }

    // one cell: its text (index 0) and icon (index 1), and its colour
    public class ListCell
    {
        private readonly object[] data = { "", 0 };

        public object this[ int index ] { get { return data[ index ]; } set { data[ index ] = value; } }
        public Color Color { get; set; } = Color.White;
    }
}
