-- DB update of the VISITS component database (dwnld_type 1, served by visit_download): the plan's third visit.
-- Written to be applied again without effect: a device that has it keeps what it has.
INSERT OR IGNORE INTO visit (visit_id, plan_id, place, phone, center_lat, center_lng, radius_m) VALUES
('V3', 'P1', 'Meena Medicals, Koramangala', '+919800000003', 12.9352, 77.6245, 250);
INSERT OR IGNORE INTO db_update (update_id, applied_on) VALUES ('visits_seed_1', datetime('now'));
