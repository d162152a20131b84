select e.ID from CONV_EXPORT e join CONV_CASES c on c.ID = e.CASE_ID join DEF_OBJNAME o on o.ID = c.OBJ_ID
where e.SC_PROF = '{0}' and e.SC_CODE = '{1}' and o.OBJ_PLAN = {2} order by e.ID
