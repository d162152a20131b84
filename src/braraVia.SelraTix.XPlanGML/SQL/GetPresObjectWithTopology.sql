select ID as OBJ_ID, OBJ_NAME, OBJ_TOPOL from DEF_OBJNAME where OBJ_TYPE = 1 and OBJ_TOPOL > 0 order by OBJ_NAME
