select o.ID as OBJ_ID, o.OBJ_NAME, o.OBJ_TOPOL from DEF_OBJNAME o
where o.OBJ_PLAN = {0} and o.OBJ_TYPE = 6 and o.OBJ_TOPOL > 0 order by o.OBJ_NAME
