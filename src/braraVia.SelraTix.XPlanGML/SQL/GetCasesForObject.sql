select ID, OBJ_DESC, OBJ_TOPOL from CONV_CASES where OBJ_ID = {0} order by ID
