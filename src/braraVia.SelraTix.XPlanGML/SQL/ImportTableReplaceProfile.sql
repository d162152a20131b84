select i.ID, i.SC_CODE, c.OBJ_TOPOL from CONV_IMPORT i join CONV_CASES c on c.ID = i.CASE_ID
where i.SCHEMA_ID = {0} and i.SC_PROF = '{1}'
