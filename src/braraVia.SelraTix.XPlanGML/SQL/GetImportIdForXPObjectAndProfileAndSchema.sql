select i.ID, i.SC_PROF, i.SC_CODE, i.SC_TEXT, i.CASE_ID, c.OBJ_TOPOL, c.OBJ_DESC, c.OBJ_ID, o.OBJ_NAME, o.OBJ_PLAN, p.PLAN_NAME, p.PLAN_OBJID
from CONV_IMPORT i join CONV_CASES c on c.ID = i.CASE_ID join DEF_OBJNAME o on o.ID = c.OBJ_ID left join CONV_PLANART p on p.ID = o.OBJ_PLAN
where i.SCHEMA_ID = {0} and i.SC_PROF = '{1}' and c.OBJ_ID = {2}
