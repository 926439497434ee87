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

-- Order number sequences of sys_create_orderno: the last number given per order type and day.
CREATE TABLE sys_orderno (
    order_type varchar(20) NOT NULL PRIMARY KEY,
    order_date varchar(8) NULL,
    order_seq int NULL DEFAULT 0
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

-- ===== Stored procedures =====
-- The procedures the service calls. Those called with two trailing '' arguments take them as
-- @r_code and @r_msg: they check what they were given, do their work only when it passes, and
-- end with one row (r_code: 0 done, 1 refused; r_msg: what happened).
-- Carton status as the service moves it: 'A' packed and 'B' delivered (not yet received),
-- 'C' received (waiting for the quality check), 'D' checked, 'E' put away in storage.
-- Moves keep a copy of each carton's row as it was before the move in sys_ht_stock.

-- Order numbers: prefix + yyyyMMdd + a daily sequence per order type (at least 4 digits).
-- The third argument is the number's place; the number comes back as the first column.
CREATE PROCEDURE sys_create_orderno
    @order_type varchar(20),
    @prefix varchar(10),
    @order_no varchar(50)
AS
BEGIN
    DECLARE @today varchar(8)
    DECLARE @seq int
    SET @today = convert(varchar(8), getdate(), 112)
    IF NOT EXISTS (SELECT 1 FROM sys_orderno WHERE order_type = @order_type)
    BEGIN
        INSERT INTO sys_orderno (order_type, order_date, order_seq) VALUES (@order_type, @today, 0)
    END
    UPDATE sys_orderno SET order_seq = CASE WHEN order_date = @today THEN order_seq + 1 ELSE 1 END,
        order_date = @today
    WHERE order_type = @order_type
    SELECT @seq = order_seq FROM sys_orderno WHERE order_type = @order_type
    IF @seq < 10000
    BEGIN
        SET @order_no = @prefix + @today + substring(convert(varchar(10), 10000 + @seq), 2, 4)
    END
    ELSE
    BEGIN
        SET @order_no = @prefix + @today + convert(varchar(10), @seq)
    END
    SELECT @order_no AS order_no
END
GO

-- Import receiving: books every open inbound line of the case that has no receipt yet.
-- SureNo is the receipt's RUID; the SDTC lines of a case share one SureNo (their first RUID).
CREATE PROCEDURE SP_ReceiveByCaseNo
    @MeansOfTransID varchar(50),
    @UserNo varchar(20)
AS
BEGIN
    DECLARE @UserName varchar(50)
    DECLARE @Ymd varchar(10)
    DECLARE @Hms varchar(8)
    DECLARE @SdtcNo varchar(50)
    SELECT @UserName = emp_name FROM sys_emp WHERE emp_no = @UserNo
    SET @Ymd = convert(varchar(10), getdate(), 120)
    SET @Hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
    INSERT INTO WmsGoodsReceive (GUID, IBGUID, MeansOfTransID, BLNumber, Reference, BillOfLading,
        PurchDoc, POItem, Vendor, VendorName, Plnt, Material, MaterialNumber, Bin, MG5,
        DeliveryQuantity, GRQty, AcGIDate, Domafor, DTCMode, IsUrgent, IsNeedPrintSmall,
        ReceiveBy, ReceiveByName, ReceiveYmd, ReceiveHms, IsSure, IsPrintBig, IsPrintSimple, IsPrintSmall)
    SELECT newid(), a.GUID, a.MeansOfTransID, a.BLNumber, a.Reference, a.BillOfLading,
        a.PurchDoc, a.POItem,
        (SELECT TOP 1 Vendor FROM WmsPOItem WHERE PurchDoc = a.PurchDoc AND Item = a.POItem),
        (SELECT TOP 1 VendorName FROM WmsPOItem WHERE PurchDoc = a.PurchDoc AND Item = a.POItem),
        a.Plnt, a.Material, a.MaterialNumber, m.Bin, m.MG5,
        a.DeliveryQuantity, a.DeliveryQuantity, @Ymd, N'国外', a.DTCMode,
        CASE WHEN EXISTS (SELECT 1 FROM ViewWmsMappingSOIB AS v WHERE v.RUID = a.RUID) THEN N'是' ELSE N'否' END,
        o.IsNeedPrintSmall,
        @UserNo, @UserName, @Ymd, @Hms, N'否', N'否', N'否', N'否'
    FROM WmsIB AS a
    LEFT JOIN WmsMaterial AS m ON a.Material = m.Material
    LEFT JOIN WmsMaterialOther AS o ON a.Material = o.Material
    WHERE a.MeansOfTransID = @MeansOfTransID AND isnull(a.Status, '') NOT IN ('900', '999')
        AND NOT EXISTS (SELECT 1 FROM WmsGoodsReceive AS r WHERE r.IBGUID = a.GUID)
    SELECT @SdtcNo = convert(varchar(50), min(RUID)) FROM WmsGoodsReceive
    WHERE MeansOfTransID = @MeansOfTransID AND SureNo IS NULL AND DTCMode = 'SDTC'
    UPDATE WmsGoodsReceive SET SureNo = @SdtcNo
    WHERE MeansOfTransID = @MeansOfTransID AND SureNo IS NULL AND DTCMode = 'SDTC'
    UPDATE WmsGoodsReceive SET SureNo = convert(varchar(50), RUID)
    WHERE MeansOfTransID = @MeansOfTransID AND SureNo IS NULL
END
GO

-- Carton receiving: a delivered carton ('A'/'B') becomes received ('C') at the factory's
-- receiving ('SH') location with the counted qty, and its line of the order's day plan counts it.
CREATE PROCEDURE receive_carton
    @carton_no varchar(50),
    @group_no varchar(50),
    @qty int,
    @factory_id int,
    @user_id int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    DECLARE @status varchar(10)
    DECLARE @order_no varchar(50)
    DECLARE @part_id int
    DECLARE @lot_no varchar(20)
    SET @r_code = 0
    SET @r_msg = 'OK'
    SELECT @status = isnull(status, ''), @order_no = order_no, @part_id = part_id, @lot_no = lot_no
    FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y'
    IF @status IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'箱号不存在！'
    END
    ELSE IF @status NOT IN ('A', 'B')
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'该箱号已收货！'
    END
    ELSE IF @qty <= 0
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'收货数量错误！'
    END
    IF @r_code = 0
    BEGIN
        UPDATE g_buy_day_fact SET rec_qty = rec_qty + @qty, rec_carton_qty = rec_carton_qty + 1
        WHERE order_no = @order_no AND part_id = @part_id AND lot_no = @lot_no
        UPDATE sys_stock SET status = 'C', qty = @qty, factory_id = @factory_id,
            group_no = CASE WHEN @group_no = '' THEN group_no ELSE @group_no END,
            locate_id = isnull((SELECT TOP 1 l.locate_id FROM sys_locate AS l
                INNER JOIN sys_warehouse AS w ON l.warehouse_id = w.warehouse_id
                WHERE w.factory_id = @factory_id AND l.locate_type = 'SH'), locate_id),
            update_userid = @user_id, update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE carton_no = @carton_no AND enabled = 'Y'
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- Group receiving: every delivered carton of the group (@group_no, or the scanned carton's
-- group when it is empty) is received as receive_carton does, each with its own qty.
CREATE PROCEDURE receive_carton_group
    @carton_no varchar(50),
    @group_no varchar(50),
    @qty int,
    @factory_id int,
    @user_id int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    SET @r_code = 0
    SET @r_msg = 'OK'
    IF isnull(@group_no, '') = ''
    BEGIN
        SELECT @group_no = group_no FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y'
    END
    IF isnull(@group_no, '') = ''
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'组号不存在！'
    END
    ELSE IF NOT EXISTS (SELECT 1 FROM sys_stock WHERE group_no = @group_no AND enabled = 'Y' AND status IN ('A', 'B'))
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'该组没有待收货的箱号！'
    END
    IF @r_code = 0
    BEGIN
        UPDATE g_buy_day_fact SET
            rec_qty = rec_qty + (SELECT sum(s.qty) FROM sys_stock AS s WHERE s.group_no = @group_no
                AND s.enabled = 'Y' AND s.status IN ('A', 'B') AND s.order_no = g_buy_day_fact.order_no
                AND s.part_id = g_buy_day_fact.part_id AND s.lot_no = g_buy_day_fact.lot_no),
            rec_carton_qty = rec_carton_qty + (SELECT count(*) FROM sys_stock AS s WHERE s.group_no = @group_no
                AND s.enabled = 'Y' AND s.status IN ('A', 'B') AND s.order_no = g_buy_day_fact.order_no
                AND s.part_id = g_buy_day_fact.part_id AND s.lot_no = g_buy_day_fact.lot_no)
        WHERE EXISTS (SELECT 1 FROM sys_stock AS s WHERE s.group_no = @group_no
                AND s.enabled = 'Y' AND s.status IN ('A', 'B') AND s.order_no = g_buy_day_fact.order_no
                AND s.part_id = g_buy_day_fact.part_id AND s.lot_no = g_buy_day_fact.lot_no)
        UPDATE sys_stock SET status = 'C', factory_id = @factory_id,
            locate_id = isnull((SELECT TOP 1 l.locate_id FROM sys_locate AS l
                INNER JOIN sys_warehouse AS w ON l.warehouse_id = w.warehouse_id
                WHERE w.factory_id = @factory_id AND l.locate_type = 'SH'), locate_id),
            update_userid = @user_id, update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE group_no = @group_no AND enabled = 'Y' AND status IN ('A', 'B')
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- Confirms the user's received cartons: each one not yet listed goes on the quality-check list.
CREATE PROCEDURE confirm_receive
    @user_id int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    SET @r_code = 0
    SET @r_msg = 'OK'
    IF NOT EXISTS (SELECT 1 FROM sys_stock AS s WHERE s.status = 'C' AND s.enabled = 'Y'
        AND s.update_userid = @user_id AND NOT EXISTS (SELECT 1 FROM g_qc_list AS q WHERE q.carton_no = s.carton_no))
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'没有待确认的收货！'
    END
    ELSE
    BEGIN
        INSERT INTO g_qc_list (order_no, part_id, carton_no, lot_no, qty, nc_qty, is_qc, enabled)
        SELECT s.order_no, s.part_id, s.carton_no, s.lot_no, s.qty, 0, 'N', 'Y' FROM sys_stock AS s
        WHERE s.status = 'C' AND s.enabled = 'Y' AND s.update_userid = @user_id
            AND NOT EXISTS (SELECT 1 FROM g_qc_list AS q WHERE q.carton_no = s.carton_no)
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- Purchased-part storage: the stocked carton goes to the named location under storage order
-- @orderNo (sta_order_no). The scanned part, lot and qty are as the scanner read the carton.
CREATE PROCEDURE NcCart_Storage
    @orderNo varchar(50),
    @carton_no varchar(50),
    @part_id int,
    @part_no varchar(50),
    @lot_no varchar(20),
    @qty int,
    @locate_no varchar(50),
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    DECLARE @locate_id int
    SET @r_code = 0
    SET @r_msg = 'OK'
    SELECT @locate_id = locate_id FROM sys_locate WHERE locate_name = @locate_no AND enabled = 'Y'
    IF NOT EXISTS (SELECT 1 FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y')
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'箱号不存在！'
    END
    ELSE IF @locate_id IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'库位不存在！'
    END
    IF @r_code = 0
    BEGIN
        INSERT INTO sys_ht_stock (ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms)
        SELECT ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms
        FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y'
        UPDATE sys_stock SET locate_id = @locate_id, sta_order_no = @orderNo,
            update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE carton_no = @carton_no AND enabled = 'Y'
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- Assembly storage: the carton goes to the named location under storage order @orderNo; a
-- carton not yet in stock is added there (status 'E') from the scanned part, lot and qty.
CREATE PROCEDURE NcZLCart_Storage
    @orderNo varchar(50),
    @carton_no varchar(50),
    @part_id int,
    @part_no varchar(50),
    @lot_no varchar(20),
    @qty int,
    @locate_no varchar(50),
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    DECLARE @locate_id int
    DECLARE @factory_id int
    SET @r_code = 0
    SET @r_msg = 'OK'
    SELECT @locate_id = l.locate_id, @factory_id = w.factory_id FROM sys_locate AS l
    LEFT JOIN sys_warehouse AS w ON l.warehouse_id = w.warehouse_id
    WHERE l.locate_name = @locate_no
    IF @locate_id IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'库位不存在！'
    END
    ELSE IF EXISTS (SELECT 1 FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y')
    BEGIN
        INSERT INTO sys_ht_stock (ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms)
        SELECT ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms
        FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y'
        UPDATE sys_stock SET locate_id = @locate_id, sta_order_no = @orderNo,
            update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE carton_no = @carton_no AND enabled = 'Y'
    END
    ELSE
    BEGIN
        INSERT INTO sys_stock (part_id, part_no, carton_no, lot_no, qty, snp_qty, status, locate_id,
            factory_id, sta_order_no, enabled, update_ymd, update_hms)
        VALUES (@part_id, @part_no, @carton_no, @lot_no, @qty, @qty, 'E', @locate_id,
            @factory_id, @orderNo, 'Y', convert(varchar(10), getdate(), 120),
            substring(convert(varchar(19), getdate(), 120), 12, 8))
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- Put-away: a received and checked carton goes into storage ('E') at an enabled A, B, C or P
-- location (mt_putaway1: A, B or C, as ValidateMtArea and ValidateMtArea1 accept them).
CREATE PROCEDURE mt_putaway
    @mt_area varchar(50),
    @carton_no varchar(50),
    @user_id int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    DECLARE @locate_id int
    DECLARE @status varchar(10)
    SET @r_code = 0
    SET @r_msg = 'OK'
    SELECT @locate_id = locate_id FROM sys_locate
    WHERE locate_name = @mt_area AND enabled = 'Y' AND locate_type IN ('A', 'B', 'C', 'P')
    SELECT @status = isnull(status, '') FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y'
    IF @locate_id IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'库位错误！'
    END
    ELSE IF @status IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'箱号不存在！'
    END
    ELSE IF @status IN ('A', 'B', 'C')
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'该箱号未收货或未质检！'
    END
    IF @r_code = 0
    BEGIN
        INSERT INTO sys_ht_stock (ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms)
        SELECT ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms
        FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y'
        UPDATE sys_stock SET locate_id = @locate_id, status = 'E', update_userid = @user_id,
            update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE carton_no = @carton_no AND enabled = 'Y'
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

CREATE PROCEDURE mt_putaway1
    @mt_area varchar(50),
    @carton_no varchar(50),
    @user_id int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    DECLARE @locate_id int
    DECLARE @status varchar(10)
    SET @r_code = 0
    SET @r_msg = 'OK'
    SELECT @locate_id = locate_id FROM sys_locate
    WHERE locate_name = @mt_area AND enabled = 'Y' AND locate_type IN ('A', 'B', 'C')
    SELECT @status = isnull(status, '') FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y'
    IF @locate_id IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'库位错误！'
    END
    ELSE IF @status IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'箱号不存在！'
    END
    ELSE IF @status IN ('A', 'B', 'C')
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'该箱号未收货或未质检！'
    END
    IF @r_code = 0
    BEGIN
        INSERT INTO sys_ht_stock (ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms)
        SELECT ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms
        FROM sys_stock WHERE carton_no = @carton_no AND enabled = 'Y'
        UPDATE sys_stock SET locate_id = @locate_id, status = 'E', update_userid = @user_id,
            update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE carton_no = @carton_no AND enabled = 'Y'
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- Cartons at a location (enabled stock), and the same stock per part.
CREATE PROCEDURE GetCartonList
    @mt_area varchar(50)
AS
BEGIN
    SELECT s.carton_no, s.part_id, p.part_no, s.lot_no, s.qty, s.status
    FROM sys_stock AS s
    INNER JOIN sys_locate AS l ON s.locate_id = l.locate_id
    LEFT JOIN sys_part AS p ON s.part_id = p.part_id
    WHERE l.locate_name = @mt_area AND s.enabled = 'Y'
    ORDER BY s.carton_no
END
GO

CREATE PROCEDURE GetPartList
    @mt_area varchar(50)
AS
BEGIN
    SELECT s.part_id, p.part_no, p.part_spec, sum(s.qty) AS qty, count(*) AS carton_qty
    FROM sys_stock AS s
    INNER JOIN sys_locate AS l ON s.locate_id = l.locate_id
    LEFT JOIN sys_part AS p ON s.part_id = p.part_id
    WHERE l.locate_name = @mt_area AND s.enabled = 'Y'
    GROUP BY s.part_id, p.part_no, p.part_spec
    ORDER BY p.part_no
END
GO

-- A line (pull point) location is an enabled location of type 'L'.
CREATE PROCEDURE validate_line_locate
    @mt_area varchar(50),
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    SET @r_code = 0
    SET @r_msg = 'OK'
    IF NOT EXISTS (SELECT 1 FROM sys_locate WHERE locate_name = @mt_area AND enabled = 'Y' AND locate_type = 'L')
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'不是拉料点库位！'
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- Line feeding: @qty of the factory's carton is fed to the line location (the carton is there
-- afterwards with qty less @qty, disabled when nothing is left); a negative @qty takes back.
CREATE PROCEDURE mt_prd1
    @mt_area varchar(50),
    @carton_no varchar(50),
    @qty varchar(20),
    @user_id int,
    @factoryId int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    DECLARE @n int
    DECLARE @locate_id int
    DECLARE @stock_qty int
    SET @r_code = 0
    SET @r_msg = 'OK'
    SET @n = convert(int, @qty)
    SELECT @locate_id = locate_id FROM sys_locate WHERE locate_name = @mt_area AND enabled = 'Y' AND locate_type = 'L'
    SELECT @stock_qty = isnull(qty, 0) FROM sys_stock WHERE carton_no = @carton_no AND factory_id = @factoryId
    IF @locate_id IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'不是拉料点库位！'
    END
    ELSE IF @stock_qty IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'箱号不存在！'
    END
    ELSE IF @n = 0 OR @n > @stock_qty
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'数量错误！'
    END
    IF @r_code = 0
    BEGIN
        INSERT INTO sys_ht_stock (ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms)
        SELECT ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms
        FROM sys_stock WHERE carton_no = @carton_no AND factory_id = @factoryId
        UPDATE sys_stock SET qty = qty - @n, locate_id = @locate_id,
            enabled = CASE WHEN qty - @n > 0 THEN 'Y' ELSE 'N' END, update_userid = @user_id,
            update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE carton_no = @carton_no AND factory_id = @factoryId
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- A serial number from production that is not in stock yet.
CREATE PROCEDURE validate_serial
    @serial_no varchar(50),
    @user_id int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    SET @r_code = 0
    SET @r_msg = 'OK'
    IF NOT EXISTS (SELECT 1 FROM g_sn_status WHERE serial_number = @serial_no)
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'序列号不存在！'
    END
    ELSE IF EXISTS (SELECT 1 FROM sys_stock WHERE carton_no = @serial_no AND enabled = 'Y')
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'该序列号已入库！'
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- A tray (the group_no of the cartons on it) holds one part: the serial's part may go on it
-- when the tray is new or holds only that part.
CREATE PROCEDURE validate_tray
    @serial_no varchar(50),
    @tray_no varchar(50),
    @user_id int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    DECLARE @part_id int
    SET @r_code = 0
    SET @r_msg = 'OK'
    SELECT @part_id = part_id FROM g_sn_status WHERE serial_number = @serial_no
    IF isnull(@tray_no, '') = ''
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'托盘号不能为空！'
    END
    ELSE IF @part_id IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'序列号不存在！'
    END
    ELSE IF EXISTS (SELECT 1 FROM sys_stock WHERE group_no = @tray_no AND enabled = 'Y' AND part_id <> @part_id)
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'托盘上已有其他零件！'
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- Moves every enabled carton at the source location to the target location. @flag is taken
-- as the scanner sends it; the move is the same for every value.
CREATE PROCEDURE mt_move_batch
    @mt_area_src varchar(50),
    @mt_area_desc varchar(50),
    @flag int,
    @user_id int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    DECLARE @src_id int
    DECLARE @desc_id int
    SET @r_code = 0
    SET @r_msg = 'OK'
    SELECT @src_id = locate_id FROM sys_locate WHERE locate_name = @mt_area_src
    SELECT @desc_id = locate_id FROM sys_locate WHERE locate_name = @mt_area_desc AND enabled = 'Y'
    IF @src_id IS NULL OR @desc_id IS NULL OR @src_id = @desc_id
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'库位错误！'
    END
    ELSE IF NOT EXISTS (SELECT 1 FROM sys_stock WHERE locate_id = @src_id AND enabled = 'Y')
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'源库位没有库存！'
    END
    IF @r_code = 0
    BEGIN
        INSERT INTO sys_ht_stock (ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms)
        SELECT ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms
        FROM sys_stock WHERE locate_id = @src_id AND enabled = 'Y'
        UPDATE sys_stock SET locate_id = @desc_id, update_userid = @user_id,
            update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE locate_id = @src_id AND enabled = 'Y'
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- Moves one carton that is at the source location to the target location.
CREATE PROCEDURE mt_move_single
    @mt_area_src varchar(50),
    @mt_area_desc varchar(50),
    @carton_no varchar(50),
    @user_id int,
    @r_code int,
    @r_msg nvarchar(200)
AS
BEGIN
    DECLARE @src_id int
    DECLARE @desc_id int
    SET @r_code = 0
    SET @r_msg = 'OK'
    SELECT @src_id = locate_id FROM sys_locate WHERE locate_name = @mt_area_src
    SELECT @desc_id = locate_id FROM sys_locate WHERE locate_name = @mt_area_desc AND enabled = 'Y'
    IF @src_id IS NULL OR @desc_id IS NULL OR @src_id = @desc_id
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'库位错误！'
    END
    ELSE IF NOT EXISTS (SELECT 1 FROM sys_stock WHERE carton_no = @carton_no AND locate_id = @src_id AND enabled = 'Y')
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'该箱号不在源库位！'
    END
    IF @r_code = 0
    BEGIN
        INSERT INTO sys_ht_stock (ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms)
        SELECT ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms
        FROM sys_stock WHERE carton_no = @carton_no AND locate_id = @src_id AND enabled = 'Y'
        UPDATE sys_stock SET locate_id = @desc_id, update_userid = @user_id,
            update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE carton_no = @carton_no AND locate_id = @src_id AND enabled = 'Y'
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO

-- As mt_move_single, within one factory: both locations must belong to @factoryId. With
-- @IsGroup 'Y' every carton at the source that shares the carton's group_no moves with it.
CREATE PROCEDURE mt_move_single_jlc
    @mt_area_src varchar(50),
    @mt_area_desc varchar(50),
    @carton_no varchar(50),
    @user_id int,
    @factoryId int,
    @r_code int,
    @r_msg nvarchar(200),
    @IsGroup varchar(1) = 'N'
AS
BEGIN
    DECLARE @src_id int
    DECLARE @desc_id int
    DECLARE @group_no varchar(50)
    SET @r_code = 0
    SET @r_msg = 'OK'
    SELECT @src_id = l.locate_id FROM sys_locate AS l INNER JOIN sys_warehouse AS w ON l.warehouse_id = w.warehouse_id
    WHERE l.locate_name = @mt_area_src AND w.factory_id = @factoryId
    SELECT @desc_id = l.locate_id FROM sys_locate AS l INNER JOIN sys_warehouse AS w ON l.warehouse_id = w.warehouse_id
    WHERE l.locate_name = @mt_area_desc AND l.enabled = 'Y' AND w.factory_id = @factoryId
    SELECT @group_no = isnull(group_no, '') FROM sys_stock WHERE carton_no = @carton_no AND locate_id = @src_id AND enabled = 'Y'
    IF @src_id IS NULL OR @desc_id IS NULL OR @src_id = @desc_id
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'库位错误或不属于本厂区！'
    END
    ELSE IF @group_no IS NULL
    BEGIN
        SET @r_code = 1
        SET @r_msg = N'该箱号不在源库位！'
    END
    IF @r_code = 0
    BEGIN
        IF @IsGroup <> 'Y' OR @group_no = ''
        BEGIN
            SET @group_no = NULL
        END
        INSERT INTO sys_ht_stock (ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms)
        SELECT ruid, order_no, weekly_order_no, type_id, buy_no, vendor_id, se_date,
            part_id, part_no, carton_no, lot_no, qty, snp_qty, plan_qty, status, iss_seq, group_no,
            locate_id, date_code, type, factory_id, prd_lot_no, ship_no, version_no, sta_order_no,
            enabled, create_userid, update_userid, update_ymd, update_hms
        FROM sys_stock WHERE locate_id = @src_id AND enabled = 'Y' AND (carton_no = @carton_no OR group_no = @group_no)
        UPDATE sys_stock SET locate_id = @desc_id, update_userid = @user_id,
            update_ymd = convert(varchar(10), getdate(), 120),
            update_hms = substring(convert(varchar(19), getdate(), 120), 12, 8)
        WHERE locate_id = @src_id AND enabled = 'Y' AND (carton_no = @carton_no OR group_no = @group_no)
    END
    SELECT @r_code AS r_code, @r_msg AS r_msg
END
GO
