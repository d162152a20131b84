select e.ID as EXPORT_ID, e.SC_CODE, e.CASE_ID, c.OBJ_TOPOL, c.OBJ_DESC, c.OBJ_ID, o.OBJ_NAME
from CONV_EXPORT e join CONV_CASES c on c.ID = e.CASE_ID join DEF_OBJNAME o on o.ID = c.OBJ_ID
where e.SC_PROF = '{0}' and o.OBJ_PLAN = {1}
