select n.ATT_NAME from CONV_EXPORT e join CONV_CASES c on c.ID = e.CASE_ID join DEF_ATTNAME n on n.ID = c.OBJ_PPOATTID
where e.SC_PROF = '{0}' and e.SC_CODE = '{1}' and e.SC_TEXT {2}
