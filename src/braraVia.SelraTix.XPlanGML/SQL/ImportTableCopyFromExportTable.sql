select e.SC_CODE, e.SC_TEXT, e.CASE_ID, c.OBJ_TOPOL
from CONV_EXPORT e join CONV_CASES c on c.ID = e.CASE_ID join DEF_OBJNAME o on o.ID = c.OBJ_ID
where e.SC_PROF = '{0}' and o.OBJ_PLAN = {1}
  and not exists (select 1 from CONV_IMPORT i where i.SCHEMA_ID = {2} and i.CASE_ID = e.CASE_ID)
