-- Data for PrintTests: the printing user and receipts for each label layout.
INSERT INTO sys_emp (emp_id, emp_no, emp_name, passwd, factory_id, enabled) VALUES (9501, 'prt_u', 'Print User', '', 95, 'Y')
GO
-- Case PRT-C1: big label, one line per row (urgent, MG5 DC and another MG5).
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, Material, MaterialNumber, Bin, MG5, GRQty, IsUrgent, DTCMode, Remark) VALUES ('PRT-S1', 'PRT-C1', 'PRT-M1', 'Bolt', 'PRT-B1', 'DC', 2, N'是', 'DTC', 'r1')
GO
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, Material, MaterialNumber, Bin, MG5, GRQty, DTCMode) VALUES ('PRT-S1', 'PRT-C1', 'PRT-M2', 'Nut', 'PRT-B2', 'K1', 5, 'DTC')
GO
-- Case PRT-C2: SDTC, one big label from the first of its two rows.
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, Material, Bin, GRQty, DTCMode, Remark) VALUES ('PRT-S2', 'PRT-C2', 'PRT-M3', 'PRT-B3', 1, 'SDTC', 'sdtc')
GO
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, Material, Bin, GRQty, DTCMode, Remark) VALUES ('PRT-S2', 'PRT-C2', 'PRT-M3', 'PRT-B4', 1, 'SDTC', 'sdtc')
GO
-- SureNo PRT-S3: an NS part (no bin, MRP type Z6, sold as ZTAN).
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, Material, MaterialNumber, Bin, GRQty, DTCMode, Remark) VALUES ('PRT-S3', 'PRT-C3', 'PRT-M4', 'Gear', '', 4, 'DTC', 'ns')
GO
INSERT INTO WmsMaterial (Material, Bin, MRPType) VALUES ('PRT-M4', '', 'Z6')
GO
INSERT INTO WmsSOItem (Material, ItCa) VALUES ('PRT-M4', 'ZTAN')
GO
-- PO PRT-PO1: simple labels.
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, PurchDoc, Material, Bin, MG5, GRQty, IsUrgent, DTCMode, SureByName, SureYmd, SureHms) VALUES ('PRT-S5', 'PRT-C5', 'PRT-PO1', 'PRT-M5', 'PRT-B5', 'DC', 3, N'是', 'DTC', 'Sure User', '2024-01-02', '03:04:05')
GO
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, PurchDoc, Material, Bin, MG5, GRQty, DTCMode, SureByName, SureYmd, SureHms) VALUES ('PRT-S6', 'PRT-C5', 'PRT-PO1', 'PRT-M6', 'PRT-B6', 'K2', 1, 'DTC', 'Sure User', '2024-01-02', '03:04:05')
GO
-- Inbound PRT-IB1: small labels, one per unit of GRQty (1.5 rounds up to 2).
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, IBGUID, Material, Bin, GRQty, DTCMode) VALUES ('PRT-S7', 'PRT-C7', 'PRT-IB1', 'PRT-M7', 'PRT-B7', 2, 'DTC')
GO
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, IBGUID, Material, Bin, GRQty, DTCMode) VALUES ('PRT-S8', 'PRT-C7', 'PRT-IB1', 'PRT-M8', 'PRT-B8', 1.5, 'DTC')
GO
