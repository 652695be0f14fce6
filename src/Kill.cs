/*
 * Records one player kill: who landed the killing blow, who died, and optionally a separate
 * credited killer, each with level, patron and monarch values read from game world objects when
 * present. The world-object constructor takes map coordinates from the killing-shot object only
 * when the land cell is outdoors. The string-based constructor takes plain values and leaves the
 * coordinates as NaN. UpdateWithRealKiller can be called afterwards to fill the killer fields.
 * GetKillXML flattens every field into one attribute string, adds an MD5 digest of that string
 * plus a key, and returns a single XML element.
 */
using System;
using Decal.Adapter;
using System.Windows.Forms;
using System.Security.Cryptography;
using Decal.Interop.Filters;

namespace PKHunter
{
    public class Kill
    {
        /// <summary>
        /// These property keys are shared by all three Update methods, and each is read only after
        /// an existence check.
        /// </summary>
        private const LongValueKey LevelKey = LongValueKey.keyCreatureLevel;
        private const LongValueKey MonarchKey = (LongValueKey)218103820;
        private const StringValueKey PatronKey = (StringValueKey)35;

        public string victim;			
        public int victim_level;					
        public string victim_patron;				
        public int victim_monarch;					
        public string killshot;					
        public int killshot_level;					
        public string killshot_patron;				
        public int killshot_monarch;				
        public string killer;								
        public int killer_level;					
        public string killer_patron;				
        public int killer_monarch;                  
        public int landCell;
        public DateTime time;						

        /// <summary>
        /// These stay NaN unless the first constructor runs for an outdoor cell; when they are not
        /// set, the XML carries NaN in ns and ew.
        /// </summary>
        private double northSouth = Double.NaN;		
        private double eastWest = Double.NaN;

        public Kill(WorldObject victim,WorldObject killshot,int landCell, DateTime time)
        {
            this.time = time;

            UpdateKillShot(killshot);
            UpdateVictim(victim);

            // Coordinates are requested only outdoors; indoors both values keep their NaN
            // defaults.
            if (!IsInside(landCell))
                killshot.Coordinates(ref northSouth, ref eastWest);
           
            this.landCell = landCell;
        }

        //checks if the player is in a dungeon
        private Boolean IsInside(long landblock)
        {

            // Only bits 8 to 15 are tested: 0x12340021 masks to 0 and counts as outdoors, while
            // 0x12340105 masks to 0x0100 and counts as inside.
            if ((landblock & 0xff00) == 0x0000)
                return false;
            else
                return true;
        }

        public void UpdateKillShot(WorldObject person)
        {
            killshot = person.Name;
            int temp;
            string temp2;

            // LongExists only tests presence here, and the value is then read through Longs with a
            // default of 0, so an absent key leaves the field at its previous value.
            if (person.LongExists(LevelKey, out temp))
                killshot_level = person.Longs(LevelKey, 0);

            if (person.LongExists(MonarchKey, out temp))
                killshot_monarch = person.Longs(MonarchKey, 0);

            if (person.StringExists(PatronKey, out temp2))
                killshot_patron = person.Strings(PatronKey, null);
        }

        public void UpdateVictim(WorldObject person)
        {
            victim = person.Name;
            int temp;
            string temp2;

            if (person.LongExists(LevelKey, out temp))
                victim_level = person.Longs(LevelKey, 0);

            if (person.LongExists(MonarchKey, out temp))
                victim_monarch = person.Longs(MonarchKey, 0);

            if (person.StringExists(PatronKey, out temp2))
                victim_patron = person.Strings(PatronKey, null);
        }

        /// <summary>
        /// Uses the same reads as UpdateKillShot but fills the killer fields; until this runs,
        /// killer is null and GetKillXML writes it as an empty string.
        /// </summary>
        public void UpdateWithRealKiller(WorldObject person)
        {
            killer = person.Name;
            int temp;
            string temp2;

            if (person.LongExists(LevelKey, out temp))
                killer_level = person.Longs(LevelKey, 0);

            if (person.LongExists(MonarchKey, out temp))
                killer_monarch = person.Longs(MonarchKey, 0);

            if (person.StringExists(PatronKey, out temp2))
                killer_patron = person.Strings(PatronKey, null);
        }

        /// <summary>
        /// No world objects are involved, so the monarch and patron fields keep their defaults (0
        /// and null) and the coordinates stay NaN.
        /// </summary>
        public Kill(string killer,int killer_level,string victim,int victim_level,string killshot,int landCell,DateTime time)
        {
            this.killer = killer;
            this.killer_level = killer_level;
            this.victim = victim;
            this.victim_level = victim_level;
            this.killshot = killshot;
            this.landCell = landCell;
            this.time = time;
        }

        public string GetKillXML(MD5CryptoServiceProvider hasher, int serverTimeOffset, string onlineKey)
        {
            TimeSpan epochTimespan =
                     time - new DateTime(1970, 1, 1);

            // The value is seconds since the Unix epoch minus the server offset: a time 100
            // seconds after the epoch with an offset of 10 gives 90.
            int epochTime = (int)epochTimespan.TotalSeconds - serverTimeOffset;

            // Sixteen attributes appear in a fixed order, and the digest is computed over exactly
            // this text, so changing the order or formatting changes the f value.
            String killString =   "k=\"{0}\" " +
                                  "kl=\"{1:d}\" " +
                                  "km=\"{2:d}\" " +
                                  "kp=\"{3}\" " +
                                  "v=\"{4}\" " +
                                  "vl=\"{5:d}\" " +
                                  "vm=\"{6:d}\" " +
                                  "vp=\"{7}\" " +
                                  "s=\"{8}\" " +
                                  "sl=\"{9:d}\" " +
                                  "sm=\"{10:d}\" " +
                                  "sp=\"{11}\" " +
                                  "ns=\"{12:f}\" " +
                                  "ew=\"{13:f}\" " +
                                  "t=\"{14:d}\" " +
                                  "l=\"{15:d}\" ";

            // Null patron strings format as empty text under String.Format.
            String killFormatted = String.Format(killString,
                                                      killer == null ? "" : killer,
                                                      killer_level,
                                                      killer_monarch,
                                                      killer_patron,
                                                      victim,
                                                      victim_level,
                                                      victim_monarch,
                                                      victim_patron,
                                                      killshot,
                                                      killshot_level,
                                                      killshot_monarch,
                                                      killshot_patron,
                                                      northSouth,
                                                      eastWest,
                                                      epochTime,
                                                      landCell);


            // The key is appended only for hashing and does not appear in the returned element.
            String killPrehash = killFormatted + onlineKey;

            String hashedKill = "";
             byte[] hashCode = hasher.ComputeHash(System.Text.Encoding.ASCII.GetBytes(killPrehash));

            // Each byte becomes two lowercase hex digits, so the 16-byte MD5 digest yields 32
            // characters.
            for (int i = 0; i < hashCode.Length; i++)            
                hashedKill += hashCode[i].ToString("x2").ToLower();
            

            String killXML = String.Format("<k " + killFormatted + " f=\"{0}\" />\n", hashedKill);
            PluginCore.instance.DEBUG(killXML);
            return killXML;
        }
    }
}
