-- The VISITS component database (visits.db) of the offline app: server data. The replacement server runs this
-- script into a new SQLite file and serves it as visits.db inside visits_offline.zip (its unify_discovery.json
-- names "AppDB": "visits.db").
--
-- Tasks: LocalDBServiceExecutor reads a task's task_query_meta rows (in query_no order). A request-JSON task binds
-- "_hseg" values through task_bt_mapping (flow 0 in, 1 out, 2 both: bt is the JSON name, param the SQL one) and its
-- additional inputs as "@" + their key; a view-model task (FET_TOP, INS_SYNC_STATUS, ...) binds each property of
-- the view model as "@" + its name and copies selected columns into the properties of the same name.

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

-- Terminal actions (AutoSyncHelper.FetchTerminalActions).
CREATE TABLE sync_meta_queryref (
    id              INTEGER PRIMARY KEY,
    terminal_action TEXT NOT NULL,
    confirmtaskref  TEXT,
    uploadtaskref   TEXT,
    purgetaskref    TEXT,
    geolocationtask TEXT,
    attachment_ref  TEXT,
    attachment_upd  TEXT,
    upduser         TEXT,
    upddate         TEXT
);

-- Queued uploads (SyncStatus_VM): status 0 queued, 1 request built, 2 posted, 3 confirmed and purged, -1 rejected.
CREATE TABLE sync_status (
    tdlld_guid      TEXT PRIMARY KEY,
    terminal_action TEXT,
    component       TEXT,
    service         TEXT,
    status          TEXT,
    request_json    TEXT,
    request_time    TEXT,
    post_time       TEXT,
    posted_counts   INTEGER DEFAULT 0,
    query_string    TEXT,
    upduser         TEXT,
    upl_ex          TEXT,
    att_fileid      TEXT
);

-- Download, upload and confirm actions of the standard tasks (SYS_APP_INIT, SYS_SYNC_*), by trigger.
CREATE TABLE std_action (
    trigger_task TEXT NOT NULL,
    component    TEXT NOT NULL,
    service_name TEXT NOT NULL,
    task_name    TEXT NOT NULL
);

-- DB updates applied from the server (type 1 scripts).
CREATE TABLE db_update (
    update_id  TEXT PRIMARY KEY,
    applied_on TEXT
);

-- The visits of the plan, with the place's fence.
CREATE TABLE visit (
    visit_id   TEXT PRIMARY KEY,
    plan_id    TEXT NOT NULL,
    place      TEXT NOT NULL,
    phone      TEXT,
    center_lat REAL,
    center_lng REAL,
    radius_m   REAL,
    fence_state TEXT DEFAULT ''
);

-- Location points (the login entry and every tracked fix) and fence transitions.
CREATE TABLE visit_track (
    tracker_id TEXT NOT NULL,
    lat        REAL,
    lng        REAL,
    trigger_task TEXT,
    tracked_on TEXT
);

CREATE TABLE visit_fence_log (
    visit_id TEXT NOT NULL,
    event    TEXT NOT NULL,
    logged_on TEXT
);

INSERT INTO visit (visit_id, plan_id, place, phone, center_lat, center_lng, radius_m) VALUES
('V1', 'P1', 'Asha Stores, MG Road', '+919800000001', 12.9750, 77.6060, 200),
('V2', 'P1', 'Ravi Traders, Indiranagar', '+919800000002', 12.9784, 77.6408, 250);

INSERT INTO sync_meta_queryref (id, terminal_action, confirmtaskref, uploadtaskref, purgetaskref, geolocationtask, attachment_ref, attachment_upd) VALUES
(1, 'SYS_TASK_LOGIN', NULL, NULL, NULL, 'sys_login_geo', NULL, NULL),
(2, 'VISITTRACK', NULL, NULL, 'visittrack_pg', NULL, NULL, NULL);

INSERT INTO std_action (trigger_task, component, service_name, task_name) VALUES
('SYS_APP_INIT', 'VISITS', 'visit_download', 'visit_dl_init'),
('AUTO_SYNC', 'VISITS', 'visit_download', 'visit_dl_init');

INSERT INTO task_query_meta (task_name, query_no, query_type, instance, query_string, control) VALUES
-- Offline init: the components this database serves.
('APPDB_CMP_FETCH', 1, 'S', 'multi', 'SELECT ''VISITS'' AS cmp_name', 'cmp_lst'),
-- App init and download: the actions to run, and the download request header (the last update applied).
('SYS_APP_INIT', 1, 'S', 'multi', 'SELECT component, service_name, task_name FROM std_action WHERE trigger_task = @trigger_task', 'ActionCollection'),
('SYS_SYNC_DOWNLOAD', 1, 'S', 'multi', 'SELECT component, service_name, task_name FROM std_action WHERE trigger_task = @trigger_task', 'ActionCollection'),
('visit_dl_init', 1, 'S', 'single', 'SELECT IFNULL(MAX(update_id), '''') AS last_update FROM db_update', 'ai_hdr_seg'),
-- Login geotrack entry (App.LoginSuccessAsync): the tracker to store and restart at each sign-in.
('sys_login_gtinp', 1, 'S', 'single', 'SELECT ''LOGIN_'' || @ctxt_userid AS mstd_tracker_id', 'hdr'),
('sys_login_gtinp', 2, 'S', 'single', 'SELECT ''VISITTRACK'' AS Task, ''VISITS'' AS Component, ''TASK'' AS Task_Type, ''visit_upload'' AS Service', 'meta'),
('sys_login_gtinp', 3, 'S', 'multi', 'SELECT ''SYS_TASK_LOGIN'' AS trigger_task', 'data'),
('sys_login_geo', 1, 'I', 'single', 'INSERT INTO visit_track (tracker_id, lat, lng, trigger_task, tracked_on) VALUES (@mstd_tracker_id, @mstd_tracker_lat, @mstd_tracker_lng, @trigger_task, datetime(''now''))', NULL),
-- A tracked point (LocationTracker, "_gtupd"): the point, queued for upload as a VISITTRACK request.
('VISITTRACK_gtupd', 1, 'I', 'single', 'INSERT INTO visit_track (tracker_id, lat, lng, trigger_task, tracked_on) VALUES (@mstd_tracker_id, @mstd_tracker_lat, @mstd_tracker_lng, ''VISITTRACK'', datetime(''now''))', NULL),
('VISITTRACK_gtupd', 2, 'I', 'single', 'INSERT INTO sync_status (tdlld_guid, terminal_action, component, service, status, request_json, request_time, posted_counts, upduser) SELECT g, ''VISITTRACK'', ''VISITS'', ''visit_upload'', ''1'', json_object(''vt_hdr_in'', json_object(''guid'', g), ''vt_ml_in'', json_array(json_object(''tracker_id'', @mstd_tracker_id, ''lat'', @mstd_tracker_lat, ''lng'', @mstd_tracker_lng)), ''context'', json_object(''ou'', @ctxt_ou, ''role'', @ctxt_role, ''languageid'', @ctxt_lang)), datetime(''now''), 0, @ctxt_userid FROM (SELECT lower(hex(randomblob(16))) AS g)', NULL),
-- StopAllTracking ("_gtsp").
('VISITTRACK_gtsp', 1, 'I', 'single', 'INSERT INTO visit_track (tracker_id, trigger_task, tracked_on) VALUES (@mstd_tracker_id, ''STOP'', datetime(''now''))', NULL),
-- Sync: the next request to post, its attachments, status updates, confirmation and purge.
('FET_TOP', 1, 'S', 'single', 'SELECT tdlld_guid, terminal_action, component, service, status, request_json, posted_counts FROM sync_status WHERE status = ''1'' AND tdlld_guid NOT LIKE ''%\_%'' ESCAPE ''\'' ORDER BY request_time, rowid LIMIT 1', NULL),
('FET_DEP_IMG_REQ', 1, 'S', 'multi', 'SELECT tdlld_guid, terminal_action, component, service, status, request_json, posted_counts FROM sync_status WHERE tdlld_guid LIKE @tdlld_guid || ''\_%'' ESCAPE ''\'' AND status = ''1''', 'Sync_Status'),
('INS_SYNC_STATUS', 1, 'I', 'single', 'INSERT INTO sync_status (tdlld_guid, terminal_action, component, service, status, request_json, request_time, posted_counts, upduser) VALUES (@tdlld_guid, @terminal_action, @component, @service, @status, @request_json, @request_time, IFNULL(@posted_counts, 0), @upduser)', NULL),
('UPD_SYNC_STATUS', 1, 'U', 'single', 'UPDATE sync_status SET status = IFNULL(@status, status), request_json = IFNULL(@request_json, request_json), component = IFNULL(@component, component), service = IFNULL(@service, service), post_time = IFNULL(@post_time, post_time), posted_counts = IFNULL(@posted_counts, posted_counts), att_fileid = IFNULL(@att_fileId, att_fileid) WHERE tdlld_guid = @tdlld_guid', NULL),
('UPD_FAILED_SYNC_STATUS', 1, 'U', 'single', 'UPDATE sync_status SET status = IFNULL(@status, status), upl_ex = @UPL_EX, post_time = @post_time, posted_counts = IFNULL(@posted_counts, posted_counts) WHERE tdlld_guid = @tdlld_guid', NULL),
('STD_CONFIRM_FET', 1, 'S', 'single', 'SELECT ''VISITS'' AS Component, ''visit_confirm'' AS ServiceName', NULL),
('FET_SYNC_CONFIRM', 1, 'S', 'multi', 'SELECT tdlld_guid, terminal_action FROM sync_status WHERE status = ''2''', 'GUID_in_list'),
('visittrack_pg', 1, 'D', 'single', 'DELETE FROM visit_track WHERE tracker_id IN (SELECT json_extract(request_json, ''$.vt_ml_in[0].tracker_id'') FROM sync_status WHERE tdlld_guid = @autosync_guid) AND tracked_on <= (SELECT request_time FROM sync_status WHERE tdlld_guid = @autosync_guid)', NULL),
-- Geofences: the plan's visits as fences ("_gfcr"), a fence removed ("_gfrm"), its enter and exit tasks.
('VISITFENCE_gfcr', 1, 'S', 'multi', 'SELECT ''Y'' AS ctrl', 'MSTD_GEOFENCE_CTRL'),
('VISITFENCE_gfcr', 2, 'S', 'multi', 'SELECT visit_id, center_lat, center_lng, radius_m, place FROM visit WHERE plan_id = @plan_id', 'new_fence_list'),
('VISITFENCE_gfcr', 3, 'U', 'single', 'UPDATE visit SET fence_state = ''monitored'' WHERE plan_id = @plan_id', NULL),
('VISITFENCE_gfrm', 1, 'S', 'single', 'SELECT visit_id AS fence_id FROM visit WHERE visit_id = @visit_id', NULL),
('VISITFENCE_gfrm', 2, 'U', 'single', 'UPDATE visit SET fence_state = ''removed'' WHERE visit_id = @visit_id', NULL),
('VISITFENCE_gfcr_gfent', 1, 'I', 'single', 'INSERT INTO visit_fence_log (visit_id, event, logged_on) VALUES (@MSTD_FENCE_ID, ''enter'', datetime(''now''))', NULL),
('VISITFENCE_gfcr_gfent', 2, 'U', 'single', 'UPDATE visit SET fence_state = ''inside'' WHERE visit_id = @MSTD_FENCE_ID', NULL),
('VISITFENCE_gfcr_gfext', 1, 'I', 'single', 'INSERT INTO visit_fence_log (visit_id, event, logged_on) VALUES (@MSTD_FENCE_ID, ''exit'', datetime(''now''))', NULL),
('VISITFENCE_gfcr_gfext', 2, 'U', 'single', 'UPDATE visit SET fence_state = ''outside'' WHERE visit_id = @MSTD_FENCE_ID', NULL),
-- SMS form (SMSPlugin, meta.Task "...~SYS_SMS_FETCH"): the next visit's phone and a message.
('SYS_SMS_FETCH', 1, 'S', 'single', 'SELECT phone AS sms_to, ''Visit planned today at '' || place AS msg FROM visit WHERE fence_state <> ''removed'' ORDER BY visit_id LIMIT 1', NULL);

INSERT INTO task_bt_mapping (task_name, query_no, param, bt, flow) VALUES
('SYS_APP_INIT', 1, 'component', 'Component', 1),
('SYS_APP_INIT', 1, 'service_name', 'ServiceName', 1),
('SYS_APP_INIT', 1, 'task_name', 'TaskName', 1),
('SYS_SYNC_DOWNLOAD', 1, 'component', 'Component', 1),
('SYS_SYNC_DOWNLOAD', 1, 'service_name', 'ServiceName', 1),
('SYS_SYNC_DOWNLOAD', 1, 'task_name', 'TaskName', 1),
('visit_dl_init', 1, 'last_update', 'last_update', 1),
('sys_login_gtinp', 1, 'mstd_tracker_id', 'mstd_tracker_id', 1),
('sys_login_gtinp', 2, 'Task', 'Task', 1),
('sys_login_gtinp', 2, 'Component', 'Component', 1),
('sys_login_gtinp', 2, 'Task_Type', 'Task_Type', 1),
('sys_login_gtinp', 2, 'Service', 'Service', 1),
('sys_login_gtinp', 3, 'trigger_task', 'trigger_task', 1),
('VISITFENCE_gfcr', 1, 'ctrl', 'ctrl', 1),
('VISITFENCE_gfcr', 2, 'plan_id', 'plan_id', 0),
('VISITFENCE_gfcr', 2, 'visit_id', 'MSTD_FENCE_ID', 1),
('VISITFENCE_gfcr', 2, 'center_lat', 'MSTD_CENTER_LAT', 1),
('VISITFENCE_gfcr', 2, 'center_lng', 'MSTD_CENTER_LNG', 1),
('VISITFENCE_gfcr', 2, 'radius_m', 'MSTD_RADIUS_M', 1),
('VISITFENCE_gfcr', 2, 'place', 'place', 1),
('VISITFENCE_gfcr', 3, 'plan_id', 'plan_id', 0),
('VISITFENCE_gfrm', 1, 'visit_id', 'visit_id', 0),
('VISITFENCE_gfrm', 1, 'fence_id', 'fence_id', 1),
('VISITFENCE_gfrm', 2, 'visit_id', 'visit_id', 0);
