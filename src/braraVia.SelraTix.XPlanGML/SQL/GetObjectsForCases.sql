select ID, OBJ_NAME from DEF_OBJNAME where ID in (select OBJ_ID from CONV_CASES) order by OBJ_NAME
