select distinct i.SC_CODE, i.SC_TEXT, i.CASE_ID, c.OBJ_TOPOL
from CONV_IMPORT i join CONV_CASES c on c.ID = i.CASE_ID
where i.SCHEMA_ID = {0}
  and not exists (select 1 from CONV_EXPORT e where e.SC_PROF = '{1}' and e.SC_CODE = i.SC_CODE and e.CASE_ID = i.CASE_ID)
