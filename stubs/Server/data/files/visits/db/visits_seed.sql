-- DB update of the VISITS component database (dwnld_type 1, served by visit_download): the second visit's fence
-- grows to 300 m. Written to be applied again without effect: a device that has it keeps what it has.
UPDATE visit SET radius_m = 300 WHERE visit_id = 'V2';
INSERT OR IGNORE INTO db_update (update_id, applied_on) VALUES ('visits_seed_1', datetime('now'));
