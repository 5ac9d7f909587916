-- The local database's tables, as the first sync brings them down
CREATE TABLE IF NOT EXISTS tblDevices (
    device_id INTEGER PRIMARY KEY,
    client_id INTEGER,
    device_unique_id TEXT,
    is_active INTEGER,
    location_id INTEGER,
    zone_id INTEGER,
    mobile_number TEXT,
    pin TEXT,
    os TEXT,
    software_version TEXT,
    sync_freq INTEGER,
    software_version_url TEXT,
    is_update_available INTEGER,
    device_model_id INTEGER,
    config_settings TEXT
);
CREATE TABLE IF NOT EXISTS tblDeviceConfig (
    client_id INTEGER,
    device_model_id INTEGER,
    global_config_settings TEXT
);
CREATE TABLE IF NOT EXISTS tblSubDeviceDirections (
    direction_id INTEGER PRIMARY KEY,
    direction TEXT
);
CREATE TABLE IF NOT EXISTS tblSubDeviceTypes (
    subdevicetype_id INTEGER PRIMARY KEY,
    subdevice_type TEXT
);
CREATE TABLE IF NOT EXISTS tblSubDevices (
    subdevice_id INTEGER PRIMARY KEY,
    device_id INTEGER,
    subdevice_name TEXT,
    subdevice_description TEXT,
    direction_id INTEGER,
    subdevice_type_id INTEGER,
    is_active INTEGER,
    IPAddress TEXT,
    PortNumber INTEGER,
    pin TEXT,
    enable_antipassback INTEGER,
    antipassback_time INTEGER
);
CREATE TABLE IF NOT EXISTS tblUsers (
    user_id INTEGER PRIMARY KEY AUTOINCREMENT,
    temp_user_id INTEGER,
    first_name TEXT,
    last_name TEXT
);
CREATE TABLE IF NOT EXISTS tblUserLocations (
    user_id INTEGER,
    location_id INTEGER
);
CREATE TABLE IF NOT EXISTS tblUserTokens (
    user_id INTEGER,
    is_active INTEGER,
    revision_no INTEGER,
    token_type_id INTEGER,
    enrolled_device_id INTEGER,
    valid_from TEXT,
    token_data BLOB
);
CREATE TABLE IF NOT EXISTS tblTimeLogs (
    time_id INTEGER PRIMARY KEY,
    location_id INTEGER,
    supplier_id INTEGER,
    user_id INTEGER,
    user_type_id INTEGER,
    trade_id INTEGER,
    visit_type_id INTEGER,
    login_device_id INTEGER,
    logoff_device_id INTEGER,
    login_date TEXT,
    logoff_date TEXT,
    is_login_manual_entry INTEGER,
    is_logoff_manual_entry INTEGER,
    is_failed_identification INTEGER,
    location_wbs_id INTEGER
);
INSERT OR IGNORE INTO tblSubDeviceDirections (direction_id, direction) VALUES (1, 'In'), (2, 'Out'), (3, 'Enrolment'), (4, 'In/Out');
INSERT OR IGNORE INTO tblSubDeviceTypes (subdevicetype_id, subdevice_type) VALUES (1, 'VisionPass');
