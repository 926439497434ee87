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
