-- Data for tests/ProcedureTests.cs (keys PRC..., ids 77xx): the stored procedures' jobs.
INSERT INTO sys_emp (emp_id, emp_no, emp_name, passwd, factory_id, enabled) VALUES (7701, 'prc_u', 'PRC User', '', 77, 'Y')
INSERT INTO sys_factory (factory_id, factory_code, factory_name, enabled) VALUES (77, 'PRC', 'PRC Factory', 'Y')
INSERT INTO sys_factory (factory_id, factory_code, factory_name, enabled) VALUES (78, 'PRC2', 'PRC Factory 2', 'Y')
INSERT INTO sys_warehouse (warehouse_id, warehouse_name, warehouse_desc, factory_id) VALUES (7700, 'PRC-W', 'PRC', 77)
INSERT INTO sys_warehouse (warehouse_id, warehouse_name, warehouse_desc, factory_id) VALUES (7800, 'PRC-W2', 'PRC2', 78)
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7701, 'PRC-SH', 'SH', 7700, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7702, 'PRC-A1', 'A', 7700, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7703, 'PRC-A2', 'A', 7700, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7704, 'PRC-P1', 'P', 7700, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7705, 'PRC-L1', 'L', 7700, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7706, 'PRC-B1', 'B', 7700, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7708, 'PRC-MV1', 'A', 7700, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7709, 'PRC-MV2', 'A', 7700, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7710, 'PRC-MV3', 'B', 7700, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7711, 'PRC-MVX', 'A', 7800, 'Y')
INSERT INTO sys_locate (locate_id, locate_name, locate_type, warehouse_id, enabled) VALUES (7712, 'PRC-OFF', 'B', 7700, 'N')
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (7701, 'PRC-P-1', 'PRC part one', 10)
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (7702, 'PRC-P-2', 'PRC part two', 20)
GO
-- Import receiving: case PRC-CASE1 (two open lines, one closed), SDTC case PRC-CASE2.
INSERT INTO WmsIB (RUID, GUID, MeansOfTransID, BLNumber, PurchDoc, POItem, Material, DeliveryQuantity, HRQty, Plnt, Status, DTCMode) VALUES (7701, 'PRC-IB1', 'PRC-CASE1', 'PRC-BL1', 'PRC-PO1', '10', 'PRC-M1', 4, 0, 'CN10', '100', '')
INSERT INTO WmsIB (RUID, GUID, MeansOfTransID, BLNumber, PurchDoc, POItem, Material, DeliveryQuantity, HRQty, Plnt, Status, DTCMode) VALUES (7702, 'PRC-IB2', 'PRC-CASE1', 'PRC-BL1', 'PRC-PO1', '20', 'PRC-M2', 6, 0, 'CN10', '100', '')
INSERT INTO WmsIB (RUID, GUID, MeansOfTransID, BLNumber, PurchDoc, POItem, Material, DeliveryQuantity, HRQty, Plnt, Status, DTCMode) VALUES (7703, 'PRC-IB3', 'PRC-CASE1', 'PRC-BL1', 'PRC-PO1', '30', 'PRC-M2', 1, 0, 'CN10', '999', '')
INSERT INTO WmsIB (RUID, GUID, MeansOfTransID, BLNumber, PurchDoc, POItem, Material, DeliveryQuantity, HRQty, Plnt, Status, DTCMode) VALUES (7704, 'PRC-IB4', 'PRC-CASE2', 'PRC-BL2', 'PRC-PO2', '10', 'PRC-M1', 2, 0, 'CN10', '100', 'SDTC')
INSERT INTO WmsIB (RUID, GUID, MeansOfTransID, BLNumber, PurchDoc, POItem, Material, DeliveryQuantity, HRQty, Plnt, Status, DTCMode) VALUES (7705, 'PRC-IB5', 'PRC-CASE2', 'PRC-BL2', 'PRC-PO2', '20', 'PRC-M1', 3, 0, 'CN10', '100', 'SDTC')
INSERT INTO WmsPOItem (PurchDoc, Item, Vendor, VendorName, Plnt, Quantity, GRQty) VALUES ('PRC-PO1', '10', 'PRC-V', 'PRC Vendor', 'CN10', 4, 0)
INSERT INTO WmsMaterial (Material, Bin, MRPType, MG5) VALUES ('PRC-M1', 'PRC-BIN1', 'PD', 'DC')
GO
-- Carton receiving: order PRC-ORD1's day plan and three delivered cartons (two in group PRC-G1).
INSERT INTO g_buy_day_fact (order_no, part_id, lot_no, qty, rec_qty, carton_qty, rec_carton_qty) VALUES ('PRC-ORD1', 7701, 'PRC-L1', 30, 0, 3, 0)
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('PRC-ORD1', 7701, 'PRC-C1', 'PRC-L1', 10, 'B', '', 0, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('PRC-ORD1', 7701, 'PRC-C2', 'PRC-L1', 10, 'B', 'PRC-G1', 0, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('PRC-ORD1', 7701, 'PRC-C3', 'PRC-L1', 10, 'B', 'PRC-G1', 0, 77, 'Y')
GO
-- Storage: purchased (PRC-N1), assembly (PRC-Z2; PRC-Z1 is new), finished goods (PRC-F1 on FG order PRC-FG1).
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, vendor_id, locate_id, factory_id, enabled) VALUES ('PRC-ORD2', 7701, 'PRC-N1', 'PRC-L1', 8, 'DJ', 1, 7701, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, vendor_id, locate_id, factory_id, enabled) VALUES ('PRC-ORD2', 7701, 'PRC-N2', 'PRC-L1', 8, 'DJ', 1, 7701, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, vendor_id, locate_id, factory_id, enabled) VALUES ('PRC-ORD2', 7702, 'PRC-Z2', 'PRC-L2', 20, 'E', 1, 7701, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, vendor_id, locate_id, factory_id, enabled) VALUES ('PRC-ORD2', 7702, 'PRC-F1', 'PRC-L2', 20, 'A', 1, 7701, 77, 'Y')
INSERT INTO g_nc_listMain (order_no, type_code, enabled) VALUES ('PRC-FG1', 'FG', 'Y')
INSERT INTO g_nc_listDetail (order_no, part_id, carton_no, lot_no, qty, vendor_id, enabled) VALUES ('PRC-FG1', 7702, 'PRC-F1', 'PRC-L2', 20, 1, 'Y')
GO
-- Put-away (PRC-D1, PRC-D2 checked; PRC-W1 waiting for the check), line feeding (PRC-E1),
-- serials and a tray (PRC-T1 on tray PRC-TRAY1), moves (PRC-M1..3 at PRC-MV1, two in group PRC-MG).
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('PRC-ORD3', 7701, 'PRC-D1', 'PRC-L1', 10, 'D', 7701, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('PRC-ORD3', 7701, 'PRC-D2', 'PRC-L1', 10, 'D', 7701, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('PRC-ORD3', 7701, 'PRC-W1', 'PRC-L1', 10, 'C', 7701, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, locate_id, factory_id, enabled) VALUES ('PRC-ORD3', 7701, 'PRC-E1', 'PRC-L1', 10, 'E', 7702, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('PRC-ORD3', 7701, 'PRC-T1', 'PRC-L1', 10, 'E', 'PRC-TRAY1', 7706, 77, 'Y')
INSERT INTO g_sn_status (serial_number, part_id) VALUES ('PRC-SN1', 7701)
INSERT INTO g_sn_status (serial_number, part_id) VALUES ('PRC-SN2', 7702)
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('PRC-ORD3', 7701, 'PRC-M1', 'PRC-L1', 10, 'E', '', 7708, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('PRC-ORD3', 7701, 'PRC-M2', 'PRC-L1', 10, 'E', 'PRC-MG', 7708, 77, 'Y')
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES ('PRC-ORD3', 7701, 'PRC-M3', 'PRC-L1', 10, 'E', 'PRC-MG', 7708, 77, 'Y')
GO
