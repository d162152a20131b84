insert into CONV_CASES (OBJ_ID, OBJ_TOPOL, OBJ_DESC)
select ID, OBJ_TOPOL, OBJ_NAME from DEF_OBJNAME
where OBJ_TYPE = 6 and OBJ_TOPOL between 1 and 3 and ID not in (select OBJ_ID from CONV_CASES) order by ID
