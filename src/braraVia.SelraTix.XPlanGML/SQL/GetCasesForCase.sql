select c.ID from CONV_CASES c
where c.OBJ_ID = {0} and c.OBJ_TOPOL = {1} and (select count(*) from CONV_ATTRIBS a where a.CASE_ID = c.ID) = {2}
