-- Structure of an XPlanGML schema database (XPlanGML.v<release>.db). SchemaReader copies a
-- database made from this text and fills the DEF_* and CONV_* tables from the XSD, the code
-- lists and the definitions; CONV_VERSION gets release, name, namespace and schema location.
create table CONV_VERSION (VERSION real, DATAMODEL real, VERSION_NAME text, NAMESPACE text, SCHEMA_LOCATION text);
insert into CONV_VERSION (VERSION, DATAMODEL) values (0, 4.4);
create table CONV_PLANART (ID integer primary key autoincrement, PLAN_NAME text, PLAN_OBJID integer);
create table DEF_OBJNAME (ID integer primary key autoincrement, OBJ_NAME text, OBJ_TYPE integer, OBJ_DESC text, OBJ_ISOVL integer, OBJ_PLAN integer, OBJ_TOPOL integer);
create table DEF_OBJREFS (ID integer primary key autoincrement, OBJ_ID integer, REF_ID integer, POS_ID integer);
create table DEF_OBJREFS_ALL (ID integer primary key autoincrement, OBJ_ID integer, REF_ID integer, POS_ID integer);
create table DEF_ATTLIST (ID integer primary key autoincrement, NAME text, LIST_TYPE integer);
create table DEF_ATTVALUE (ID integer primary key autoincrement, ATT_LIST integer, ATT_VALUE text, ATT_DESC text);
create table DEF_ATTNAME (ID integer primary key autoincrement, ATT_OBJ integer, ATT_NAME text, ATT_DESC text, ATT_ISREL integer, ATT_SBN text, ATT_ISIDENT integer, ATT_ISSONDER integer, ATT_GRDTYPE integer, ATT_TYPE integer, ATT_LIST integer, ATT_POS integer, ATT_CARD integer);
create table DEF_ATTSTRUC (ID integer primary key autoincrement, ATT_ID integer, OBJ_ID integer);
create table CONV_GROUPS (ID integer primary key autoincrement, NAME text, PARENT_ID integer);
create table CONV_CASES (ID integer primary key autoincrement, OBJ_ID integer, OBJ_PPOATTID integer, OBJ_PPOSTYLE integer, OBJ_TOPOL integer, OBJ_DESC text, PARENT_ID integer);
create table CONV_ATTRIBS (ID integer primary key autoincrement, ATT_ID integer, ATT_VALID integer, ATT_VALUE text, CASE_ID integer);
create table CONV_SCHEMES (ID integer primary key autoincrement, NAME text, "DESC" text);
insert into CONV_SCHEMES (NAME, "DESC") values ('Standard', 'Standardschema für den Import');
create table CONV_EXPORT (ID integer primary key autoincrement, CASE_ID integer, SC_PROF text, SC_CODE text, SC_TEXT text);
create table CONV_IMPORT (ID integer primary key autoincrement, SCHEMA_ID integer, SC_CODE text, SC_PROF text, SC_TEXT text, CASE_ID integer);
-- Every object with each of its ancestors; POS_ID 0 is the object itself, 1 its base type, ...
create view qry_OBJREF_ORDERPARENT as
  with recursive anc (OBJ_ID, REF_ID, POS_ID) as
    (select ID, ID, 0 from DEF_OBJNAME
     union select a.OBJ_ID, r.REF_ID, a.POS_ID + 1 from anc a join DEF_OBJREFS r on r.OBJ_ID = a.REF_ID)
  select OBJ_ID, REF_ID, POS_ID from anc order by OBJ_ID, POS_ID;
create view qry_PLANS as
  select p.ID, p.PLAN_NAME, p.PLAN_OBJID, o.OBJ_NAME from CONV_PLANART p left join DEF_OBJNAME o on o.ID = p.PLAN_OBJID;
