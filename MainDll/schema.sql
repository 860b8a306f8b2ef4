-- MariaDB schema of the module's database: only the tables and columns the code uses.
-- Load: mysql DBNAME < schema.sql. Text is utf8mb4; GUIDs are char(36) (MySqlConnector's default
-- for Guid parameters); files and serialized documents are longblob.
-- Other parts append their own blocks below, each headed by a comment line naming the part.

-- AppComHelper.MSF (core tables)

-- Land plots (boundary plans): the new row is stamped with the engineer's SNILS.
create table if not exists tground (
  ID int not null auto_increment primary key,
  SNILS varchar(20) null
) default charset = utf8mb4;

-- Parcels of a land plot.
create table if not exists tparcel (
  ID int not null auto_increment primary key,
  GROUND_ID int null,
  key (GROUND_ID)
) default charset = utf8mb4;

-- Zones (map-plans): the new row is stamped with the engineer's SNILS; NAME is listed by the
-- reference Границы (FormManual).
create table if not exists tzone (
  ID int not null auto_increment primary key,
  SNILS varchar(20) null,
  NAME varchar(255) null
) default charset = utf8mb4;
alter table tzone add column if not exists NAME varchar(255) null;

-- Stored files by name (templates symbolsMP.odt, symbolsTP.odt, symbolsKP.odt).
create table if not exists tfile (
  ID int not null auto_increment primary key,
  name varchar(255) not null,
  body longblob null,
  key (name)
) default charset = utf8mb4;

-- Maps of geodetic networks (SGP): BODY is a serialized ClassMap; MAP_ID..RSC_NAME are the old layout.
create table if not exists tsgp (
  ID int not null auto_increment primary key,
  NAME varchar(255) null,
  BODY longblob null,
  MAP_ID int null,
  MAP_NAME varchar(255) null,
  RSC longblob null,
  RSC_NAME varchar(255) null
) default charset = utf8mb4;

-- User maps: the four files of a site.
create table if not exists tmap (
  id int not null auto_increment primary key,
  sit longblob null,
  sda longblob null,
  shd longblob null,
  sse longblob null
) default charset = utf8mb4;

-- Registry requests to Rosreestr (MSF.TableRosreestr creates the same table when it is missing).
create table if not exists tregistryroszem (
  ID int not null auto_increment primary key,
  CADNUMBER varchar(40) not null,
  REQUEST_DATE datetime null,
  BODY longblob null,
  key (CADNUMBER)
) default charset = utf8mb4;

-- Reference tables edited with FormManual.
create table if not exists tproperty (
  ID int not null auto_increment primary key,
  NAME varchar(255) null
) default charset = utf8mb4;

create table if not exists tclient (
  ID int not null auto_increment primary key,
  NAME varchar(255) null
) default charset = utf8mb4;

create table if not exists tdocname (
  ID int not null auto_increment primary key,
  NAME varchar(255) null
) default charset = utf8mb4;

create table if not exists tdocissueorgan (
  ID int not null auto_increment primary key,
  NAME varchar(255) null
) default charset = utf8mb4;

create table if not exists tutilization_doc (
  ID int not null auto_increment primary key,
  NAME varchar(255) null
) default charset = utf8mb4;

create table if not exists tformula (
  ID int not null auto_increment primary key,
  NAME varchar(255) null
) default charset = utf8mb4;

create table if not exists tdocument (
  ID int not null auto_increment primary key,
  NAME varchar(255) null
) default charset = utf8mb4;

-- MainDll.MP_v09
-- Boundary plans: BODY is the plan serialized as XML (ClassMP_v09), found again by GUID; the map
-- columns hold its maps, each a serialized ClassMap.
create table if not exists tmp9 (
  ID int not null auto_increment primary key,
  GUID char(36) not null,
  NAME varchar(255) null,
  SNILS varchar(20) null,
  BODY longblob null,
  DRAFT longblob null,
  SCHEMA_MAP longblob null,
  GEODESIC longblob null,
  REDISTRIBUTION longblob null,
  SRZUONKPT longblob null,
  SGP longblob null,
  unique key (GUID)
) default charset = utf8mb4;

-- Geodetic base points (ClassGeodesic.UpdateInBase), one row per point name.
create table if not exists tgeodesic (
  ID int not null auto_increment primary key,
  PNAME varchar(255) not null,
  PTYPE varchar(255) null,
  PKIND varchar(255) null,
  PKLASS varchar(255) null,
  ORDX decimal(15,2) null,
  ORDY decimal(15,2) null,
  EXTERNALSIGN int null,
  CENTRE int null,
  MARK int null,
  STRONG tinyint(1) null,
  SURVEY tinyint(1) null,
  key (PNAME)
) default charset = utf8mb4;

-- MainDll.TP_v07 / MainDll.TP
-- Technical plans v7: BODY is the plan serialized as XML (ClassTP_v07), found again by GUID; the
-- map columns hold its maps, each a serialized ClassMap.
create table if not exists ttp_v07 (
  GUID char(36) not null primary key,
  NAME varchar(255) null,
  SNILS varchar(20) null,
  BODY longblob null,
  DRAFT longblob null,
  SCHEME longblob null,
  GEODESIC longblob null,
  SGP longblob null
) default charset = utf8mb4;

-- Technical plans v6 (ClassSaveTPs_v06.Exists, ClassTP_v06.Save): BODY is the plan as XML.
create table if not exists ttp_v06 (
  GUID char(36) not null primary key,
  BODY longblob null
) default charset = utf8mb4;

-- Inspection acts v3 (ClassInspectionAct_v03.Save): BODY is the act as XML.
create table if not exists tia_v03 (
  GUID char(36) not null primary key,
  NUMBER varchar(255) null,
  SNILS varchar(20) null,
  BODY longblob null
) default charset = utf8mb4;

-- MainDll.KP
-- Zone sets (map-plans): BODY is the set serialized as XML (ClassZones: type, draft); ZONE_ID is
-- the tzone row's ID.
create table if not exists tzonebody (
  ZONE_ID int not null primary key,
  BODY longblob null
) default charset = utf8mb4;

-- Zones of a set: IDX is the group number (semantic 34001); BODY is the zone as XML (ClassZone:
-- border, draft).
create table if not exists tzoneitem (
  ZONES_ID int not null,
  IDX int not null,
  GUID char(36) not null,
  BODY longblob null,
  primary key (ZONES_ID, IDX)
) default charset = utf8mb4;

-- Public easements (KIND 'PE') and zones and territories (KIND 'ZT'): BODY is the document as XML.
create table if not exists tkpdoc (
  GUID char(36) not null primary key,
  KIND varchar(2) not null,
  BODY longblob null
) default charset = utf8mb4;

-- AppComHelper forms (MainDll/Forms)
-- Coordinate systems (FormSystemCoords).
create table if not exists tsystemcoord (
  ID int not null auto_increment primary key,
  NAME varchar(255) null,
  REGION int null,
  ZONE int null
) default charset = utf8mb4;

-- Survey instrument kits (FormDeviceKits): name and serial number.
create table if not exists tdevicekit (
  ID int not null auto_increment primary key,
  NAME varchar(255) null,
  NUMBER varchar(255) null
) default charset = utf8mb4;

-- Useful sites (FormSites).
create table if not exists tsite (
  ID int not null auto_increment primary key,
  NAME varchar(255) null,
  URL varchar(1024) null
) default charset = utf8mb4;

-- The module's news (FormNews, read only).
create table if not exists tnews (
  ID int not null auto_increment primary key,
  NEWSDATE date null,
  TEXT text null
) default charset = utf8mb4;
