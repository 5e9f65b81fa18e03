using System;
using System.Data;
using System.Data.SQLite;
using DalviVio.Core.Class.Util;
using DalviVio.Core.Model;
using Newtonsoft.Json.Linq;
using DalviVio.Core.Class.Model;

namespace DalviVio.Core
{
    /// <summary>
    /// All access goes through SqliteConn, chosen by key: the navdata helpers call GetConnection
    /// with no key, and the others pass "SETTINGS", "POIS" or "BUSHTRIPS". Each GetConnection must
    /// be matched by a ReleaseConn with the same key.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Runs the whole schema setup on every start. Each CREATE uses IF NOT EXISTS, so existing
        /// tables and rows are left as they are, and only the upgrade steps above the stored
        /// user_version do any work.
        /// </summary>
        public static void Init()
        {
           // Navigation tables store positions as lonx and laty, plus bounding boxes in left_lonx,
           // top_laty, right_lonx and bottom_laty. Name-like columns use collate nocase, so
           // equality and ordering on them ignore letter case. A runway row points at two
           // runway_end rows through primary_end_id and secondary_end_id, and an ILS row points at
           // its runway end. The foreign keys to bgl_file and waypoint name tables that this
           // script does not create.
           var navdataTables = @"
            CREATE TABLE IF NOT EXISTS airport(
              airport_id               integer primary key,
              file_id                  integer not null,
              ident                    varchar(10) not null,
              icao                     varchar(10),
              iata                     varchar(10),
              xpident                  varchar(10),
              name                     varchar(50) collate nocase,
              city                     varchar(50) collate nocase,
              state                    varchar(50) collate nocase,
              country                  varchar(50) collate nocase,
              region                   varchar(4) collate nocase,
              flatten                  integer,
              fuel_flags               integer not null,
              has_avgas                integer not null,
              has_jetfuel              integer not null,
              has_tower_object         integer not null,

              tower_frequency          integer,
              atis_frequency           integer,
              awos_frequency           integer,
              asos_frequency           integer,
              unicom_frequency         integer,

              is_closed                integer not null,
              is_military              integer not null,
              is_addon                 integer not null,

              num_com                  integer not null,
              num_parking_gate         integer not null,
              num_parking_ga_ramp      integer not null,
              num_parking_cargo        integer not null,
              num_parking_mil_cargo    integer not null,
              num_parking_mil_combat   integer not null,

              num_approach             integer not null,
              num_runway_hard          integer not null,
              num_runway_soft          integer not null,
              num_runway_water         integer not null,
              num_runway_light         integer not null,
              num_runway_end_closed    integer not null,
              num_runway_end_vasi      integer not null,
              num_runway_end_als       integer not null,
              num_runway_end_ils       integer,

              num_apron                integer not null,
              num_taxi_path            integer not null,
              num_helipad              integer not null,
              num_jetway               integer not null,
              num_starts               integer not null,

              longest_runway_length    integer not null,
              longest_runway_width     integer not null,
              longest_runway_heading   double not null,
              longest_runway_surface   varchar(15),     

              num_runways              integer not null,
              largest_parking_ramp     varchar(20),
              largest_parking_gate     varchar(20),

              rating                   integer not null,    

              is_3d                    integer not null,

              scenery_local_path       varchar(250) collate nocase,
              bgl_filename             varchar(300) collate nocase,

              left_lonx                double not null,
              top_laty                 double not null,
              right_lonx               double not null,
              bottom_laty              double not null,

              mag_var                  double not null,
              tower_altitude           integer,
              tower_lonx               double,
              tower_laty               double,
              transition_altitude      integer,
              altitude                 integer not null,
              lonx                     double not null,
              laty                     double not null,
              foreign key(file_id) references bgl_file(bgl_file_id)
            );
            CREATE TABLE IF NOT EXISTS airway(
              airway_id                integer primary key,
              airway_name              varchar(5) not null,
              airway_type              varchar(15) not null,
              route_type               varchar(5),
              airway_fragment_no       integer not null,
              sequence_no              integer not null,

              from_waypoint_id         integer not null,
              to_waypoint_id           integer not null,
              direction                varchar(1),

              minimum_altitude         integer,
              maximum_altitude         integer,

              left_lonx                double not null,
              top_laty                 double not null,
              right_lonx               double not null,
              bottom_laty              double not null,
              from_lonx                double not null,
              from_laty                double not null,
              to_lonx                  double not null,
              to_laty                  double not null,
              foreign key(from_waypoint_id) references waypoint(waypoint_id),
              foreign key(to_waypoint_id) references waypoint(waypoint_id)
            );
            CREATE TABLE IF NOT EXISTS com(
              com_id                   integer primary key,
              airport_id               integer not null,

              type                     varchar(30),

              frequency                integer not null,
              name                     varchar(50),
              foreign key(airport_id) references airport(airport_id)
            );
            CREATE TABLE IF NOT EXISTS ils(
              ils_id                   integer primary key,
              ident                    varchar(5),
              name                     varchar(50),
              region                   varchar(2),

              frequency                integer not null,
              range                    integer not null,
              mag_var                  double not null,

              has_backcourse           integer not null,

              dme_range                integer,
              dme_altitude             integer,
              dme_lonx                 double,
              dme_laty                 double,

              gs_range                 integer,
              gs_pitch                 double,
              gs_altitude              integer,
              gs_lonx                  double,
              gs_laty                  double,

              loc_runway_end_id        integer,
              loc_airport_ident        varchar(4),
              loc_runway_name          varchar(10),
              loc_heading              double not null,
              loc_width                double,

              end1_lonx                double not null,
              end1_laty                double not null,
              end_mid_lonx             double not null,
              end_mid_laty             double not null,
              end2_lonx                double not null,
              end2_laty                double not null,

              altitude                 integer not null,
              lonx                     double not null,
              laty                     double not null,
              foreign key(loc_runway_end_id) references runway_end(runway_end_id)
            );
            CREATE TABLE IF NOT EXISTS ndb(
              ndb_id                   integer primary key,
              file_id                  integer not null,
              ident                    varchar(5),
              name                     varchar(50),
              region                   varchar(2),

              airport_id               integer,

              type                     varchar(15),       

              frequency                integer not null,
              range                    integer,

              mag_var                  double not null,

              altitude                 integer,

              lonx                     double not null,
              laty                     double not null,
              foreign key(file_id) references bgl_file(bgl_file_id),
              foreign key(airport_id) references airport(airport_id)
            );
            CREATE TABLE IF NOT EXISTS runway(
              runway_id                integer primary key,
              airport_id               integer not null,

              primary_end_id           integer not null,
              secondary_end_id         integer not null,

              surface                  varchar(15),
              smoothness               double,
              shoulder                 varchar(15),

              length                   integer not null,
              width                    integer not null,
              heading                  double not null,

              pattern_altitude         integer not null,

              marking_flags            integer not null,

              edge_light               varchar(15),
              center_light             varchar(15),

              has_center_red           integer not null,

              primary_lonx             double not null,
              primary_laty             double not null,
              secondary_lonx           double not null,
              secondary_laty           double not null,

              altitude                 integer not null,
              lonx                     double not null,
              laty                     double not null,
              foreign key(airport_id) references airport(airport_id),
              foreign key(primary_end_id) references runway_end(runway_end_id),
              foreign key(secondary_end_id) references runway_end(runway_end_id)
            );
            CREATE TABLE IF NOT EXISTS runway_end(
              runway_end_id               integer primary key,
              name                        varchar(10) not null,

              end_type                    varchar(1) not null,

              offset_threshold            integer not null,
              blast_pad                   integer not null,
              overrun                     integer not null,

              left_vasi_type              varchar(15),
              left_vasi_pitch             double,
              right_vasi_type             varchar(15),
              right_vasi_pitch            double,

              has_closed_markings         integer not null,
              has_stol_markings           integer not null,
              is_takeoff                  integer not null,
              is_landing                  integer not null,
              is_pattern                  varchar(10) not null,

              app_light_system_type       varchar(15),
              has_end_lights              integer not null,
              has_reils                   integer not null,
              has_touchdown_lights        integer not null,
              num_strobes                 integer not null,

              ils_ident                   varchar(10),
              heading                     double not null,

              altitude                    integer,
              lonx                        double not null,
              laty                        double not null
            );
            CREATE TABLE IF NOT EXISTS vor(
              vor_id                      integer primary key,
              file_id                     integer not null,
              ident                       varchar(5),
              name                        varchar(50),
              region                      varchar(2),

              airport_id                  integer,

              type                        varchar(15),

              frequency                   integer,
              channel                     varchar(5),
              range                       integer,

              mag_var                     double,

              dme_only                    integer not null,
              dme_altitude                integer,
              dme_lonx                    double,
              dme_laty                    double,

              altitude                    integer,
              lonx                        double not null,
              laty                        double not null,
              foreign key(file_id) references bgl_file(bgl_file_id),
              foreign key(airport_id) references airport(airport_id)
            );
";

            // provider is UNIQUE, so each provider can hold only one key row. A second plain
            // INSERT for the same provider fails with a constraint error.
            var dalviVioTables = @"CREATE TABLE IF NOT EXISTS api_keys ( provider VARCHAR(20) UNIQUE, key VARCHAR(255));" +
                                @"CREATE TABLE IF NOT EXISTS settings ( network_port INTEGER, navdata INTEGER);";

            // Sent through PoisWrite, so this table is created in the POIS database rather than in
            // the settings one.
            var poisTables = @"CREATE TABLE IF NOT EXISTS pois  (
                     id integer primary key,
                     name VARCHAR(50) not null,
                     lat double not null,
                     lng double not null);";

            // The bush trip tables are written through DalviVioWrite, so they live in the settings
            // database, not in a separate bush trips one.
            var bushTripsTables = @"CREATE TABLE IF NOT EXISTS bushtrips  (
                     id integer primary key,
                     name VARCHAR(255) not null,
                     baseFolder VARCHAR(255) not null,
guid VARCHAR(25) UNIQUE);" +
@"CREATE TABLE IF NOT EXISTS legs  (
                     id integer primary key,guid VARCHAR(25) UNIQUE,
                     bushtripId integer,
                     departure VARCHAR(10) not null,
                     arrival VARCHAR(10) not null,
                     name VARCHAR(255) not null,
                     fileName VARCHAR(50) unique,
                     completed INTEGER(1) default 0,
pilotbookId INTEGER default 0);";

            // 'update' and 'order' are quoted because both are SQL keywords; the quotes let them
            // be used as a table name and a column name. The visuals_settings table already
            // includes polyline_width, which the version 32 step relies on.
            var settingstables = @"CREATE TABLE IF NOT EXISTS 'update'  (
                   product VARCHAR(20) UNIQUE,
                   version VARCHAR(20)
                );" +
                @"CREATE TABLE IF NOT EXISTS 'applications'  (
                   name VARCHAR(50) NOT NULL UNIQUE,
                   fastswap INTEGER(1),
                   'order' INTEGER(1)
                );" +
                @"CREATE TABLE IF NOT EXISTS 'fpwaypoints'  (
                   flightId INTEGER,
                   lat double not null,
                   lng double not null
                );" +
                @"CREATE TABLE IF NOT EXISTS 'p2atc_settings'  (
                   enabled INTEGER(1) default 0,
                   path VARCHAR(255),
                   atc INTEGER(1) default 1,
                   pilot INTEGER(1) default 1,
                   suggested INTEGER(1) default 1
                );" +
                @"CREATE TABLE IF NOT EXISTS 'visuals_settings'  (
                   source INTEGER(1),
                   font_size INTEGER(1) DEFAULT 1,
                   gps_icon_size_width INTEGER, 
                   airport_marker_size INTEGER,
                   waypoint_size_width INTEGER,
                   icon_size_width INTEGER,
                   map_ratio INTEGER DEFAULT 1, 
                   initialized INTEGER(1) default 0,
                   polyline_width INTEGER DEFAULT(3)
                );";

            // The singleton is fetched before any write, and its return value is not kept.
            SqliteConn.GetInstance();
            // Navdata tables go to the connection the navdata helpers use. Every script here must
            // exist before the version read below, because the upgrade steps alter these tables.
            Database.NavdataWrite(navdataTables);

            Database.DalviVioWrite(dalviVioTables);

            Database.PoisWrite(poisTables);
            Database.DalviVioWrite(bushTripsTables);
            // These tables must exist before the upgrade steps run, because the steps ALTER
            // settings, map, filters, fpwaypoints and visuals_settings.
            Database.DalviVioWrite(settingstables);

            var version = 0;
            // user_version is an integer stored in the SQLite file header. SQLite returns 0 for a
            // database on which it was never set, so a new file starts at the first step.
            var command = @"PRAGMA user_version";
            using (var reader = Database.GetDalviVioReader(command)) {
                reader.Read();
                version = Database.SafeGetInt32(reader, 0);
            };

            // Each step checks for one exact version, writes the next user_version and increments
            // the local copy. The steps therefore cascade in source order within one call. For
            // example, a database stored at 30 runs the steps for 30, 31, 32 and 33 and ends at
            // 34, while a new database walks through all of them.
            if (version == 0)
            {
                // SQLite's ALTER TABLE adds one column per statement, so two statements are sent
                // in one command text.
                var alter = @"ALTER TABLE settings ADD sc_modifier INTEGER; " +
                            @"ALTER TABLE settings ADD sc_keycode INTEGER;";
                Database.DalviVioWrite(alter);

                // With no WHERE clause, this UPDATE sets every settings row. On an empty table it
                // changes nothing.
                var update = @"UPDATE settings SET sc_modifier=0, sc_keycode=86";
                Database.DalviVioWrite(update);

                // The version is stamped only after the step's schema writes succeed. If a write
                // throws, the stamp is not reached and the same step runs again on the next start.
                Database.DalviVioWrite(@"PRAGMA user_version=1");
                version++;
            }

            if (version == 1)
            {
                var alter = @"ALTER TABLE settings ADD pdf_quality INTEGER";
                Database.DalviVioWrite(alter);

                // Sets pdf_quality to 200 on every existing settings row. The same value appears
                // as the third field in the default settings inserts further down.
                var update = @"UPDATE settings SET pdf_quality=200";
                Database.DalviVioWrite(update);

                Database.DalviVioWrite(@"PRAGMA user_version=2");
                version++;
            }

            if (version == 2)
            {
                // Moves the shortcut columns out of settings. The current sc_modifier and
                // sc_keycode become the 'showhide' row, two fixed rows are added, and settings is
                // copied into settings2, which has only four columns plus high_contrast set to 0.
                // LIMIT 1 keeps a single settings row. If settings is empty, settings2 stays empty
                // and no 'showhide' row is copied.
                var settingsUpgradeQuery = @"CREATE TABLE IF NOT EXISTS shortcuts ( ident varchar(255), sc_modifier INTEGER, sc_keycode INTEGER);" +
                    @"INSERT INTO shortcuts SELECT 'showhide', sc_modifier, sc_keycode FROM settings;" +
                    @"INSERT INTO shortcuts VALUES('swplay', 0, 87);" +
                    @"INSERT INTO shortcuts VALUES('swreset', 2, 87);" +
                    @"CREATE TABLE IF NOT EXISTS settings2 ( network_port INTEGER, navdata INTEGER, pdf_quality INTEGER, high_contrast INTEGER DEFAULT 0);" +
                    @"INSERT INTO settings2 SELECT network_port, navdata, pdf_quality, 0 FROM settings LIMIT 1;";
                // The copy is a separate write sent before the drop. If it throws, the old
                // settings table is never dropped.
                Database.DalviVioWrite(settingsUpgradeQuery);

                // The drop and rename replace settings with the rebuilt table. From here on,
                // settings has network_port, navdata, pdf_quality and high_contrast in that order,
                // and later steps append columns after these.
                var dropCopyQuery = @"DROP TABLE IF EXISTS settings;" +
                     @"ALTER TABLE settings2 RENAME TO settings;";
                Database.DalviVioWrite(dropCopyQuery);
                Database.DalviVioWrite(@"PRAGMA user_version=3");
                version++;
            }

            if (version == 3)
            {
                // These tables are created without IF NOT EXISTS. The version check is what keeps
                // this step from running twice.
                var tablesQuery = @"CREATE TABLE filters (
                            'plane' INTEGER DEFAULT 1,
	                        'airport'  INTEGER DEFAULT 1,
                            'icao' INTEGER DEFAULT 0,
	                        'hardRunway'    INTEGER DEFAULT 0,
	                        'ils'   INTEGER DEFAULT 0,
	                        'weatherStation'    INTEGER DEFAULT 0,
	                        'nightLights'   INTEGER DEFAULT 0,
	                        'airportRange'  INTEGER DEFAULT 100,
	                        'vor'   INTEGER DEFAULT 0,
	                        'ndb'   INTEGER DEFAULT 0,
	                        'navaidsRange'  INTEGER DEFAULT 200,
	                        'waypoints' INTEGER DEFAULT 0);" +
                    @"CREATE TABLE map ('background' VARCHAR(2) DEFAULT 'r');" +
                    @"INSERT INTO filters (plane) VALUES(1);" +
                    @"INSERT INTO map VALUES('r');";
                // The inserts create the single filters row and map row that later steps alter.
                // The filters insert names only plane, so every other column takes its declared
                // default, for example airportRange 100 and navaidsRange 200.
                Database.DalviVioWrite(tablesQuery);

                Database.DalviVioWrite(@"PRAGMA user_version=4");
                version++;
            }

            if (version == 4)
            {
                // Holds the default flight plan folder written into settings below.
                var folder = "";
                try
                {
                    // Builds the path by appending a fixed roaming subfolder to the user profile
                    // folder.
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\AppData\\Roaming\\Microsoft Flight Simulator\\";
                }
                catch
                {
                    // If the folder lookup throws, the default falls back to
                    // Program.GetDirectory().
                    folder = Program.GetDirectory();
                }
                // Doubles each single quote so that the path stays inside the SQL string literal
                // built below. For example, a folder named O'Neil becomes O''Neil.
                folder = folder.Replace("'", "''");

                var tablesQuery = @"ALTER TABLE settings ADD fpl_folder VARCHAR(2048)";
                Database.DalviVioWrite(tablesQuery);

                // Sets fpl_folder on every settings row to the escaped default path.
                var query = @"UPDATE settings SET fpl_folder = '" + folder + "'";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=5");
                version++;
            }

            if (version == 5)
            {
                // Adds the POI filter switch, on by default, and its range, 200 by default, to the
                // filters row.
                var tablesQuery = @"ALTER TABLE filters ADD poi INTEGER DEFAULT 1; " +
                                   "ALTER TABLE filters ADD poisRange INTEGER DEFAULT 200";
                Database.DalviVioWrite(tablesQuery);

                Database.DalviVioWrite(@"PRAGMA user_version=6");
                version++;
            }

            if (version == 6)
            {
                // auto_start_server and close_action are added by two separate writes. The version
                // is stamped only if both succeed.
                var tablesQuery = @"ALTER TABLE settings ADD auto_start_server INTEGER DEFAULT(0)";
                Database.DalviVioWrite(tablesQuery);
                var closeActionQuery = @"ALTER TABLE settings ADD close_action INTEGER DEFAULT(0)";
                Database.DalviVioWrite(closeActionQuery);

                Database.DalviVioWrite(@"PRAGMA user_version=7");
                version++;
            }

            if (version == 7)
            {
                var query = @"ALTER TABLE filters ADD heading INTEGER DEFAULT 1";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=8");
                version++;
            }

            if (version == 8)
            {
                // Adds seven map layer flags in one command text. All of them default to 1 except
                // osm, which defaults to 0; the version 14 step later sets osm to 1.
                var query = @"ALTER TABLE map ADD aerial INTEGER DEFAULT (1); "+
                             "ALTER TABLE map ADD aerialLabel INTEGER DEFAULT (1); "+
                             "ALTER TABLE map ADD road INTEGER DEFAULT (1); "+
                             "ALTER TABLE map ADD canvasDark INTEGER DEFAULT (1); "+
                             "ALTER TABLE map ADD canvasLight INTEGER DEFAULT (1); " +
                             "ALTER TABLE map ADD grayScale INTEGER DEFAULT (1); " +
                             "ALTER TABLE map ADD osm INTEGER DEFAULT (0);";
                Database.DalviVioWrite(query);

                // id uses PRIMARY KEY(id AUTOINCREMENT), so new rows get increasing ids and SQLite
                // does not reuse ids of deleted rows. Takeoff and landing times are INTEGER
                // columns, which matches the packed format DateTimeToInt produces.
                var bookTable = @"CREATE TABLE IF NOT EXISTS pilotbook (id INTEGER, " +
                                 "aircraft VARCHAR(255), " +
                                 "departure_icao VARCHAR(10), " +
                                 "departure_name VARCHAR(255), " +
                                 "departure_lat DOUBLE, " +
                                 "departure_lng DOUBLE, " +
                                 "arrival_icao VARCHAR(10), " +
                                 "arrival_name VARCHAR(255), " +
                                 "arrival_lat DOUBLE, " +
                                 "arrival_lng DOUBLE, " +
                                 "smoothness DOUBLE, " +
                                 "speed DOUBLE, " +
                                 "takeoff_time INTEGER, "+
                                 "landing_time INTEGER, "+
                                 "distance DOUBLE, "+
                                 "altmax INTEGER, " +
                                 "PRIMARY KEY(id AUTOINCREMENT));";
                Database.DalviVioWrite(bookTable);

                Database.DalviVioWrite(@"PRAGMA user_version=9");
                version++;
            }

            if (version == 9)
            {
                // The bush trip upgrade pair runs here and again at versions 20 and 25. Each run
                // is stamped with its own version, so each runs once per database.
                Bushtrip.Upgrade();
                Leg.Upgrade();

                Database.DalviVioWrite(@"PRAGMA user_version=10");
                version++;
            }

            if (version == 10)
            {
                var query = @"ALTER TABLE settings ADD gps_icon VARCHAR(10) DEFAULT ('red');";
                Database.DalviVioWrite(query);
                //sent this for ones that do an update
                var update = @"UPDATE settings SET gps_icon='red'";
                Database.DalviVioWrite(update);

                Database.DalviVioWrite(@"PRAGMA user_version=11");
                version++;
            }

            if (version == 11)
            {
                var query = @"ALTER TABLE settings ADD speed INTEGER DEFAULT (110);";
                Database.DalviVioWrite(query);

                // settings.speed has INTEGER affinity, so SQLite stores the text '110' as the
                // integer 110.
                var update = @"UPDATE settings SET speed='110'";
                Database.DalviVioWrite(update);

                Database.DalviVioWrite(@"PRAGMA user_version=12");
                version++;
            }

            if (version == 12)
            {
                // community_folder is added with no default, so existing rows read NULL;
                // SafeGetString turns that into an empty string.
                var query = @"ALTER TABLE settings ADD community_folder VARCHAR(2048)";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=13");
                version++;

                // The default row inserted here lists values positionally for the ten columns
                // present at this point: network_port 18085, navdata 0, pdf_quality 200,
                // high_contrast 0, fpl_folder '', auto_start_server 0, close_action 0, gps_icon
                // 'red', speed 200 and community_folder ''. Later steps insert one more value per
                // column they add.
                if (!Settings.Initialized()) {
                    //init default settings
                    Database.DalviVioWrite(@"INSERT INTO settings VALUES(18085,0,200,0,'',0,0,'red',200,'');");
                }
            }

            if (version == 13)
            {
                // Checks for an existing 'showhide' shortcut row. The version 2 copy produces one
                // only if settings had a row at that time.
                var query = @"SELECT * FROM shortcuts WHERE ident='showhide'";
                using (var reader = Database.GetDalviVioReader(query)) {
                    // The insert runs while the reader still holds the SETTINGS connection,
                    // because the reader is disposed only at the end of the using block.
                    if (!reader.HasRows) {
                        var queryInsert = @"INSERT INTO shortcuts VALUES('showhide', 0, 86)";
                        Database.DalviVioWrite(queryInsert);
                    }
                }

                Database.DalviVioWrite(@"PRAGMA user_version=14");
                version++;
            }

            if (version == 14)
            {
                // Turns the osm map layer on for the existing map row, overriding the 0 default
                // set at version 8.
                var query = @"UPDATE map SET osm=1";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=15");
                version++;
            }

            if (version == 15)
            {
                // notification_time defaults to 5; the UPDATE below also sets 5 on existing rows.
                var query = @"ALTER TABLE settings ADD notification_time INTEGER DEFAULT(5)";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=16");
                version++;

                // Eleven positional values, the ten from the version 12 insert plus
                // notification_time 5. Where settings already has data, the new column is set to 5
                // instead.
                if (!Settings.Initialized()) {
                    //init default settings
                    Database.DalviVioWrite(@"INSERT INTO settings VALUES(18085,0,200,0,'',0,0,'red',200,'', 5);");
                }else
                {
                    var update = @"UPDATE settings SET notification_time=5";
                    Database.DalviVioWrite(update);
                }
            }

            if (version == 16)
            {
                var query = @"ALTER TABLE settings ADD font_size INTEGER DEFAULT(1)";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=17");
                version++;

                // Twelve positional values; font_size is appended as 1.
                if (!Settings.Initialized()) {
                    //init default settings
                    Database.DalviVioWrite(@"INSERT INTO settings VALUES(18085,0,200,0,'',0,0,'red',200,'', 5, 1);");
                }else
                {
                    var update = @"UPDATE settings SET font_size=1";
                    Database.DalviVioWrite(update);
                }
            }

            if (version == 17)
            {
                var query = @"ALTER TABLE settings ADD icon_size INTEGER DEFAULT(1)";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=18");
                version++;

                // Thirteen positional values; icon_size is appended as 1.
                if (!Settings.Initialized()) {
                    //init default settings
                    Database.DalviVioWrite(@"INSERT INTO settings VALUES(18085,0,200,0,'',0,0,'red',200,'', 5, 1, 1);");
                }else
                {
                    var update = @"UPDATE settings SET icon_size=1";
                    Database.DalviVioWrite(update);
                }
            }

            if (version == 18)
            {
                // The Application objects are not kept, so only the constructor's own work matters
                // to this step. The entries passed true carry distinct numbers 0 to 5, and those
                // passed false carry -1.
                new Application("Map", true, 1);
                new Application("Airport", true, 0);
                new Application("Flight Plan", true, 2);
                new Application("Weather", true, 3);
                new Application("Documents", false, -1);
                new Application("Viewer", true, 4);
                new Application("Pilot Book", false, -1);
                new Application("Whiteboard", false, -1);
                new Application("Notepad", true, 5);
                new Application("Notifications", false, -1);
                new Application("Bushtrips", false, -1);
                new Application("Neofly", false, -1);
                new Application("News", false, -1);
                new Application("Settings", false, -1);

                Database.DalviVioWrite(@"PRAGMA user_version=19");
                version++;
            }

            if (version == 19)
            {
                var query = @"ALTER TABLE settings ADD nf_autostart INTEGER DEFAULT(0)";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=20");
                version++;

                // Fourteen positional values; nf_autostart is appended as 0.
                if (!Settings.Initialized()) {
                    //init default settings
                    Database.DalviVioWrite(@"INSERT INTO settings VALUES(18085,0,200,0,'',0,0,'red',200,'', 5, 1, 1, 0);");
                }else
                {
                    var update = @"UPDATE settings SET nf_autostart=0";
                    Database.DalviVioWrite(update);
                }
            }

            if (version == 20)
            {
                Bushtrip.Upgrade();
                Leg.Upgrade();

                Database.DalviVioWrite(@"PRAGMA user_version=21");
                version++;
            }

            if (version == 21)
            {
                // brightness is added with default 0. The default insert below grows to fifteen
                // values.
                var query = @"ALTER TABLE settings ADD brightness INTEGER DEFAULT(0)";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=22");
                version++;

                if (!Settings.Initialized()) {
                    //init default settings
                    Database.DalviVioWrite(@"INSERT INTO settings VALUES(18085,0,200,0,'',0,0,'red',200,'', 5, 1, 1, 0, 0);");
                }else
                {
                    var update = @"UPDATE settings SET brightness=0";
                    Database.DalviVioWrite(update);
                }
            }

            if (version == 22)
            {
                // Two columns in one command. The matching default insert appends two zeros,
                // giving seventeen values.
                var query = @"ALTER TABLE settings ADD weather_layer INTEGER DEFAULT(0); ALTER TABLE settings ADD minimized INTEGER DEFAULT(0);";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=23");
                version++;

                if (!Settings.Initialized()) {
                    //init default settings
                    Database.DalviVioWrite(@"INSERT INTO settings VALUES(18085,0,200,0,'',0,0,'red',200,'', 5, 1, 1, 0, 0, 0, 0);");
                }else
                {
                    var update = @"UPDATE settings SET weather_layer=0, minimized=0";
                    Database.DalviVioWrite(update);
                }
            }

            if (version == 23)
            {
                // aircraftInfo and controlled are added in separate steps, versions 23 and 24,
                // each stamped on its own.
                var query = @"ALTER TABLE filters ADD aircraftInfo INTEGER DEFAULT 1";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=24");
                version++;
            }

            if(version == 24)
            {
                var query = @"ALTER TABLE filters ADD controlled INTEGER DEFAULT 0";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=25");
                version++;
            }

            if (version == 25)
            {
                Bushtrip.Upgrade();
                Leg.Upgrade();

                Database.DalviVioWrite(@"PRAGMA user_version=26");
                version++;
            }

            if (version == 26)
            {
                // This step touches four tables in order: map, settings, fpwaypoints and
                // pilotbook. A failure partway leaves the version at 26, and the step starts again
                // from its first ALTER on the next run.
                var query = @"ALTER TABLE map ADD relief INTEGER DEFAULT (1);";
                Database.DalviVioWrite(query);

                var query2 = @"ALTER TABLE settings ADD exitwithmsfs INTEGER DEFAULT(0);";
                Database.DalviVioWrite(query2);
                // Eighteen positional values, ending with exitwithmsfs 0.
                if (!Settings.Initialized()) {
                    //init default settings
                    Database.DalviVioWrite(@"INSERT INTO settings VALUES(18085,0,200,0,'',0,0,'red',200,'', 5, 1, 1, 0, 0, 0, 0, 0);");
                } else {
                    var update = @"UPDATE settings SET exitwithmsfs=0";
                    Database.DalviVioWrite(update);
                }

                var query3 = @"ALTER TABLE fpwaypoints ADD alt INTEGER DEFAULT(0);";
                Database.DalviVioWrite(query3);

                // The new pilotbook columns default to -1. Rows logged before this step therefore
                // read -1 for heading, wind, pressure and temperature.
                var pilotbookquery = @"ALTER TABLE pilotbook ADD hdg INTEGER DEFAULT(-1); " +
                                     @"ALTER TABLE pilotbook ADD winddir INTEGER DEFAULT(-1); " +
                                     @"ALTER TABLE pilotbook ADD windspeed INTEGER DEFAULT(-1); " +
                                     @"ALTER TABLE pilotbook ADD pressure INTEGER DEFAULT(-1); " +
                                     @"ALTER TABLE pilotbook ADD temperature INTEGER DEFAULT(-1);";
                Database.DalviVioWrite(pilotbookquery);

                Database.DalviVioWrite(@"PRAGMA user_version=27");
                version++;
            }

            if (version == 27)
            {
                // Adds two runway-type filter switches, both off by default.
                var query = @"ALTER TABLE filters ADD softRunway INTEGER DEFAULT 0; ALTER TABLE filters ADD helipad INTEGER DEFAULT 0";
                Database.DalviVioWrite(query);

                Database.DalviVioWrite(@"PRAGMA user_version=28");
                version++;
            }

            if (version == 28)
            {
                // Registers one more application entry in the same way as the version 18 step,
                // passing false and -1.
                new Model.Application("Descent Planner", false, -1);

                Database.DalviVioWrite(@"PRAGMA user_version=29");
                version++;
            }

            if (version == 29)
            {
                // Stores two new shortcuts under the FSLEFT and FSRIGHT idents, with modifier 1
                // and key codes 65 and 69.
                Shortcut.CreateShortcut(Shortcut.FSLEFT, new Shortcut(1, 65));
                Shortcut.CreateShortcut(Shortcut.FSRIGHT, new Shortcut(1, 69));

                Database.DalviVioWrite(@"PRAGMA user_version=30");
                version++;
            }

            if (version == 30)
            {
                // timezone is added with default 0 and no matching default-row insert.
                Database.DalviVioWrite(@"ALTER TABLE settings ADD timezone INTEGER DEFAULT(0);");
                Database.DalviVioWrite(@"PRAGMA user_version=31");
                version++;
            }

            if (version == 31)
            {
                // All four VisualSetting objects are built from one Settings instance read once,
                // one for each client kind.
                var settings = new Settings();
                new VisualSetting(Enum.EClient.Panel, settings);
                new VisualSetting(Enum.EClient.Browser, settings);
                new VisualSetting(Enum.EClient.Instrument, settings);
                new VisualSetting(Enum.EClient.Vr, settings);

                Database.DalviVioWrite(@"PRAGMA user_version=32");
                version++;
            }

            if (version == 32)
            {
                // visuals_settings is created with polyline_width in Init. Where the table was
                // created that way, this ALTER fails with a duplicate column. The empty catch lets
                // the step stamp version 33 in both cases.
                var query = @"ALTER TABLE visuals_settings ADD polyline_width INTEGER DEFAULT(3);";
                try {
                    Database.DalviVioWrite(query);
                } catch {
                }

                query = @"PRAGMA user_version=33";
                Database.DalviVioWrite(query);
                version++;
            }

            if (version == 33)
            {
                // Registers the last application entry, passing false and -1; the chain ends at
                // user_version 34.
                new Model.Application("Freelance Jobs", false, -1);

                Database.DalviVioWrite(@"PRAGMA user_version=34");
                version++;
            }
        }

        #region NAVDATA

        /// <summary>
        /// Runs a query against the navigation database. If no connection is handed out, the method
        /// calls itself again until one is. The connection stays taken until the reader is
        /// disposed, on the same thread, and is released in finally when the command throws.
        /// </summary>
        public static SQLiteDataReader GetNavdataReader(string command, params SQLiteParameter[] parameters)
        {
            // Stays null unless ExecuteReader succeeds; the finally block uses that to decide
            // whether to give the connection back.
            SQLiteDataReader reader = null;
            try
            {
                // A null result means no connection was handed out, which sends the call into the
                // retry branch below.
                var conn = SqliteConn.GetInstance().GetConnection();
                if (conn != null)
                {
                    // Disposing the command waits for its reader: the connection is freed when the
                    // reader is disposed.
                    using (SQLiteCommand cmd = new SQLiteCommand(command, conn))
                    {
                        // A call with no parameters passes an empty array, so AddRange adds
                        // nothing.
                        cmd.Parameters.AddRange(parameters);
                        reader = cmd.ExecuteReader();
                        // The handler is attached before the using block ends, so it is in place
                        // when Dispose runs. If ExecuteReader throws, no handler is attached,
                        // reader stays null, and the finally block releases instead.
                        cmd.Disposed += (sender, e) => SqliteConn.GetInstance().ReleaseConn();
                    }
                }
                else
                {
                    reader = Database.GetNavdataReader(command, parameters);
                }
            }
            finally
            {
                // Releasing only when reader is null keeps the connection taken while a caller
                // holds a live reader.
                if (reader == null)
                {
                    SqliteConn.GetInstance().ReleaseConn();
                }
            }

            return reader;
        }

        /// <summary>
        /// Runs a command text on the navigation connection. One text may hold several
        /// semicolon-separated statements, as Init's table scripts do.
        /// </summary>
        public static void NavdataWrite(string command)
        {
            try
            {
                // Same acquisition as the reader: a null connection leads to a retry.
                var conn = SqliteConn.GetInstance().GetConnection();
                if (conn != null)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = command;
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Retries by recursion, with no delay between attempts.
                    NavdataWrite(command);
                }
            }
            finally
            {
                // The connection is released whether ExecuteNonQuery succeeds or throws. A failing
                // statement still propagates to the caller.
                SqliteConn.GetInstance().ReleaseConn();
            }
        }

        #endregion

        #region SETTINGS

        /// <summary>
        /// Settings-database counterpart of GetNavdataReader. The caller must dispose the returned
        /// reader, as Init does with using, or the SETTINGS connection stays taken.
        /// </summary>
        public static SQLiteDataReader GetDalviVioReader(string command, params SQLiteParameter[] parameters)
        {
            SQLiteDataReader reader = null;
            try
            {
                // Uses the "SETTINGS" key, which must match the key passed to ReleaseConn.
                var conn = SqliteConn.GetInstance().GetConnection("SETTINGS");
                if (conn != null)
                {
                    // Disposing the command waits for its reader: the connection is freed when the
                    // reader is disposed.
                    using (SQLiteCommand cmd = new SQLiteCommand(command, conn))
                    {
                        cmd.Parameters.AddRange(parameters);
                        reader = cmd.ExecuteReader();
                        // Releases the SETTINGS key once the command is finally disposed, which
                        // happens only after the reader is closed.
                        cmd.Disposed += (sender, e) => SqliteConn.GetInstance().ReleaseConn("SETTINGS");
                    }
                }
                else
                {
                    // Retries by calling itself with the same text and parameters when no
                    // connection is handed out.
                    reader = Database.GetDalviVioReader(command, parameters);
                }
            }
            finally
            {
                if (reader == null)
                {
                    SqliteConn.GetInstance().ReleaseConn("SETTINGS");
                }
            }

            return reader;
        }

        /// <summary>
        /// Every upgrade step in Init goes through this method. Parameters are optional, and Init
        /// passes none, building its values into the SQL text itself.
        /// </summary>
        public static void DalviVioWrite(string command, params SQLiteParameter[] parameters)
        {
            try
            {
                // Acquires the settings connection under the same "SETTINGS" key that the finally
                // block releases.
                var conn = SqliteConn.GetInstance().GetConnection("SETTINGS");
                if (conn != null)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = command;
                        // Parameters are bound to the command before execution; an empty params
                        // array binds nothing.
                        cmd.Parameters.AddRange(parameters);
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Retries by recursion with no delay, passing the same text and parameters.
                    DalviVioWrite(command, parameters);
                }
            }
            finally
            {
                // Releases SETTINGS on every exit, including a failed ALTER such as the one caught
                // in the version 32 step.
                SqliteConn.GetInstance().ReleaseConn("SETTINGS");
            }
        }

        #endregion

        #region POIS

        /// <summary>
        /// Same pattern as the settings reader, on the "POIS" key, but with no parameter support,
        /// so any values must already be in the command text.
        /// </summary>
        public static SQLiteDataReader GetPoisReader(string command)
        {
            SQLiteDataReader reader = null;
            try
            {
                var conn = SqliteConn.GetInstance().GetConnection("POIS");
                if (conn != null)
                {
                    // Disposing the command waits for its reader: the connection is freed when the
                    // reader is disposed.
                    using (SQLiteCommand cmd = new SQLiteCommand(command, conn))
                    {
                        // Executes the text on the POIS connection. If this throws, reader stays
                        // null and the finally block releases POIS.
                        reader = cmd.ExecuteReader();
                        // POIS is freed only when the command is disposed after the caller closes
                        // the reader.
                        cmd.Disposed += (sender, e) => SqliteConn.GetInstance().ReleaseConn("POIS");
                    }
                }
                else
                {
                    reader = Database.GetPoisReader(command);
                }
            }
            finally
            {
                if (reader == null)
                {
                    SqliteConn.GetInstance().ReleaseConn("POIS");
                }
            }

            return reader;
        }

        /// <summary>
        /// Runs a command text with no parameters on the POIS connection and releases POIS in
        /// finally.
        /// </summary>
        public static void PoisWrite(string command)
        {
            try
            {
                var conn = SqliteConn.GetInstance().GetConnection("POIS");
                if (conn != null)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = command;
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    PoisWrite(command);
                }
            }
            finally
            {
                SqliteConn.GetInstance().ReleaseConn("POIS");
            }
        }

        #endregion

        #region BUSHTRIPS

        /// <summary>
        /// Writes through the "BUSHTRIPS" connection key. The bushtrips and legs tables created in
        /// Init are written through DalviVioWrite instead.
        /// </summary>
        public static void BushtripsWrite(string command)
        {
            try
            {
                var conn = SqliteConn.GetInstance().GetConnection("BUSHTRIPS");
                if (conn != null)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = command;
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    BushtripsWrite(command);
                }
            }
            finally
            {
                SqliteConn.GetInstance().ReleaseConn("BUSHTRIPS");
            }
        }

        /// <summary>
        /// The command is not wrapped in using, and no Disposed handler is attached.
        /// </summary>
        public static SQLiteDataReader GetBushtripsReader(string command)
        {
            SQLiteDataReader reader = null;
            try
            {
                var conn = SqliteConn.GetInstance().GetConnection("BUSHTRIPS");
                if (conn != null)
                {
                    SQLiteCommand cmd = new SQLiteCommand(command, conn);
                    reader = cmd.ExecuteReader();
                }
                else
                {
                    reader = Database.GetBushtripsReader(command);
                }
            }
            finally
            {
                // Unlike the other readers, this releases BUSHTRIPS in finally on every exit,
                // including the one that returns a reader.
                SqliteConn.GetInstance().ReleaseConn("BUSHTRIPS");
            }

            return reader;
        }
        #endregion

        #region UTIL
        /// <summary>
        /// Returns string.Empty for a NULL column, so callers get an empty string in place of a
        /// null.
        /// </summary>
        public static string SafeGetString(SQLiteDataReader reader, int index)
        {
            if (!reader.IsDBNull(index))
                return reader.GetString(index);
            else return string.Empty;
        }

        /// <summary>
        /// Returns 0 for a NULL column. Init relies on this when it reads user_version.
        /// </summary>
        public static int SafeGetInt32(SQLiteDataReader reader, int index)
        {
            if (!reader.IsDBNull(index))
                return reader.GetInt32(index);
            else return 0;
        }

        /// <summary>
        /// Returns 0.0 for a NULL column.
        /// </summary>
        public static double SafeGetDouble(SQLiteDataReader reader, int index)
        {
            if (!reader.IsDBNull(index))
                return reader.GetDouble(index);
            else return 0.0;
        }

        /// <summary>
        /// NULL reads as false.
        /// </summary>
        public static bool SafeGetBool(SQLiteDataReader reader, int index)
        {
            if (!reader.IsDBNull(index)) {
                // Only an exact 1 gives true. A stored 2 or -1 reads as false, which matches
                // BoolToInt writing only 0 or 1.
                if (reader.GetInt32(index) == 1)
                    return true;
                else
                    return false;
            } else return false;
        }

        /// <summary>
        /// Reads the packed integer that DateTimeToInt writes and returns default(DateTime) for
        /// NULL.
        /// </summary>
        public static DateTime SafeGetDate(SQLiteDataReader reader, int index)
        {
            if (!reader.IsDBNull(index)) {
                // The decimal digits are split at fixed offsets as YYYY MM DD hh mm ss. The value
                // must have exactly 14 digits; fewer make Substring throw
                // ArgumentOutOfRangeException.
                string str = reader.GetInt64(index).ToString();
                // int.Parse reads each slice, and the DateTime constructor throws if a slice is
                // out of range, for example month 13 or minute 60.
                return new DateTime(int.Parse(str.Substring(0, 4)), int.Parse(str.Substring(4, 2)), int.Parse(str.Substring(6, 2)), int.Parse(str.Substring(8, 2)), int.Parse(str.Substring(10, 2)), int.Parse(str.Substring(12, 2)));
            }else return new DateTime();
        }

        /// <summary>
        /// Gives the 1 or 0 form that SafeGetBool reads back, where 1 means true.
        /// </summary>
        public static int BoolToInt(bool value)
        {
            if (value)
                return 1;

            return 0;
        }

        /// <summary>
        /// Packs a DateTime into the 14-digit number that SafeGetDate splits apart; milliseconds
        /// and DateTimeKind are dropped.
        /// </summary>
        public static long DateTimeToInt(DateTime date)
        {
            // Only the year term needs the L suffix, because the year times 10^10 exceeds the int
            // range. The other terms stay within int: month 12 contributes 1,200,000,000, which is
            // below 2,147,483,647. The month also lands in digits 5 and 6, which is where
            // SafeGetDate reads it.
            return date.Year * 10000000000L + date.Month * 100000000 + date.Day * 1000000 + date.Hour * 10000 + date.Minute * 100 + date.Second;
        }
        #endregion
    }
}
