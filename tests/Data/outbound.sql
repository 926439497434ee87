-- Data for tests/OutboundTests.cs (keys OB-*, ids 93xx, factory 93): location checks, outsourcing
-- picking, outbound to the delivery area, production finish, sales outbound, stock queries.
INSERT INTO sys_factory (factory_id, factory_code, factory_name, enabled) VALUES (93, 'OB', 'OB Factory', 'Y')
INSERT INTO sys_warehouse (warehouse_id, warehouse_name, warehouse_desc, factory_id) VALUES (9301, 'OB-W', 'OB Store', 93)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (9301, 'OB-A1', 'A', 9301, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (9302, 'OB-P1', 'P', 9301, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (9303, 'OB-A2', 'A', 9301, 'N')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (9304, 'OB-GYS', 'GYS', 9301, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (9305, 'OB-SH', 'SH', 9301, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (9306, 'OB-B1', 'B', 9301, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (9307, 'OB-FG', 'FG', 9301, 'Y')
INSERT INTO sys_vendor (vendor_id, vendor_code, vendor_name) VALUES (9301, 'OB-V1', 'OB Vendor')
INSERT INTO sys_customer (customer_id, customer_name) VALUES (9301, 'OB Customer')
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9310, 'OB-P10', 'Pump', 1)
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9311, 'OB-P11', 'Seal', 6)
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9312, 'OB-P12', 'Shaft', 2)
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9313, 'OB-P13', 'Bolt', 4)
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9314, 'OB-P14', 'Ring', 5)
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (9315, 'OB-P15', 'Motor', 5)
GO
-- Stock of part OB-P11: group OB-G1 (two cartons at OB-A1 and a disabled one of lot L3, one disabled at
-- OB-P1), OB-C4 at OB-P1.
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, vendor_id, enabled) VALUES ('OB-BUY', 9311, 'OB-C1', 'L2', 6, 'E', 'OB-G1', 9301, 93, 9301, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, vendor_id, enabled) VALUES ('OB-BUY', 9311, 'OB-C2', 'L2', 6, 'E', 'OB-G1', 9301, 93, 9301, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, vendor_id, enabled) VALUES ('OB-BUY', 9311, 'OB-C3', 'L2', 6, 'E', 'OB-G1', 9302, 93, 9301, 'N')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, vendor_id, enabled) VALUES ('OB-BUY', 9311, 'OB-C10', 'L3', 6, 'E', 'OB-G1', 9301, 93, 9301, 'N')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, vendor_id, enabled) VALUES ('OB-BUY', 9311, 'OB-C4', 'L1', 6, 'E', '', 9302, 93, 9301, 'Y')
-- OB-P1 also holds a bolt of a lower lot than its seals.
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('OB-BUY', 9313, 'OB-C7', 'L0', 4, 'E', '', 9302, 93, 'Y')
-- Cartons to pick (OB-P13 at OB-B1) and packed cartons of order OB-S1 (OB-C13 already delivered).
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('OB-BUY', 9313, 'OB-C5', 'L1', 4, 'E', '', 9306, 93, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('OB-BUY', 9313, 'OB-C6', 'L1', 4, 'E', '', 9306, 93, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('OB-S1', 9314, 'OB-C11', 'L1', 6, 'A', '', 0, 93, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('OB-S1', 9314, 'OB-C12', 'L1', 4, 'A', '', 0, 93, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('OB-S1', 9314, 'OB-C13', 'L1', 5, 'B', '', 9305, 93, 'Y')
INSERT INTO g_sn_status (serial_number, part_id) VALUES ('OB-SN1', 9315)
GO
-- Outsourcing: OB-P10 takes 3 OB-P11 and 2 OB-P12 ('外发' BOM; the other BOM does not count).
INSERT INTO sys_bom (bom_id, part_id, bom_type) VALUES (9301, 9310, '外发')
INSERT INTO sys_bom_detail (bom_id, item_part_id, item_count) VALUES (9301, 9311, 3)
INSERT INTO sys_bom_detail (bom_id, item_part_id, item_count) VALUES (9301, 9312, 2)
INSERT INTO sys_bom (bom_id, part_id, bom_type) VALUES (9302, 9310, 'OB')
INSERT INTO sys_bom_detail (bom_id, item_part_id, item_count) VALUES (9302, 9311, 100)
-- OB-O1: 10 pumps, 12 seals picked (pick OB-K1; OB-KA of type A does not count). OB-O2 closed,
-- OB-O3 picked, OB-O4: 1 pump, all picked (OB-K4).
INSERT INTO g_out_main (order_no, factory_id, enabled) VALUES ('OB-O1', 93, 'Y')
INSERT INTO g_out_detail (order_no, part_id, qty, status) VALUES ('OB-O1', 9310, 10, '0')
INSERT INTO g_allocate_ht_listMain (order_no, type_code, ref_no, factory_id) VALUES ('OB-K1', 'O', 'OB-O1', 93)
INSERT INTO g_allocate_ht_listDetail (order_no, type_code, part_id, carton_no, qty) VALUES ('OB-K1', 'O', 9311, 'OB-C9', 12)
INSERT INTO g_allocate_ht_listMain (order_no, type_code, ref_no, factory_id) VALUES ('OB-KA', 'A', 'OB-O1', 93)
INSERT INTO g_allocate_ht_listDetail (order_no, type_code, part_id, carton_no, qty) VALUES ('OB-KA', 'A', 9311, 'OB-C8', 5)
INSERT INTO g_out_main (order_no, factory_id, enabled) VALUES ('OB-O2', 93, 'N')
INSERT INTO g_out_main (order_no, factory_id, enabled) VALUES ('OB-O3', 93, 'Y')
INSERT INTO g_out_detail (order_no, part_id, qty, status) VALUES ('OB-O3', 9310, 1, '1')
INSERT INTO g_out_main (order_no, factory_id, enabled) VALUES ('OB-O4', 93, 'Y')
INSERT INTO g_out_detail (order_no, part_id, qty, status) VALUES ('OB-O4', 9310, 1, '0')
INSERT INTO g_allocate_ht_listMain (order_no, type_code, ref_no, factory_id) VALUES ('OB-K4', 'O', 'OB-O4', 93)
INSERT INTO g_allocate_ht_listDetail (order_no, type_code, part_id, carton_no, qty) VALUES ('OB-K4', 'O', 9311, 'OB-C41', 3)
INSERT INTO g_allocate_ht_listDetail (order_no, type_code, part_id, carton_no, qty) VALUES ('OB-K4', 'O', 9312, 'OB-C42', 2)
GO
-- Outbound: OB-O6 wants 20 rings; OB-O7 (two parts) is fully picked by OB-A7, its cartons OB-C17, OB-C18 went on pick OB-K7.
INSERT INTO g_out_main (order_no, factory_id, enabled) VALUES ('OB-O6', 93, 'Y')
INSERT INTO g_out_detail (order_no, part_id, qty, status) VALUES ('OB-O6', 9314, 20, '0')
INSERT INTO g_out_main (order_no, factory_id, enabled) VALUES ('OB-O7', 93, 'Y')
INSERT INTO g_out_detail (order_no, part_id, qty, status) VALUES ('OB-O7', 9313, 6, '0')
INSERT INTO g_out_detail (order_no, part_id, qty, status) VALUES ('OB-O7', 9314, 2, '0')
INSERT INTO g_allocate_ht_listDetail (order_no, type_code, part_id, carton_no, qty, Box_qty) VALUES ('OB-A7', 'A', 9313, 'OB-C17', 6, 1)
INSERT INTO g_allocate_ht_listDetail (order_no, type_code, part_id, carton_no, qty, Box_qty) VALUES ('OB-A7', 'A', 9314, 'OB-C18', 2, 1)
INSERT INTO g_allocate_ht_listMain (order_no, type_code, ref_no, factory_id) VALUES ('OB-K7', 'O', 'OB-O7', 93)
INSERT INTO g_allocate_ht_listDetail (order_no, type_code, part_id, carton_no, qty) VALUES ('OB-K7', 'O', 9313, 'OB-C17', 6)
INSERT INTO g_allocate_ht_listDetail (order_no, type_code, part_id, carton_no, qty) VALUES ('OB-K7', 'O', 9314, 'OB-C18', 2)
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('OB-BUY', 9313, 'OB-C17', 'L3', 6, 'B', '', 9305, 93, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('OB-BUY', 9314, 'OB-C18', 'L3', 2, 'B', '', 9305, 93, 'Y')
GO
-- Sales: OB-SO1 (domestic, two lines, carton OB-C21 scanned), OB-SO2 (abroad), OB-SO3 done.
INSERT INTO g_sale_main (order_no, customer_id, out_type, factory_id, status) VALUES ('OB-SO1', 9301, '0', 93, 0)
INSERT INTO g_sale_main (order_no, customer_id, out_type, factory_id, status) VALUES ('OB-SO2', 9301, '1', 93, 0)
INSERT INTO g_sale_main (order_no, customer_id, out_type, factory_id, status) VALUES ('OB-SO3', 9301, '0', 93, 1)
INSERT INTO g_sale_sub (order_no, iss_seq, part_id, qty, box_qty, out_qty, out_carton_qty) VALUES ('OB-SO1', 2, 9312, 4, 2, 0, 0)
INSERT INTO g_sale_sub (order_no, iss_seq, part_id, qty, box_qty, out_qty, out_carton_qty) VALUES ('OB-SO1', 1, 9311, 12, 2, 6, 1)
INSERT INTO g_sale_detail (order_no, carton_no) VALUES ('OB-SO1', 'OB-C21')
GO
