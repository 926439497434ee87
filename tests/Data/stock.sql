-- Data for StockTests (put-away, domestic receiving, vendor/PO, carton and bin look-up, stock
-- return, factory list): keys PA-*, ids 82xx.
-- Bins. PA-P01 is a designated bin (distance 8250); PA-A01/PA-A02 are empty small bins to recommend.
INSERT INTO SysLocate (locate_id, locate_name, locate_type, locate_size, locate_capacity, locate_distance, locate_empty, enabled) VALUES
    (8201, 'PA-P01', 'P', 'B', 0, 8250, 'Y', 'Y'),
    (8202, 'PA-A01', 'R', 'S', 1000, 8240, 'Y', 'Y'),
    (8203, 'PA-A02', 'R', 'S', 1000, 8262.5, 'Y', 'Y'),
    (8204, 'QPA-P02', 'P', 'B', 0, 8263, 'Y', 'Y')
-- Put-away bins: PA-B01 empty, PA-B02 holds PA-M2, PA-B03 holds two materials, PA-D01 is SDTC.
INSERT INTO SysLocate (locate_id, locate_name, locate_type, locate_size, locate_capacity, locate_distance, locate_empty, enabled) VALUES
    (8205, 'PA-B01', 'R', 'B', 0, 0, 'Y', 'Y'),
    (8206, 'PA-B02', 'R', 'B', 0, 0, 'N', 'Y'),
    (8207, 'PA-B03', 'R', 'B', 0, 0, 'N', 'Y'),
    (8208, 'PA-D01', 'D', 'B', 0, 0, 'N', 'Y'),
    (8209, 'PA-D02', 'D', 'B', 0, 0, 'Y', 'Y')
GO
INSERT INTO SysStock (material, date_code, qty, status, locate_id, carton_no) VALUES
    ('PA-M2', '2024-01-01', 2, 'I', 8206, 'PA-X1'),
    ('PA-M2', '2024-01-01', 2, 'I', 8207, 'PA-X2'),
    ('PA-M3', '2024-01-01', 2, 'I', 8207, 'PA-X3'),
    ('PA-M2', '2024-01-01', 2, 'I', 8208, 'PA-X4')
GO
-- Receipts to put away: PA-S1 and PA-S2 of PA-M1, PA-S4 an SDTC receipt of two rows.
INSERT INTO WmsGoodsReceive (SureNo, Material, Bin, GRQty, DTCMode) VALUES
    ('PA-S1', 'PA-M1', 'PA-P01', 5.5, 'DTC'),
    ('PA-S2', 'PA-M1', 'PA-P01', 2, 'DTC'),
    ('PA-S4', 'PA-M4', 'PA-P01', 1, 'SDTC'),
    ('PA-S4', 'PA-M5', 'PA-P01', 2, 'SDTC')
GO
-- Domestic receiving: PO PA-PO00001 with three inbound lines (the third closed), its PO items,
-- the material master data, a sales order item that makes PA-M1 urgent and an old receipt without SureNo.
INSERT INTO WmsIB (RUID, GUID, PurchDoc, POItem, Material, MaterialNumber, DeliveryQuantity, HRQty, Plnt, Status, DTCMode) VALUES
    (8201, 'PA-G1', 'PA-PO00001', '10', 'PA-M1', 'Bolt', 10, 0, 'CN10', '100', 'DTC'),
    (8202, 'PA-G2', 'PA-PO00001', '9', 'PA-M2', 'Nut', 4, 0, 'CN10', '100', 'DTC'),
    (8203, 'PA-G3', 'PA-PO00001', '30', 'PA-M3', 'Gear', 2, 2, 'CN10', '900', 'DTC')
INSERT INTO WmsPOItem (GUID, PurchDoc, Item, Vendor, VendorName, Plnt, Quantity, GRQty, POStatus) VALUES
    ('PA-POI1', 'PA-PO00001', '10', 'PA-V1', 'PA Vendor One', 'CN10', 10, 0, 'Open'),
    ('PA-POI2', 'PA-PO00001', '9', 'PA-V1', 'PA Vendor One', 'CN10', 4, 4, 'ALL'),
    ('PA-POI3', 'PA-PO00002', '10', 'PA-V1', 'PA Vendor One', 'CN10', 6, 1, 'Part')
INSERT INTO WmsMaterial (Material, Bin, MRPType, MG5) VALUES
    ('PA-M1', 'PA-P01', 'PD', 'K1'),
    ('PA-M2', NULL, 'PD', NULL)
INSERT INTO WmsMaterialOther (Material, IsNeedPrintSmall) VALUES ('PA-M1', N'是')
INSERT INTO WmsSOItem (Material, ItCa) VALUES ('PA-M1', 'ZTAN')
INSERT INTO WmsGoodsReceive (GUID, Material) VALUES ('PA-GR9', 'PA-M9')
INSERT INTO WmsVendorInfo (VendorNo, VendorName) VALUES
    ('PA-V1', 'PA Vendor One'),
    ('PA-V2', 'Other pa vendor')
INSERT INTO sys_emp (emp_id, emp_no, emp_name, passwd, factory_id, enabled) VALUES (8201, 'pa_u', 'Put User', '', 8201, 'Y')
GO
-- Carton and bin look-up, factory list: factory 8201 (enabled) and 8202 (not).
INSERT INTO sys_factory (factory_id, factory_code, factory_name, enabled) VALUES
    (8201, 'PA-F1', 'PA Factory', 'Y'),
    (8202, 'PA-F2', 'PA Closed', 'N')
INSERT INTO sys_warehouse (warehouse_id, warehouse_name, warehouse_desc, factory_id) VALUES (8201, 'PA-W1', 'Parts', 8201)
INSERT INTO sys_locate (locate_id, locate_name, locate_desc, locate_type, warehouse_id, enabled) VALUES
    (8201, 'PA-L1', 'Shelf 1', 'R', 8201, 'Y'),
    (8202, 'PA-L2', 'Shelf 2', 'R', 8201, 'N')
INSERT INTO sys_part (part_id, part_no, part_spec, default_box_qty) VALUES (8201, 'PA-PN1', 'Spring', 20)
INSERT INTO sys_stock (order_no, part_id, carton_no, lot_no, qty, status, group_no, locate_id, factory_id, enabled) VALUES
    ('PA-O1', 8201, 'PA-C1', 'L1', 15, 'C', 'PA-GR1', 8201, 8201, 'Y'),
    ('PA-O0', 8201, 'PA-C1', 'L0', 9, 'C', '', 8201, 8201, 'N')
GO
-- Stock return: PA-M6 in PA-R1 (two cartons, 2024) and PA-R2 (older, 2023); PA-R3 full removal,
-- PA-R4 partial removal, PA-R5 removal by carton, PA-R6/PA-R7 hold nothing; PA-Z0/PA-Z1 are bins 0.
INSERT INTO SysLocate (locate_id, locate_name, locate_type, locate_size, locate_capacity, locate_distance, locate_empty, enabled, update_counter) VALUES
    (8211, 'PA-R1', 'R', 'B', 0, 0, 'N', 'Y', 0),
    (8212, 'PA-R2', 'R', 'B', 0, 0, 'N', 'Y', 0),
    (8213, 'PA-R3', 'R', 'B', 0, 0, 'N', 'Y', 0),
    (8214, 'PA-R4', 'R', 'B', 0, 0, 'N', 'Y', 0),
    (8215, 'PA-R5', 'R', 'B', 0, 0, 'N', 'Y', 0),
    (8216, 'PA-Z0', 'P', 'B', 0, 0, 'Y', 'Y', 3),
    (8217, 'PA-R6', 'R', 'B', 0, 0, 'N', 'Y', 0),
    (8218, 'PA-R7', 'R', 'B', 0, 0, 'N', 'Y', 0),
    (8219, 'PA-Z1', 'P', 'B', 0, 0, 'Y', 'Y', 3)
GO
INSERT INTO SysStock (material, date_code, qty, status, locate_id, carton_no) VALUES
    ('PA-M6', '2024-02-01', 4, 'I', 8211, 'PA-S61'),
    ('PA-M6', '2024-03-01', 6, 'I', 8211, 'PA-S62'),
    ('PA-M7', '2024-03-01', 1, 'I', 8211, 'PA-S71'),
    ('PA-M6', '2023-05-01', 3, 'I', 8212, 'PA-S63'),
    ('PA-M8', '2024-01-01', 2, 'I', 8213, 'PA-S81'),
    ('PA-M8', '2024-01-01', 3, 'I', 8213, 'PA-S82'),
    ('PA-M8', '2024-01-01', 4, 'I', 8214, 'PA-S83'),
    ('PA-M8', '2024-01-01', 6, 'I', 8214, 'PA-S84'),
    ('PA-M8', '2024-01-01', 4, 'I', 8215, 'PA-S85'),
    ('PA-M8', '2024-01-01', 6, 'I', 8215, 'PA-S86')
INSERT INTO WmsMaterial (Material, Bin, MRPType, MG5) VALUES ('PA-M6', 'PA-Z0', 'PD', '')
GO
