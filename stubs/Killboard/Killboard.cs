// A stand-in for the killboard website: answers the plugin's four pages on a loopback prefix.
// Its isenabled.php is the plugin's licence check and always refuses.
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;

public class Killboard
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string version;
    private readonly string store;

    // prefix such as http://127.0.0.1:8089/, the latest version, the store file of kills
    public Killboard( string prefix, string version, string store )
    {
        listener.Prefixes.Add( prefix );
        this.version = version;
        this.store = store;
    }

    public static void Main( string[] args )
    {
        new Killboard( args[ 0 ], args[ 1 ], args[ 2 ] ).Start();
        Console.WriteLine( "Killboard stand-in on " + args[ 0 ] );
        Thread.Sleep( Timeout.Infinite );
    }

    public void Start()
    {
        listener.Start();
        new Thread( Serve ) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while ( true )
        {
            HttpListenerContext context = listener.GetContext();
            NameValueCollection form = HttpUtility.ParseQueryString( new StreamReader( context.Request.InputStream ).ReadToEnd() );
            string answer = Answer( context.Request.Url.AbsolutePath, form );
            if ( answer == null ) context.Response.StatusCode = 404;
            byte[] bytes = Encoding.UTF8.GetBytes( answer ?? "Not found" );
            context.Response.OutputStream.Write( bytes, 0, bytes.Length );
            context.Response.Close();
        }
    }

    private string Answer( string page, NameValueCollection form )
    {
        switch ( page )
        {
            case "/isenabled.php":
                return "0 0 " + DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            case "/check_version.php":
                return version;

            case "/update.php":
                string update = form[ "update" ];
                // check is the MD5 of the base64 text, key the length of the gzipped kills it holds
                if ( update == null || Md5( update ) != form[ "check" ] || Convert.FromBase64String( update ).Length.ToString() != form[ "key" ] ) return "0";
                string kills;
                using ( GZipStream gzip = new GZipStream( new MemoryStream( Convert.FromBase64String( update ) ), CompressionMode.Decompress ) )
                    kills = new StreamReader( gzip ).ReadToEnd();
                foreach ( Match kill in Regex.Matches( kills, "<k (.*?) f=\"(\\w*)\" />" ) )
                    if ( Md5( kill.Groups[ 1 ].Value + form[ "rand" ] ) == kill.Groups[ 2 ].Value )
                        File.AppendAllText( store, kill.Value + "\n" );
                return form[ "rand" ];

            case "/plugin_player_details.php":
                string name = form[ "search" ];
                XElement[] stored = File.Exists( store )
                    ? File.ReadAllLines( store ).Where( line => line.Trim() != "" ).Select( XElement.Parse ).ToArray() : new XElement[ 0 ];
                int killed = stored.Count( k => name == ( string.IsNullOrEmpty( ( string )k.Attribute( "k" ) ) ? ( string )k.Attribute( "s" ) : ( string )k.Attribute( "k" ) ) );
                int died = stored.Count( k => name == ( string )k.Attribute( "v" ) );
                if ( killed + died == 0 ) return "0\nNo record of " + name + " on the killboard.";
                return "Kills\t" + killed + "\nDeaths\t" + died;
        }
        return null;
    }

    private static string Md5( string text )
    {
        using ( MD5 md5 = MD5.Create() )
            return string.Concat( md5.ComputeHash( Encoding.ASCII.GetBytes( text ) ).Select( b => b.ToString( "x2" ) ) );
    }
}
