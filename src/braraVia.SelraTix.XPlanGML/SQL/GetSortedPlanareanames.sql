select ID, OBJ_NAME from DEF_OBJNAME where OBJ_TYPE = 2 order by OBJ_NAME
