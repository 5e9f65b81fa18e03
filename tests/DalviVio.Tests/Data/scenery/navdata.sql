-- Test navdata for the navdatareader stand-in: a small Seattle/Portland area in the atools
-- (Little Navmap) navdata table and column names, run on the navdata file that Database.Init
-- made (its tables: airport, com, ils, ndb, runway, runway_end, vor); waypoint, taxi_path and
-- parking are created here with the atools columns.
-- Units as the readers expect: airport.*_frequency, vor.frequency and ils.frequency in kHz
-- (MHz * 1000), com.frequency in Hz (MHz * 1000000), ndb.frequency in kHz * 100; lengths in feet.

-- Tables that Database.Init does not create (atools schema)
CREATE TABLE IF NOT EXISTS waypoint(
  waypoint_id              integer primary key,
  file_id                  integer not null,
  nav_id                   integer,
  ident                    varchar(5),
  region                   varchar(2),
  airport_id               integer,
  type                     varchar(15),
  num_victor_airway        integer not null,
  num_jet_airway           integer not null,
  mag_var                  double not null,
  lonx                     double not null,
  laty                     double not null
);
CREATE TABLE IF NOT EXISTS taxi_path(
  taxi_path_id             integer primary key,
  airport_id               integer not null,
  type                     varchar(15),
  surface                  varchar(15),
  width                    double not null,
  name                     varchar(20),
  is_draw_surface          integer not null,
  is_draw_detail           integer not null,
  start_type               varchar(15),
  start_dir                varchar(15),
  start_lonx               double not null,
  start_laty               double not null,
  end_type                 varchar(15),
  end_dir                  varchar(15),
  end_lonx                 double not null,
  end_laty                 double not null,
  foreign key(airport_id) references airport(airport_id)
);
CREATE TABLE IF NOT EXISTS parking(
  parking_id               integer primary key,
  airport_id               integer not null,
  type                     varchar(20),
  pushback                 varchar(5),
  name                     varchar(15),
  number                   integer not null,
  suffix                   varchar(5),
  airline_codes            text,
  radius                   double,
  heading                  double,
  has_jetway               integer not null,
  lonx                     double not null,
  laty                     double not null,
  foreign key(airport_id) references airport(airport_id)
);

-- Airports: KSEA and KBFI about 5 NM apart, KPDX about 115 NM south
INSERT INTO airport(airport_id, file_id, ident, icao, iata, name, city, state, country, region,
  fuel_flags, has_avgas, has_jetfuel, has_tower_object,
  tower_frequency, atis_frequency, awos_frequency, asos_frequency, unicom_frequency,
  is_closed, is_military, is_addon, num_com,
  num_parking_gate, num_parking_ga_ramp, num_parking_cargo, num_parking_mil_cargo, num_parking_mil_combat,
  num_approach, num_runway_hard, num_runway_soft, num_runway_water, num_runway_light,
  num_runway_end_closed, num_runway_end_vasi, num_runway_end_als, num_runway_end_ils,
  num_apron, num_taxi_path, num_helipad, num_jetway, num_starts,
  longest_runway_length, longest_runway_width, longest_runway_heading, longest_runway_surface,
  num_runways, largest_parking_ramp, largest_parking_gate, rating, is_3d,
  scenery_local_path, bgl_filename, left_lonx, top_laty, right_lonx, bottom_laty,
  mag_var, tower_altitude, tower_lonx, tower_laty, transition_altitude, altitude, lonx, laty)
VALUES
  (1, 1, 'KSEA', 'KSEA', 'SEA', 'Seattle-Tacoma Intl', 'Seattle', 'Washington', 'United States', 'K1',
   127, 1, 1, 1, 119900, 118000, NULL, NULL, NULL, 0, 0, 0, 3,
   1, 1, 0, 0, 0, 1, 1, 0, 0, 1, 0, 2, 1, 1, 1, 2, 0, 1, 2,
   11901, 150, 180.0, 'C', 1, 'RGAS', 'GH', 4, 0,
   'scenery/navdata.sql', 'navdata.sql', -122.330, 47.470, -122.290, 47.425,
   15.0, 600, -122.309, 47.449, 18000, 433, -122.309, 47.449),
  (2, 1, 'KBFI', 'KBFI', 'BFI', 'Boeing Field King Co Intl', 'Seattle', 'Washington', 'United States', 'K1',
   127, 1, 1, 1, 120600, 127750, NULL, NULL, NULL, 0, 0, 0, 2,
   0, 0, 0, 0, 0, 0, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 2,
   10007, 200, 135.0, 'A', 1, NULL, NULL, 2, 0,
   'scenery/navdata.sql', 'navdata.sql', -122.320, 47.545, -122.285, 47.515,
   15.0, NULL, NULL, NULL, 18000, 21, -122.302, 47.530),
  (3, 1, 'KPDX', 'KPDX', 'PDX', 'Portland Intl', 'Portland', 'Oregon', 'United States', 'K1',
   127, 1, 1, 1, 118700, 128350, NULL, NULL, NULL, 0, 0, 0, 2,
   0, 0, 0, 0, 0, 0, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 2,
   11000, 150, 100.0, 'C', 1, NULL, NULL, 2, 0,
   'scenery/navdata.sql', 'navdata.sql', -122.615, 45.595, -122.578, 45.583,
   15.0, NULL, NULL, NULL, 18000, 31, -122.597, 45.589);

-- One runway per airport, both ends (headings in degrees true)
INSERT INTO runway_end(runway_end_id, name, end_type, offset_threshold, blast_pad, overrun,
  left_vasi_type, left_vasi_pitch, right_vasi_type, right_vasi_pitch,
  has_closed_markings, has_stol_markings, is_takeoff, is_landing, is_pattern,
  app_light_system_type, has_end_lights, has_reils, has_touchdown_lights, num_strobes,
  ils_ident, heading, altitude, lonx, laty)
VALUES
  (1, '16L', 'P', 0, 0, 0, 'PAPI4', 3.0, NULL, NULL, 0, 0, 1, 1, 'LEFT', 'ALSF2', 1, 0, 1, 0, 'ISNQ', 180.0, 429, -122.3081, 47.4638),
  (2, '34R', 'S', 0, 0, 0, 'PAPI4', 3.0, NULL, NULL, 0, 0, 1, 1, 'LEFT', 'MALSR', 1, 0, 0, 0, NULL, 0.0, 347, -122.3078, 47.4312),
  (3, '14R', 'P', 0, 0, 0, NULL, NULL, NULL, NULL, 0, 0, 1, 1, 'LEFT', NULL, 1, 0, 0, 0, NULL, 135.0, 18, -122.3150, 47.5420),
  (4, '32L', 'S', 0, 0, 0, NULL, NULL, NULL, NULL, 0, 0, 1, 1, 'RIGHT', NULL, 1, 0, 0, 0, NULL, 315.0, 17, -122.2890, 47.5180),
  (5, '10R', 'P', 0, 0, 0, NULL, NULL, NULL, NULL, 0, 0, 1, 1, 'LEFT', NULL, 1, 0, 0, 0, NULL, 100.0, 27, -122.6120, 45.5927),
  (6, '28L', 'S', 0, 0, 0, NULL, NULL, NULL, NULL, 0, 0, 1, 1, 'LEFT', NULL, 1, 0, 0, 0, NULL, 280.0, 22, -122.5808, 45.5876);

INSERT INTO runway(runway_id, airport_id, primary_end_id, secondary_end_id, surface, length, width, heading,
  pattern_altitude, marking_flags, edge_light, center_light, has_center_red,
  primary_lonx, primary_laty, secondary_lonx, secondary_laty, altitude, lonx, laty)
VALUES
  (1, 1, 1, 2, 'C', 11901, 150, 180.0, 1433, 0, 'H', 'M', 1, -122.3081, 47.4638, -122.3078, 47.4312, 388, -122.30795, 47.4475),
  (2, 2, 3, 4, 'A', 10007, 200, 135.0, 1021, 0, 'M', NULL, 0, -122.3150, 47.5420, -122.2890, 47.5180, 18, -122.3020, 47.5300),
  (3, 3, 5, 6, 'C', 11000, 150, 100.0, 1031, 0, 'H', 'M', 0, -122.6120, 45.5927, -122.5808, 45.5876, 25, -122.5964, 45.59015);

-- Frequencies: tower 'T', ground 'G', ATIS 'A' (Hz)
INSERT INTO com(com_id, airport_id, type, frequency, name) VALUES
  (1, 1, 'T', 119900000, 'SEATTLE TOWER'),
  (2, 1, 'G', 121700000, 'SEATTLE GROUND'),
  (3, 1, 'A', 118000000, 'SEATTLE ATIS'),
  (4, 2, 'T', 120600000, 'BOEING TOWER'),
  (5, 2, 'G', 121900000, 'BOEING GROUND'),
  (6, 3, 'T', 118700000, 'PORTLAND TOWER'),
  (7, 3, 'G', 121900000, 'PORTLAND GROUND');

-- ILS on KSEA 16L
INSERT INTO ils(ils_id, ident, name, region, frequency, range, mag_var, has_backcourse,
  dme_range, dme_altitude, dme_lonx, dme_laty, gs_range, gs_pitch, gs_altitude, gs_lonx, gs_laty,
  loc_runway_end_id, loc_airport_ident, loc_runway_name, loc_heading, loc_width,
  end1_lonx, end1_laty, end_mid_lonx, end_mid_laty, end2_lonx, end2_laty, altitude, lonx, laty)
VALUES
  (1, 'ISNQ', 'SEATTLE 16L', 'K1', 110300, 27, 15.0, 0,
   27, 370, -122.3079, 47.4330, 27, 3.0, 420, -122.3100, 47.4600,
   1, 'KSEA', '16L', 180.0, 5.0,
   -122.3600, 47.5620, -122.3078, 47.5640, -122.2560, 47.5620, 347, -122.3078, 47.4300);

-- SEA VORTAC 116.8, range 130 NM
INSERT INTO vor(vor_id, file_id, ident, name, region, airport_id, type, frequency, channel, range, mag_var,
  dme_only, dme_altitude, dme_lonx, dme_laty, altitude, lonx, laty)
VALUES
  (1, 1, 'SEA', 'SEATTLE', 'K1', NULL, 'H', 116800, '115X', 130, 20.0, 0, 350, -122.3097, 47.4354, 350, -122.3097, 47.4354);

-- BF NDB 362 kHz at Boeing Field
INSERT INTO ndb(ndb_id, file_id, ident, name, region, airport_id, type, frequency, range, mag_var, altitude, lonx, laty)
VALUES
  (1, 1, 'BF', 'BOEING', 'K1', 2, 'H', 36200, 25, 15.0, 20, -122.3080, 47.5400);

-- Intersection north of Seattle, within range of SEA
INSERT INTO waypoint(waypoint_id, file_id, nav_id, ident, region, airport_id, type, num_victor_airway, num_jet_airway, mag_var, lonx, laty)
VALUES
  (1, 1, NULL, 'BLAKO', 'K1', NULL, 'WN', 1, 0, 15.0, -122.3722, 47.6236);

-- KSEA taxiway segments and parking spots
INSERT INTO taxi_path(taxi_path_id, airport_id, type, surface, width, name, is_draw_surface, is_draw_detail,
  start_type, start_dir, start_lonx, start_laty, end_type, end_dir, end_lonx, end_laty)
VALUES
  (1, 1, 'T', 'C', 75.0, 'A', 1, 1, 'N', NULL, -122.3050, 47.4600, 'N', NULL, -122.3050, 47.4500),
  (2, 1, 'T', 'A', 50.0, 'B', 1, 1, 'N', NULL, -122.3050, 47.4500, 'HS', NULL, -122.3075, 47.4500);

INSERT INTO parking(parking_id, airport_id, type, pushback, name, number, suffix, airline_codes, radius, heading, has_jetway, lonx, laty)
VALUES
  (1, 1, 'GH', 'B', 'GA', 1, NULL, 'ASA', 98.4, 270.0, 1, -122.3010, 47.4455),
  (2, 1, 'RGAS', 'NONE', 'P', 12, NULL, NULL, 32.8, 90.0, 0, -122.3015, 47.4420);
