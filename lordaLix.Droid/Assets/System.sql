-- System database of lordaLix (System.db3): the schema script that DSSqliteConnection runs once,
-- when it creates the database file. System.txt beside this file is this text, AES-encrypted with
-- CryptoHelper.Sym_Encryption under the key and IV written in DSSqliteConnection.GetSystemConnection.
-- Keep this file ASCII: CryptoHelper reads and writes the text as ASCII.
--
-- Tasks: LocalDBHelper runs the task_query_meta rows of a task in query_no order in one
-- transaction. Each property of the view model it is given is bound as "@" + its name, so the
-- parameters below are view-model property names; a select ("S") copies its columns into the
-- properties of the same name ("single"), or adds one child per row to the collection named in
-- control ("multi"); a write runs once, or once per item of the control collection ("multi").
-- LocalDBHelper binds no task_bt_mapping rows; the table is kept in the shape the local-DB engine
-- (LocalDBServiceExecutor) reads.

CREATE TABLE task_query_meta (
    task_name    TEXT NOT NULL,
    query_no     INTEGER NOT NULL,
    query_type   TEXT NOT NULL,
    instance     TEXT NOT NULL,
    query_string TEXT NOT NULL,
    control      TEXT,
    PRIMARY KEY (task_name, query_no)
);

CREATE TABLE task_bt_mapping (
    task_name TEXT NOT NULL,
    query_no  INTEGER NOT NULL,
    param     TEXT NOT NULL,
    bt        TEXT NOT NULL,
    flow      SMALLINT NOT NULL
);

-- Saved servers (ServerInformation_VM). is_default = 1 marks the server signed in to at start.
CREATE TABLE server_info (
    id           INTEGER PRIMARY KEY AUTOINCREMENT,
    name         TEXT NOT NULL,
    base_url     TEXT NOT NULL,
    is_debug     INTEGER NOT NULL DEFAULT 0,
    is_default   INTEGER NOT NULL DEFAULT 0,
    app_folder   TEXT,
    security_url TEXT,
    service_url  TEXT,
    sencha_url   TEXT,
    version      TEXT,
    sso_type     TEXT,
    hashcode     TEXT,
    component    TEXT,
    service_name TEXT,
    app_db_path  TEXT
);

-- Offline components installed for a server (Offline_Info, ServerInformation_VM.Cmp_name_List).
CREATE TABLE offline_path (
    server_id  INTEGER NOT NULL,
    ai_cmp     TEXT NOT NULL,
    ai_svc     TEXT,
    sencha_url TEXT,
    appdb_path TEXT,
    UNIQUE (server_id, ai_cmp)
);

-- Last login per server (LoginHistory): user defaults and menus kept for the offline login.
CREATE TABLE login_history (
    id                 INTEGER PRIMARY KEY AUTOINCREMENT,
    server_id          INTEGER NOT NULL UNIQUE,
    app_root_folder    TEXT,
    last_user_defaults TEXT,
    last_bpc           TEXT,
    online_bpc         TEXT,
    last_login_time    TEXT
);

-- Favourite activities per user, role and OU (Fav_Act_Details).
CREATE TABLE fav_act (
    user     TEXT,
    role     TEXT,
    ou       TEXT,
    act_code TEXT
);

-- Running location trackers, restarted after login or when GPS comes back (GeoTask_Info).
CREATE TABLE geotrack_task (
    server_id            INTEGER NOT NULL,
    ctxt_userid          TEXT,
    tracker_id           TEXT NOT NULL,
    tracker_meta_json    TEXT,
    addtionalinputs_json TEXT,
    UNIQUE (server_id, ctxt_userid, tracker_id)
);

-- Firebase token per server and the users who registered it (FCMToken_VM).
CREATE TABLE fire_token (
    server_id INTEGER PRIMARY KEY,
    token     TEXT,
    users     TEXT
);

-- Debug records of service calls, read by DebugPage (Task_Details; times are DateTime ticks).
CREATE TABLE task_details (
    request_id    TEXT,
    ui            TEXT,
    task          TEXT,
    request       TEXT,
    response      TEXT,
    request_time  INTEGER,
    response_time INTEGER
);

-- Servers: ServerInformation_VM, ServerList_VM (ServerListPage, ServerInformation, App, MainActivity, OfflineHelper)
INSERT INTO task_query_meta (task_name, query_no, query_type, instance, query_string, control) VALUES
('FET_SERVER_LIST', 1, 'S', 'multi', 'SELECT id, name, base_url, is_debug, is_default, app_folder, security_url, service_url, sencha_url, version, sso_type, hashcode, component, service_name, app_db_path FROM server_info ORDER BY id', 'ServerList'),
('FET_DEF_SERVER', 1, 'S', 'single', 'SELECT id, name, base_url, is_debug, is_default, app_folder, security_url, service_url, sencha_url, version, sso_type, hashcode, component, service_name, app_db_path FROM server_info WHERE is_default = 1 ORDER BY id LIMIT 1', NULL),
('FET_DEF_SERVER', 2, 'S', 'multi', 'SELECT ai_cmp, ai_svc, sencha_url, appdb_path FROM offline_path WHERE server_id = @id', 'Cmp_name_List'),
('FET_SERVER_INFO', 1, 'S', 'single', 'SELECT id, name, base_url, is_debug, is_default, app_folder, security_url, service_url, sencha_url, version, sso_type, hashcode, component, service_name, app_db_path FROM server_info WHERE id = @id', NULL),
('INS_NEW_SERVER', 1, 'I', 'single', 'INSERT INTO server_info (name, base_url, is_debug, is_default, app_folder) VALUES (@name, @base_url, @is_debug, @is_default, @app_folder)', NULL),
('INS_NEW_SERVER_DEF', 1, 'U', 'single', 'UPDATE server_info SET is_default = 0 WHERE @is_default = 1', NULL),
('INS_NEW_SERVER_DEF', 2, 'I', 'single', 'INSERT INTO server_info (name, base_url, is_debug, is_default, app_folder) VALUES (@name, @base_url, @is_debug, @is_default, @app_folder)', NULL),
('UPD_SERVER_INFO', 1, 'U', 'single', 'UPDATE server_info SET name = @name, base_url = @base_url, is_debug = @is_debug, app_folder = @app_folder, security_url = @security_url, service_url = @service_url, sencha_url = @sencha_url, version = @version, sso_type = @sso_type, hashcode = @hashcode, component = @component, service_name = @service_name WHERE id = @id', NULL),
('UPD_DEF_SERVER', 1, 'U', 'single', 'UPDATE server_info SET is_default = CASE WHEN id = @id THEN 1 ELSE 0 END', NULL),
('DEL_SERVER', 1, 'D', 'multi', 'DELETE FROM offline_path WHERE server_id = @del_id', 'ServerList'),
('DEL_SERVER', 2, 'D', 'multi', 'DELETE FROM login_history WHERE server_id = @del_id', 'ServerList'),
('DEL_SERVER', 3, 'D', 'multi', 'DELETE FROM geotrack_task WHERE server_id = @del_id', 'ServerList'),
('DEL_SERVER', 4, 'D', 'multi', 'DELETE FROM fire_token WHERE server_id = @del_id', 'ServerList'),
('DEL_SERVER', 5, 'D', 'multi', 'DELETE FROM server_info WHERE id = @del_id', 'ServerList'),
('INS_NEW_OFFLINE_PATH', 1, 'I', 'single', 'INSERT OR REPLACE INTO offline_path (server_id, ai_cmp, ai_svc, appdb_path) VALUES (@id, @component, @service_name, @app_db_path)', NULL),
('INS_NEW_OFFLINE_PATH', 2, 'U', 'single', 'UPDATE server_info SET component = @component, service_name = @service_name, app_db_path = @app_db_path WHERE id = @id', NULL);

-- Login history: LoginHistory (SecurityHelper, App, ServerListPage, HamburgerPage, DSActivityHelper, DSNotificationActivity)
INSERT INTO task_query_meta (task_name, query_no, query_type, instance, query_string, control) VALUES
('INS_OFFLINE_LOGIN', 1, 'I', 'single', 'INSERT OR REPLACE INTO login_history (server_id, app_root_folder, last_user_defaults, last_bpc, online_bpc, last_login_time) VALUES (@server_id, @app_root_folder, @last_user_defaults, @last_bpc, @online_bpc, @last_login_time)', NULL),
('FET_OFFLINE_LOGIN', 1, 'S', 'single', 'SELECT id, server_id, app_root_folder, last_user_defaults, last_bpc, online_bpc, last_login_time FROM login_history WHERE server_id = @server_id', NULL),
('FET_ONLINE_LOGIN', 1, 'S', 'single', 'SELECT id, server_id, app_root_folder, last_user_defaults, last_bpc, online_bpc, last_login_time FROM login_history WHERE server_id = @server_id', NULL),
('DEL_ONLINE_BPC', 1, 'U', 'single', 'UPDATE login_history SET online_bpc = NULL WHERE server_id = @server_id', NULL);

-- Favourites: Fav_Act_VM (list) and Fav_Act_Details (one entry) (HamburgerPage, DSShortcutHelper)
INSERT INTO task_query_meta (task_name, query_no, query_type, instance, query_string, control) VALUES
('GET_FAV_ACT', 1, 'S', 'multi', 'SELECT user, role, ou, act_code FROM fav_act WHERE user = @user AND role = @role AND ou = @ou', 'Fav_Act_List'),
('GET_FAV_ASC', 1, 'S', 'multi', 'SELECT user, role, ou, act_code FROM fav_act WHERE user = @user AND role = @role AND ou = @ou ORDER BY act_code ASC', 'Fav_Act_List'),
('INS_FAV_ACT', 1, 'I', 'single', 'INSERT INTO fav_act (user, role, ou, act_code) VALUES (@user, @role, @ou, @act_code)', NULL),
('DEL_FAV_ACT', 1, 'D', 'single', 'DELETE FROM fav_act WHERE user = @user AND role = @role AND ou = @ou AND act_code = @act_code', NULL);

-- Geotracking: GeoTask_Info (one tracker) and GeoTask_Info_VM (list) (GeoPlugin, App, LocationTracker, GPSProviderReceiver)
INSERT INTO task_query_meta (task_name, query_no, query_type, instance, query_string, control) VALUES
('SYS_GEOTRACK_INS', 1, 'I', 'single', 'INSERT OR REPLACE INTO geotrack_task (server_id, ctxt_userid, tracker_id, tracker_meta_json, addtionalinputs_json) VALUES (@server_id, @ctxt_userid, @tracker_id, @Tracker_Meta_Json, @AddtionalInputs_Json)', NULL),
('SYS_GEOTRACK_DEL', 1, 'D', 'single', 'DELETE FROM geotrack_task WHERE server_id = @server_id AND tracker_id = @tracker_id', NULL),
('FET_GEOTRACK_TASK', 1, 'S', 'multi', 'SELECT tracker_id, tracker_meta_json, addtionalinputs_json FROM geotrack_task WHERE server_id = @server_id AND ctxt_userid = @ctxt_userid', 'GeoTask_Info_list');

-- Firebase token: FCMToken_VM (FCMFirebaseMessagingService)
INSERT INTO task_query_meta (task_name, query_no, query_type, instance, query_string, control) VALUES
('INS_FIRE_TOKEN', 1, 'I', 'single', 'INSERT OR REPLACE INTO fire_token (server_id, token, users) VALUES (@ServerID, @Token, @Users)', NULL);

-- Debug records: TaskDetailsList (list, TDList; its first item carries the ui filter) and Task_Details (DebugPage)
INSERT INTO task_query_meta (task_name, query_no, query_type, instance, query_string, control) VALUES
('GET_UI', 1, 'S', 'multi', 'SELECT DISTINCT ui FROM task_details ORDER BY ui', 'TDList'),
('GET_TASK', 1, 'S', 'multi', 'SELECT DISTINCT ui, task FROM task_details WHERE ui = @ui ORDER BY task', 'TDList'),
('GET_REQ_DATA', 1, 'S', 'single', 'SELECT request_id AS requestId, request, request_time AS requestTime FROM task_details WHERE ui = @ui AND task = @task ORDER BY request_time DESC LIMIT 1', NULL),
('GET_RES_DATA', 1, 'S', 'single', 'SELECT response, response_time AS responseTime FROM task_details WHERE ui = @ui AND task = @task ORDER BY request_time DESC LIMIT 1', NULL);
