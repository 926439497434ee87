-- Data for tests/TransferTests.cs (keys TR-*, ids 91xx): receiving, storage, finished goods and
-- transfers between factories. TR-F1 asks for parts (task TR-T1), TR-F2 picks them from its stock;
-- TR-F3's tasks and TR-F2's cartons TR-C3..C5 are only read; TR-F4 receives and stores.
INSERT INTO sys_factory (factory_id, factory_code, factory_name, enabled) VALUES (9101, 'TR1', 'TR-F1', 'Y')
INSERT INTO sys_factory (factory_id, factory_code, factory_name, enabled) VALUES (9102, 'TR2', 'TR-F2', 'Y')
INSERT INTO sys_factory (factory_id, factory_code, factory_name, enabled) VALUES (9103, 'TR3', 'TR-F3', 'Y')
INSERT INTO sys_factory (factory_id, factory_code, factory_name, enabled) VALUES (9104, 'TR4', 'TR-F4', 'Y')
INSERT INTO sys_warehouse (warehouse_id, warehouse_name, factory_id) VALUES (9101, 'TR-W1', 9101)
INSERT INTO sys_warehouse (warehouse_id, warehouse_name, factory_id) VALUES (9102, 'TR-W2', 9102)
INSERT INTO sys_warehouse (warehouse_id, warehouse_name, factory_id) VALUES (9104, 'TR-W4', 9104)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id) VALUES (9101, 'TR-A2', 'A', 9102)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id) VALUES (9102, 'TR-B2', 'B', 9102)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id) VALUES (9103, 'TR-G2', 'G', 9102)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id) VALUES (9104, 'TR-X2', 'X', 9102)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id) VALUES (9105, 'TR-ZT1', 'ZT', 9101)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id) VALUES (9106, 'TR-SH1', 'SH', 9101)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id) VALUES (9107, 'TR-A1', 'A', 9101)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id) VALUES (9109, 'TR-SH4', 'SH', 9104)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id) VALUES (9110, 'TR-A4', 'A', 9104)
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9101, 'TR-P1', 'Shaft', 10)
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9102, 'TR-P2', 'Gear', 5)
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9103, 'TR-P3', 'Pin', 1)
INSERT INTO sys_emp (emp_id, emp_no, emp_name, passwd, factory_id, enabled) VALUES (9101, 'tr_u', 'TR User', '', 9104, 'Y')
GO
-- Transfer task TR-T1 of TR-F1 and the two cartons TR-F2 picks for it.
INSERT INTO g_allocate_task_listMain (order_no, factory_id_from, status, need_tm) VALUES ('TR-T1', 9101, 'N', '2024-01-02')
INSERT INTO g_allocate_task_listDetail (guid, order_no, part_id, type, total_qty, totalBox_qty) VALUES ('TR-TD1', 'TR-T1', 9101, '0', 20, 2)
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('TR-BUY', 9101, 'TR-C1', 'L1', 10, 'E', 'TR-GR', 9101, 9102, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('TR-BUY', 9101, 'TR-C2', 'L1', 10, 'E', 'TR-GR', 9102, 9102, 'Y')
GO
-- TR-F3's tasks: urgent TR-P2 and TR-P3 (needed first), normal TR-P2, one line done, one task closed.
INSERT INTO g_allocate_task_listMain (order_no, factory_id_from, status, need_tm) VALUES ('TR-T2', 9103, 'N', '2024-01-05')
INSERT INTO g_allocate_task_listMain (order_no, factory_id_from, status, need_tm) VALUES ('TR-T3', 9103, 'N', '2024-01-03')
INSERT INTO g_allocate_task_listMain (order_no, factory_id_from, status, need_tm) VALUES ('TR-T4', 9103, 'Y', '2024-01-01')
INSERT INTO g_allocate_task_listDetail (order_no, part_id, type, total_qty, Alloc_qty) VALUES ('TR-T2', 9102, '0', 10, 0)
INSERT INTO g_allocate_task_listDetail (order_no, part_id, type, total_qty, Alloc_qty) VALUES ('TR-T2', 9102, '1', 10, 0)
INSERT INTO g_allocate_task_listDetail (order_no, part_id, type, total_qty, Alloc_qty) VALUES ('TR-T3', 9103, '1', 5, 0)
INSERT INTO g_allocate_task_listDetail (order_no, part_id, type, total_qty, Alloc_qty) VALUES ('TR-T3', 9101, '1', 5, 5)
INSERT INTO g_allocate_task_listDetail (order_no, part_id, type, total_qty, Alloc_qty) VALUES ('TR-T4', 9102, '1', 5, 0)
-- TR-P2 at TR-F2: lot L2 at A, the older L1 at B, the oldest L0 at a location of no usable type.
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('TR-BUY', 9102, 'TR-C3', 'L2', 5, 'E', 9101, 9102, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('TR-BUY', 9102, 'TR-C4', 'L1', 5, 'E', 9102, 9102, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('TR-BUY', 9102, 'TR-C5', 'L0', 5, 'E', 9104, 9102, 'Y')
GO
-- Carton receiving: order TR-ORD1's day plan (three lines) and its carton TR-R1.
INSERT INTO g_buy_day_fact (order_no, part_id, lot_no, qty, carton_qty) VALUES ('TR-ORD1', 9102, 'L1', 5, 1)
INSERT INTO g_buy_day_fact (order_no, part_id, lot_no, qty, carton_qty) VALUES ('TR-ORD1', 9101, 'L2', 10, 1)
INSERT INTO g_buy_day_fact (order_no, part_id, lot_no, qty, carton_qty) VALUES ('TR-ORD1', 9101, 'L1', 20, 2)
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('TR-ORD1', 9101, 'TR-R1', 'L1', 10, 'B', 0, 9104, 'Y')
GO
-- Storage: purchased carton TR-N1 waiting ('DJ'); finished goods TR-FG1, TR-FG2 on FG order TR-FGO1.
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('TR-BUY', 9101, 'TR-N1', 'L1', 10, 'DJ', 9109, 9104, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('TR-PRD', 9103, 'TR-FG1', 'L1', 1, 'A', 9110, 9104, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('TR-PRD', 9103, 'TR-FG2', 'L1', 2, 'A', 9110, 9104, 'Y')
INSERT INTO g_nc_listMain (order_no, type_code) VALUES ('TR-FGO1', 'FG')
INSERT INTO g_nc_listDetail (order_no, part_id, carton_no, lot_no, qty, vendor_id) VALUES ('TR-FGO1', 9103, 'TR-FG1', 'L1', 1, 9101)
INSERT INTO g_nc_listDetail (order_no, part_id, carton_no, lot_no, qty, vendor_id) VALUES ('TR-FGO1', 9103, 'TR-FG2', 'L1', 2, 9101)
GO
