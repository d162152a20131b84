select e.SC_CODE, e.SC_TEXT, e.CASE_ID, c.OBJ_TOPOL
from CONV_EXPORT e join CONV_CASES c on c.ID = e.CASE_ID
where e.SC_PROF = '{0}' and '{1}' <> '{0}'
  and not exists (select 1 from CONV_EXPORT d where d.SC_PROF = '{2}' and d.SC_CODE = e.SC_CODE and d.CASE_ID = e.CASE_ID)
