-- Quality check (ConfirmQcOrder) and stocktaking (GetStockDateByLocate) data: keys QC-*, 96xx.
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9601, 'QC-P1', 'Valve', 10)
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, snp_qty, plan_qty, status, group_no, locate_id, factory_id, vendor_id, enabled)
    VALUES ('QC-BUY', 9601, 'QC-C1', 'L1', 10, 10, 10, 'C', '', 9601, 96, 9601, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, snp_qty, plan_qty, status, group_no, locate_id, factory_id, vendor_id, enabled)
    VALUES ('QC-BUY', 9601, 'QC-C2', 'L2', 10, 10, 10, 'C', '', 9601, 96, 9601, 'Y')
INSERT INTO sys_stock (part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled)
    VALUES (9601, 'QC-C3', 'L3', 4, 'E', 9602, 96, 'Y')
INSERT INTO g_qc_list (order_no, part_id, carton_no, lot_no, qty, nc_qty, is_qc, enabled) VALUES ('QC-O1', 9601, 'QC-C1', 'L1', 10, 0, 'N', 'Y')
INSERT INTO g_qc_list (order_no, part_id, carton_no, lot_no, qty, nc_qty, is_qc, enabled) VALUES ('QC-O1', 9601, 'QC-C2', 'L2', 10, 0, 'N', 'Y')
GO
-- Order QC-O2 waiting for the check: pack sizes 10 (two cartons) and 6; QC-C7 checked, QC-C8 disabled.
-- QC-C9NC: a rejected carton on check order QC-NC1; QC-NCL: the rejects' location.
INSERT INTO g_qc_list (order_no, part_id, carton_no, lot_no, qty, is_qc, enabled) VALUES ('QC-O2', 9601, 'QC-C4', 'L4', 10, 'N', 'Y')
INSERT INTO g_qc_list (order_no, part_id, carton_no, lot_no, qty, is_qc, enabled) VALUES ('QC-O2', 9601, 'QC-C5', 'L4', 10, 'N', 'Y')
INSERT INTO g_qc_list (order_no, part_id, carton_no, lot_no, qty, is_qc, enabled) VALUES ('QC-O2', 9601, 'QC-C6', 'L4', 6, 'N', 'Y')
INSERT INTO g_qc_list (order_no, part_id, carton_no, lot_no, qty, is_qc, enabled) VALUES ('QC-O2', 9601, 'QC-C7', 'L4', 10, 'Y', 'Y')
INSERT INTO g_qc_list (order_no, part_id, carton_no, lot_no, qty, is_qc, enabled) VALUES ('QC-O2', 9601, 'QC-C8', 'L4', 10, 'N', 'N')
INSERT INTO g_nc_listMain (order_no, type_code) VALUES ('QC-NC1', 'DJ')
INSERT INTO g_nc_listDetail (order_no, part_id, carton_no, lot_no, qty, vendor_id) VALUES ('QC-NC1', 9601, 'QC-C9NC', 'L4', 2, 9601)
INSERT INTO sys_locate (locate_id, locate_name, locate_type) VALUES (9603, 'QC-NCL', 'NC')
GO
