-- Data for StartTests: a user whose password is 'start_p' (passwd is its lowercase hex MD5) and one
-- unconfirmed receipt of case START-C1.
INSERT INTO sys_emp (emp_id, emp_no, emp_name, passwd, factory_id, enabled) VALUES (9401, 'start_u', 'Start User', '44e34cd95671d5ee65915e13e2592ad8', 94, 'Y')
GO
INSERT INTO WmsGoodsReceive (SureNo, MeansOfTransID, BLNumber, Reference, BillOfLading, Material, Bin, Remark) VALUES ('START-S1', 'START-C1', 'START-BL1', 'START-R1', 'START-B1', 'START-M1', 'START-BIN', 'start')
GO
