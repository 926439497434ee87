-- garravik_wms: the warehouse database of the PDA service, as SQL Server holds it.
-- GO-separated T-SQL batches: tables first, then views (the stored procedures follow them).
-- Run inside the database garravik_wms. Its collation is case-insensitive and holds Chinese in
-- varchar (e.g. Chinese_PRC_CI_AS): the code compares varchar columns with '是' and '否'.
-- Dates and times are kept as text ('yyyy-MM-dd', 'HH:mm:ss'), as the code writes them.
-- No data rows.

-- ===== Users and rights =====

CREATE TABLE sys_emp (
    emp_id int NOT NULL PRIMARY KEY,
    emp_no varchar(20) NULL,
    emp_name varchar(50) NULL,
    passwd varchar(50) NULL,
    factory_id int NULL,
    enabled varchar(1) NULL DEFAULT 'Y'
)
GO

CREATE TABLE sys_program_fun (
    fun_name varchar(50) NOT NULL PRIMARY KEY,
    fun_type varchar(10) NULL
)
GO

CREATE TABLE sys_role_privliege (
    role_id int NOT NULL,
    fun_name varchar(50) NOT NULL
)
GO

CREATE TABLE sys_role_emp (
    role_id int NOT NULL,
    emp_id int NOT NULL
)
GO

-- ===== Factories, warehouses, locations, parts, partners =====

CREATE TABLE sys_factory (
    factory_id int NOT NULL PRIMARY KEY,
    factory_code varchar(20) NULL,
    factory_name varchar(50) NULL,
    enabled varchar(1) NULL DEFAULT 'Y'
)
GO

CREATE TABLE sys_warehouse (
    warehouse_id int NOT NULL PRIMARY KEY,
    warehouse_name varchar(50) NULL,
    warehouse_desc varchar(100) NULL,
    factory_id int NULL
)
GO

CREATE TABLE sys_locate (
    locate_id int NOT NULL PRIMARY KEY,
    locate_name varchar(50) NULL,
    locate_desc varchar(100) NULL,
    locate_type varchar(10) NULL,
    warehouse_id int NULL,
    enabled varchar(1) NULL DEFAULT 'Y'
)
GO

CREATE TABLE sys_part (
    part_id int NOT NULL PRIMARY KEY,
    part_no varchar(50) NULL,
    part_spec varchar(100) NULL,
    default_box_qty int NULL DEFAULT 0
)
GO

CREATE TABLE sys_vendor (
    vendor_id int NOT NULL PRIMARY KEY,
    vendor_code varchar(20) NULL,
    vendor_name varchar(100) NULL
)
GO

CREATE TABLE sys_customer (
    customer_id int NOT NULL PRIMARY KEY,
    customer_name varchar(100) NULL
)
GO

CREATE TABLE sys_bom (
    bom_id int NOT NULL PRIMARY KEY,
    part_id int NULL,
    bom_type varchar(20) NULL
)
GO

CREATE TABLE sys_bom_detail (
    bom_id int NOT NULL,
    item_part_id int NULL,
    item_count int NULL DEFAULT 0
)
GO

-- ===== Carton stock (factory side) and its history =====

CREATE TABLE sys_stock (
    ruid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    order_no varchar(50) NULL,
    weekly_order_no varchar(50) NULL,
    type_id int NULL,
    buy_no varchar(50) NULL,
    vendor_id int NULL,
    se_date varchar(20) NULL,
    part_id int NULL,
    part_no varchar(50) NULL,
    carton_no varchar(50) NULL,
    lot_no varchar(20) NULL,
    qty int NULL DEFAULT 0,
    snp_qty int NULL DEFAULT 0,
    plan_qty int NULL DEFAULT 0,
    status varchar(10) NULL,
    iss_seq int NULL,
    group_no varchar(50) NULL,
    locate_id int NULL,
    date_code varchar(20) NULL,
    type varchar(20) NULL,
    factory_id int NULL,
    prd_lot_no varchar(50) NULL,
    ship_no varchar(50) NULL,
    version_no varchar(50) NULL,
    sta_order_no varchar(50) NULL,
    enabled varchar(1) NULL DEFAULT 'Y',
    create_userid int NULL,
    update_userid int NULL,
    update_ymd varchar(20) NULL,
    update_hms varchar(20) NULL
)
GO

-- History copies of sys_stock rows. ruid is the copied row's key (not an identity: it is
-- inserted explicitly by some statements and left out by others).
CREATE TABLE sys_ht_stock (
    ruid int NULL,
    order_no varchar(50) NULL,
    weekly_order_no varchar(50) NULL,
    type_id int NULL,
    buy_no varchar(50) NULL,
    vendor_id int NULL,
    se_date varchar(20) NULL,
    part_id int NULL,
    part_no varchar(50) NULL,
    carton_no varchar(50) NULL,
    lot_no varchar(20) NULL,
    qty int NULL DEFAULT 0,
    snp_qty int NULL DEFAULT 0,
    plan_qty int NULL DEFAULT 0,
    status varchar(10) NULL,
    iss_seq int NULL,
    group_no varchar(50) NULL,
    locate_id int NULL,
    date_code varchar(20) NULL,
    type varchar(20) NULL,
    factory_id int NULL,
    prd_lot_no varchar(50) NULL,
    ship_no varchar(50) NULL,
    version_no varchar(50) NULL,
    sta_order_no varchar(50) NULL,
    enabled varchar(1) NULL DEFAULT 'Y',
    create_userid int NULL,
    update_userid int NULL,
    update_ymd varchar(20) NULL,
    update_hms varchar(20) NULL,
    guid varchar(50) NULL DEFAULT newid()
)
GO

-- ===== Import parts centre: bins and material stock =====

CREATE TABLE SysLocate (
    locate_id int NOT NULL PRIMARY KEY,
    locate_name varchar(50) NULL,
    locate_type varchar(10) NULL,
    locate_size varchar(10) NULL,
    locate_capacity int NULL DEFAULT 0,
    locate_distance float NULL DEFAULT 0,
    locate_empty varchar(1) NULL DEFAULT 'Y',
    enabled varchar(1) NULL DEFAULT 'Y',
    update_counter int NULL DEFAULT 0
)
GO

-- SysStock and SysHtStock have the same columns in the same order
-- (insert into SysHtStock select * from SysStock).
CREATE TABLE SysStock (
    ruid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    material varchar(50) NULL,
    date_code varchar(20) NULL,
    qty int NULL DEFAULT 0,
    status varchar(10) NULL,
    locate_id int NULL,
    carton_no varchar(50) NULL,
    type varchar(20) NULL,
    update_userid varchar(20) NULL,
    update_ymd varchar(20) NULL,
    update_hms varchar(20) NULL
)
GO

CREATE TABLE SysHtStock (
    ruid int NULL,
    material varchar(50) NULL,
    date_code varchar(20) NULL,
    qty int NULL DEFAULT 0,
    status varchar(10) NULL,
    locate_id int NULL,
    carton_no varchar(50) NULL,
    type varchar(20) NULL,
    update_userid varchar(20) NULL,
    update_ymd varchar(20) NULL,
    update_hms varchar(20) NULL
)
GO

-- ===== Import parts centre: plans, orders, master data, receipts =====

-- Inbound delivery plan lines (one per case and PO line).
CREATE TABLE WmsIB (
    RUID int NOT NULL PRIMARY KEY,
    GUID varchar(50) NULL DEFAULT newid(),
    MeansOfTransID varchar(50) NULL,
    BLNumber varchar(50) NULL,
    Reference varchar(50) NULL,
    BillOfLading varchar(50) NULL,
    PurchDoc varchar(20) NULL,
    POItem varchar(10) NULL,
    Material varchar(50) NULL,
    MaterialNumber varchar(100) NULL,
    DeliveryQuantity float NULL DEFAULT 0,
    HRQty float NULL DEFAULT 0,
    Plnt varchar(10) NULL,
    Status varchar(10) NULL,
    DTCMode varchar(10) NULL,
    AcGIDate varchar(20) NULL,
    ATACSC varchar(20) NULL
)
GO

CREATE TABLE WmsPOItem (
    GUID varchar(50) NULL DEFAULT newid(),
    PurchDoc varchar(20) NULL,
    Item varchar(10) NULL,
    Vendor varchar(20) NULL,
    VendorName varchar(100) NULL,
    Plnt varchar(10) NULL,
    Quantity float NULL DEFAULT 0,
    GRQty float NULL DEFAULT 0,
    POStatus varchar(10) NULL,
    Flag varchar(20) NULL
)
GO

CREATE TABLE WmsSOItem (
    Material varchar(50) NULL,
    ItCa varchar(10) NULL
)
GO

CREATE TABLE WmsMaterial (
    Material varchar(50) NOT NULL PRIMARY KEY,
    Bin varchar(50) NULL,
    MRPType varchar(10) NULL,
    MG5 varchar(10) NULL
)
GO

CREATE TABLE WmsMaterialOther (
    Material varchar(50) NOT NULL PRIMARY KEY,
    IsNeedPrintSmall varchar(10) NULL
)
GO

CREATE TABLE WmsVendorInfo (
    VendorNo varchar(20) NULL,
    VendorName varchar(100) NULL
)
GO

-- Goods receipts; SureNo is the receipt's confirmation number (RUID as text, or shared by a case).
CREATE TABLE WmsGoodsReceive (
    RUID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GUID varchar(50) NULL DEFAULT newid(),
    IBGUID varchar(50) NULL,
    SureNo varchar(50) NULL,
    MeansOfTransID varchar(50) NULL,
    BLNumber varchar(50) NULL,
    Reference varchar(50) NULL,
    BillOfLading varchar(50) NULL,
    PurchDoc varchar(20) NULL,
    POItem varchar(10) NULL,
    Vendor varchar(20) NULL,
    VendorName varchar(100) NULL,
    Plnt varchar(10) NULL,
    Material varchar(50) NULL,
    MaterialNumber varchar(100) NULL,
    Bin varchar(50) NULL,
    MG5 varchar(10) NULL,
    DeliveryQuantity float NULL DEFAULT 0,
    GRQty float NULL DEFAULT 0,
    AcGIDate varchar(20) NULL,
    Domafor varchar(10) NULL,
    DTCMode varchar(10) NULL,
    IsUrgent varchar(10) NULL DEFAULT '否',
    IsNeedPrintSmall varchar(10) NULL,
    Remark varchar(200) NULL,
    ReceiveBy varchar(20) NULL,
    ReceiveByName varchar(50) NULL,
    ReceiveYmd varchar(20) NULL,
    ReceiveHms varchar(20) NULL,
    IsSure varchar(10) NULL DEFAULT '否',
    SureBy varchar(20) NULL,
    SureByName varchar(50) NULL,
    SureYmd varchar(20) NULL,
    SureHms varchar(20) NULL,
    IsPrintBig varchar(10) NULL DEFAULT '否',
    PrintBigBy varchar(20) NULL,
    PrintBigByName varchar(50) NULL,
    PrintBigYmd varchar(20) NULL,
    PrintBigHms varchar(20) NULL,
    IsPrintSimple varchar(10) NULL DEFAULT '否',
    PrintSimpleBy varchar(20) NULL,
    PrintSimpleByName varchar(50) NULL,
    PrintSimpleYmd varchar(20) NULL,
    PrintSimpleHms varchar(20) NULL,
    IsPrintSmall varchar(10) NULL DEFAULT '否',
    PrintSmallBy varchar(20) NULL,
    PrintSmallByName varchar(50) NULL,
    PrintSmallYmd varchar(20) NULL,
    PrintSmallHms varchar(20) NULL,
    IsIndex varchar(1) NULL,
    IsIndexBy varchar(20) NULL,
    IsIndexYmd varchar(20) NULL,
    IsIndexHms varchar(20) NULL
)
GO

-- ===== Carton receiving and quality check =====

CREATE TABLE g_buy_day_fact (
    order_no varchar(50) NULL,
    part_id int NULL,
    lot_no varchar(20) NULL,
    qty int NULL DEFAULT 0,
    rec_qty int NULL DEFAULT 0,
    carton_qty int NULL DEFAULT 0,
    rec_carton_qty int NULL DEFAULT 0
)
GO

CREATE TABLE g_qc_list (
    order_no varchar(50) NULL,
    part_id int NULL,
    carton_no varchar(50) NULL,
    lot_no varchar(20) NULL,
    qty int NULL DEFAULT 0,
    nc_qty int NULL DEFAULT 0,
    is_qc varchar(1) NULL DEFAULT 'N',
    enabled varchar(1) NULL DEFAULT 'Y'
)
GO

-- Storage orders (type_code 'DJ', 'D', 'SH', 'FG' or a location type) and their cartons.
CREATE TABLE g_nc_listMain (
    order_no varchar(50) NULL,
    type_code varchar(10) NULL,
    enabled varchar(1) NULL DEFAULT 'Y',
    guid varchar(50) NULL DEFAULT newid()
)
GO

CREATE TABLE g_nc_listDetail (
    order_no varchar(50) NULL,
    part_id int NULL,
    carton_no varchar(50) NULL,
    lot_no varchar(20) NULL,
    qty int NULL DEFAULT 0,
    vendor_id int NULL,
    enabled varchar(1) NULL DEFAULT 'Y',
    guid varchar(50) NULL DEFAULT newid()
)
GO

-- ===== Stocktaking =====

CREATE TABLE g_Checking_listMain (
    order_no varchar(50) NULL,
    factory_id int NULL,
    warehouse_id int NULL,
    chk_type varchar(1) NULL,
    chk_date varchar(20) NULL,
    status int NULL DEFAULT 0,
    create_ymd varchar(20) NULL,
    create_hms varchar(20) NULL
)
GO

CREATE TABLE g_Checking_listSub (
    order_no varchar(50) NULL,
    card_no int NULL,
    locate_id int NULL,
    part_id int NULL,
    stock_qty int NULL DEFAULT 0,
    chk_qty int NULL DEFAULT 0,
    diff_qty int NULL DEFAULT 0,
    update_userid int NULL,
    update_ymd varchar(20) NULL,
    update_hms varchar(20) NULL
)
GO

CREATE TABLE g_Checking_listDetail (
    order_no varchar(50) NULL,
    warehouse_id int NULL,
    locate_id int NULL,
    part_id int NULL,
    carton_no varchar(50) NULL,
    stock_qty int NULL DEFAULT 0,
    chk_qty int NULL DEFAULT 0,
    diff_qty int NULL DEFAULT 0,
    update_userid int NULL,
    update_ymd varchar(20) NULL,
    update_hms varchar(20) NULL
)
GO

-- ===== Transfers between factories, picking, outbound =====

CREATE TABLE g_allocate_task_listMain (
    order_no varchar(50) NULL,
    factory_id_from int NULL,
    status varchar(1) NULL DEFAULT 'N',
    need_tm varchar(20) NULL
)
GO

CREATE TABLE g_allocate_task_listDetail (
    guid varchar(50) NULL DEFAULT newid(),
    order_no varchar(50) NULL,
    part_id int NULL,
    type varchar(1) NULL,
    total_qty int NULL DEFAULT 0,
    totalBox_qty int NULL DEFAULT 0,
    Alloc_qty int NULL DEFAULT 0,
    AllocBox_qty int NULL DEFAULT 0,
    Ship_qty int NULL DEFAULT 0,
    ShipBox_qty int NULL DEFAULT 0,
    Receive_qty int NULL DEFAULT 0,
    ReceiveBox_qty int NULL DEFAULT 0,
    Real_qty int NULL DEFAULT 0
)
GO

-- Movement orders (type_code 'S', 'T', 'O', 'A', ...) and their cartons.
CREATE TABLE g_allocate_ht_listMain (
    order_no varchar(50) NULL,
    type_code varchar(10) NULL,
    ref_no varchar(50) NULL,
    car_no varchar(50) NULL,
    factory_id int NULL,
    update_userid int NULL
)
GO

CREATE TABLE g_allocate_ht_listDetail (
    order_no varchar(50) NULL,
    type_code varchar(10) NULL,
    part_id int NULL,
    carton_no varchar(50) NULL,
    lot_no varchar(20) NULL,
    group_no varchar(50) NULL,
    qty int NULL DEFAULT 0,
    Box_qty int NULL DEFAULT 0,
    factory_id int NULL,
    locate_id int NULL,
    default_box_qty int NULL DEFAULT 0,
    type varchar(1) NULL,
    create_userid int NULL,
    update_userid int NULL,
    enabled varchar(1) NULL DEFAULT 'Y'
)
GO

-- Outsourcing (picking) orders.
CREATE TABLE g_out_main (
    order_no varchar(50) NULL,
    factory_id int NULL,
    enabled varchar(1) NULL DEFAULT 'Y'
)
GO

CREATE TABLE g_out_detail (
    order_no varchar(50) NULL,
    part_id int NULL,
    qty int NULL DEFAULT 0,
    rec_qty int NULL DEFAULT 0,
    rec_carton_qty int NULL DEFAULT 0,
    diff_Qty int NULL DEFAULT 0,
    status varchar(1) NULL DEFAULT '0'
)
GO

-- Sales outbound orders.
CREATE TABLE g_sale_main (
    order_no varchar(50) NULL,
    customer_id int NULL,
    out_type varchar(1) NULL,
    factory_id int NULL,
    status int NULL DEFAULT 0
)
GO

CREATE TABLE g_sale_sub (
    order_no varchar(50) NULL,
    iss_seq int NULL,
    part_id int NULL,
    qty int NULL DEFAULT 0,
    box_qty int NULL DEFAULT 0,
    out_qty int NULL DEFAULT 0,
    out_carton_qty int NULL DEFAULT 0
)
GO

CREATE TABLE g_sale_detail (
    order_no varchar(50) NULL,
    carton_no varchar(50) NULL
)
GO

-- Serial numbers from production.
CREATE TABLE g_sn_status (
    serial_number varchar(50) NULL,
    part_id int NULL
)
GO

-- ===== Views =====

-- Inbound lines whose material is wanted by a sales order item: urgent parts.
CREATE VIEW ViewWmsMappingSOIB AS
SELECT a.RUID, a.GUID, a.MeansOfTransID, a.BLNumber, a.PurchDoc, a.POItem, a.Material, b.ItCa
FROM WmsIB AS a
INNER JOIN WmsSOItem AS b ON a.Material = b.Material
GO

-- Inbound lines with their material master data (MG5: security label kind).
CREATE VIEW ViewWmsIBMart AS
SELECT a.RUID, a.GUID, a.MeansOfTransID, a.BLNumber, a.PurchDoc, a.POItem, a.Material,
    a.MaterialNumber, b.Bin, b.MRPType, isnull(b.MG5, '') AS MG5
FROM WmsIB AS a
LEFT JOIN WmsMaterial AS b ON a.Material = b.Material
GO

-- Storage order lines with their order's type and the part.
CREATE VIEW vw_nc_listDetail AS
SELECT d.order_no, m.type_code, d.part_id, p.part_no, p.part_spec, d.carton_no, d.lot_no,
    d.qty, d.vendor_id, d.enabled, d.guid
FROM g_nc_listDetail AS d
INNER JOIN g_nc_listMain AS m ON d.order_no = m.order_no
LEFT JOIN sys_part AS p ON d.part_id = p.part_id
GO

-- Carton stock with its part, location and warehouse.
CREATE VIEW vw_sys_stock AS
SELECT s.ruid, s.order_no, s.weekly_order_no, s.type_id, s.buy_no, s.vendor_id, s.se_date,
    s.part_id, isnull(s.part_no, p.part_no) AS part_no, p.part_spec, p.default_box_qty,
    s.carton_no, s.lot_no, s.qty, s.snp_qty, s.plan_qty, s.status, s.iss_seq, s.group_no,
    s.locate_id, l.locate_name, l.locate_type, l.warehouse_id, w.warehouse_name,
    s.date_code, s.type, s.factory_id, s.prd_lot_no, s.ship_no, s.version_no, s.sta_order_no,
    s.enabled, s.create_userid, s.update_userid, s.update_ymd, s.update_hms
FROM sys_stock AS s
LEFT JOIN sys_part AS p ON s.part_id = p.part_id
LEFT JOIN sys_locate AS l ON s.locate_id = l.locate_id
LEFT JOIN sys_warehouse AS w ON l.warehouse_id = w.warehouse_id
GO
