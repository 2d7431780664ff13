-- The database that DBConnection opens as Data.mdb: the build makes it with sqlite3 where there is none.
CREATE TABLE YW_T (TNo TEXT, TCompany TEXT, TAddr TEXT, TAddTime DATETIME);
CREATE TABLE YW_D (DNo TEXT, DName TEXT, DType TEXT, DValid TEXT, DAddr TEXT, DNewDate TEXT, DAddTime DATETIME);
CREATE TABLE YW_Param (ParamName TEXT, ParamValueInt INT, ParamValueString TEXT);
CREATE TABLE YW_User (UserName TEXT, UserPwd TEXT, UserLevel INT);
CREATE TABLE YW_Record (ID INT, TNo TEXT, DNo TEXT, Pos INT, code INT, Nums INT, TodayNo INT, OrderNo TEXT, CardNo TEXT,
  Returned INT, PushTime DATETIME, ReturnTime DATETIME, User TEXT);
CREATE TABLE YW_Field (FieldName TEXT, FieldType TEXT, FieldText TEXT, SaveCard BIT,
  BlockBegin INT, BlockNums INT, ByteBegin INT, ByteNums INT);

-- administrator admin, password admin (MD5 of its gb2312 bytes)
INSERT INTO YW_User VALUES ('admin', '21232f297a57a5a743894a0e4a801fc3', 0);
INSERT INTO YW_Param VALUES ('CardKey', 0, 'FFFFFFFFFFFF');
INSERT INTO YW_Param VALUES ('Sector', 1, '');

-- the card layout: blocks 4-6 (sector 1) and 8 (sector 2); ByteBegin counts from the group's first block
INSERT INTO YW_Field VALUES ('TNo', 'string', '车牌号', 1, 4, 3, 0, 16);
INSERT INTO YW_Field VALUES ('DNo', 'string', '机长证号', 1, 4, 3, 16, 20);
INSERT INTO YW_Field VALUES ('code', 'int', '油品代号', 1, 4, 3, 36, 2);
INSERT INTO YW_Field VALUES ('Pos', 'int', '径向定位点', 1, 4, 3, 38, 2);
INSERT INTO YW_Field VALUES ('TodayNo', 'int', '当天序号', 1, 4, 3, 40, 2);
INSERT INTO YW_Field VALUES ('Nums', 'int', '已装数量', 1, 4, 3, 42, 4);
INSERT INTO YW_Field VALUES ('OrderNo', 'string', '装运单号', 1, 8, 1, 0, 16);
INSERT INTO YW_Field VALUES ('TCompany', 'string', '承运单位', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('TAddr', 'string', '单位地址', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('TAddTime', 'string', '入库日期', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('DName', 'string', '司机姓名', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('DType', 'string', '证件类型', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('DValid', 'string', '有效期', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('DAddr', 'string', '司机地址', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('DNewDate', 'string', '换补发时间', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('DAddTime', 'string', '司机入库日期', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('CardNo', 'string', '卡编码', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('Returned', 'int', '已退卡', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('PushTime', 'datetime', '插卡时间', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('ReturnTime', 'datetime', '退卡时间', 0, 0, 0, 0, 0);
INSERT INTO YW_Field VALUES ('User', 'string', '操作员', 0, 0, 0, 0, 0);
